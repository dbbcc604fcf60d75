/*
 * Plays the hero's attack animations in rotation, each with its own blade-trail sprite under a
 * matching parent. Each call restarts the current clip and watches for it to stop so it can return
 * to Idel. It then spawns a trail that lives one second and advances the index.
 */
using System;
using UnityEngine;
using UniRx;

public class MainAttackEffect : AttackEffectView
{
	public UISprite[] bladeTrailPrefabs;
	public string[] attackAnimations;
	public Transform[] trailParents;
	public Animation mainHeroAnimation;

	private int attackIndex;

	private SerialDisposable attackDisposable;

	void Awake()
	{
		attackDisposable = new SerialDisposable().AddTo(gameObject);
	}

	public override void PlayAttackEffect(float timeScale)
	{
		var anim = attackAnimations[attackIndex];

		mainHeroAnimation.Rewind(anim);
		mainHeroAnimation.CrossFade(anim, 0.1f);

		// Replacing the SerialDisposable's content disposes the earlier watcher, so a previous
		// attack cannot switch to Idel mid-clip.
		attackDisposable.Disposable = null;
		attackDisposable.Disposable = mainHeroAnimation
			.ObserveEveryValueChanged(x => x.IsPlaying(anim))
			.TakeOne(x => !x)
			.Subscribe(_ => mainHeroAnimation.Play("Idel"));

		var prefab = bladeTrailPrefabs[attackIndex];
		var trail = Instantiate(prefab);
		trail.transform.SetParent(trailParents[attackIndex], false);
		trail.depth = 10;
		Destroy(trail.gameObject, 1f);

		attackIndex++;
		// Wraps by attackAnimations.Length: with three clips the order is 0, 1, 2, 0. The prefab
		// and parent arrays need at least as many entries.
		attackIndex %= attackAnimations.Length;
	}
}
