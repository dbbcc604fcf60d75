/*
 * Base tutorial dialog shown with an id, a message and a fairy emotion; all defaults are empty or
 * never emit.
 */
using UniRx;
using UnityEngine;

public abstract class TutorialDialog : MonoBehaviour
{
	public enum FairyEmotion
	{
		Normal,
		/// <summary>
		/// None has the same value as Normal.
		/// </summary>
		None = Normal,
		Smiley,
		Sad,
		Surprised,
	}

	public virtual void Show (string tutorialId, string message, FairyEmotion emotion)
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void HideMessage ()
	{
	}

	public virtual IObservable<Unit> ObserveClick ()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<string> ObserveInitName ()
	{
		return Observable.Never<string>();
	}
}
