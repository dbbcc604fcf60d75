/*
 * Fires a delayed HitEffect from the monk mesh toward an EnemyUI in the scene, with no initial
 * lift. Each call's coroutine is kept as a disposable until it completes. OnDisable disposes the
 * pending ones, so disabling the object cancels shots that are still waiting.
 */
using System;
using UnityEngine;
using System.Collections;
using UniRx;

public class MonkAttackEffect : AttackEffectView
{
	public SkinnedMeshRenderer mesh;
	public Vector3 offset;
	public float waitTime;
	public float speed = 1f;

	public HitEffect hitEffectPrefab;

	private float timeScale;

	private CompositeDisposable coroutineDisposables;

	public override void PlayAttackEffect(float timeScale)
	{
		this.timeScale = timeScale;
		var d = new SingleAssignmentDisposable();
		coroutineDisposables.Add(d);
		d.Disposable = Observable.FromCoroutine(WaitForPlayAttackEffect).Subscribe(_ => { }, _ => { }, () => coroutineDisposables.Remove(d));
	}

	void Awake()
	{
		coroutineDisposables = new CompositeDisposable().AddTo(gameObject);
	}

	void OnDisable()
	{
		foreach(var d in coroutineDisposables)
		{
			d.Dispose();
		}
		coroutineDisposables.Clear();
	}

	private IEnumerator WaitForPlayAttackEffect()
	{
		// The wait is divided by timeScale, so a timeScale of 0.5 doubles it.
		yield return new WaitForSeconds(waitTime / timeScale);

		var enemy = FindObjectOfType<EnemyUI>();
		if(!enemy) yield break;

		var hit = Instantiate(hitEffectPrefab);
		hit.transform.SetParent(transform, false);

		// A power of 0 means the shot has no upward lift, so gravity only bends it downward.
		hit.PlayAttackEffect((mesh.transform.position + offset), enemy.GetComponent<CircleCollider2D>().transform, 0f, speed);
	}
}
