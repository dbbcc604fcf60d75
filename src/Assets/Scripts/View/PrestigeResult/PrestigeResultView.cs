/*
 * Concrete prestige result base with empty setters for monsters, hatching and bonus text. Its
 * click and share streams never emit by default.
 */
using UnityEngine;
using UniRx;

public class PrestigeResultView : MonoBehaviour
{
	public virtual void Show()
	{
	}

	public virtual void Hide()
	{
	}

	/// <summary>
	/// The default body ignores all three arrays, so any agreement in length between them is left
	/// to overrides.
	/// </summary>
	public virtual void SetMonsters(bool[] isMana, string[] monsterSpriteNames, string[] eggSpriteNames)
	{
	}

	public virtual void SetHatching(string text)
	{
	}

	public virtual void SetAllBonus(string text)
	{
	}

	public virtual void SetTotalBonus(string text)
	{
	}

	public virtual IObservable<Unit> ObserveClick()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Unit> ObserveTwitter()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Unit> ObserveFacebook()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Unit> ObserveLine()
	{
		return Observable.Never<Unit>();
	}
}
