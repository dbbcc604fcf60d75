/*
 * Message published by HeroInventory whenever a hero is added, carrying the new HeroModel.
 */
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class NewHeroEvent
{
	private HeroModel hero;

	public NewHeroEvent(HeroModel hero)
	{
		this.hero = hero;
	}

	public HeroModel Hero => this.hero;
}
