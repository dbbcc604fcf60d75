/*
 * Base prestige view with empty bonus text setters. ObserveResult yields a bool and, like the egg
 * click stream, never emits by default.
 */
using UnityEngine;
using UniRx;

public abstract class PrestigeView : MonoBehaviour
{
	public virtual void Show()
	{
	}

	public virtual void Hide()
	{
	}

	public virtual void SetStageBonus(string text)
	{
	}

	public virtual void SetLevelBonus(string text)
	{
	}

	public virtual void SetMonsterBonus(string text)
	{
	}

	public virtual IObservable<bool> ObserveResult()
	{
		return Observable.Never<bool>();
	}

	public virtual IObservable<Unit> ObserveEggClick()
	{
		return Observable.Never<Unit>();
	}
}
