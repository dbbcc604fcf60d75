/*
 * Abstract skill button with state hooks, time-left setters that take a progress value and a
 * formatted string, and a click stream that yields a SkillUI.
 */
using System;

using UnityEngine;
using UniRx;

public abstract class SkillView : MonoBehaviour
{
	public virtual void SetUnlocked (bool value)
	{
	}

	public abstract void OnAvailable ();

	public virtual void OnBeginSkill ()
	{
	}

	public virtual void OnEndSkill ()
	{
	}

	public abstract void SetUseTimeLeft (float p, string timeStr);
	public abstract void SetWaitTimeLeft (float p, string timeStr);

	public abstract IObservable<SkillUI> ObserveClick ();

	public virtual void SetEnabled (bool enable)
	{
	}
}
