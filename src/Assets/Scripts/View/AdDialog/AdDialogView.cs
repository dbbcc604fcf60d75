/*
 * Abstract ad dialog view. Callers set an icon type, message and watched flag, then react to the
 * video, cancel and present click streams.
 */
using UnityEngine;
using UniRx;

public abstract class AdDialogView : MonoBehaviour
{
	public class Ad
	{
		public string iconSpriteName;
		public string text;
		public bool isWatched;
	}

	/// <summary>
	/// Icon choices passed to SetIconType.
	/// </summary>
	public enum IconType
    {
		Gold,
		Diamond,
		Mana,
		Rune,
	}

	public abstract void Show ();
	public abstract void Hide ();

	public abstract void SetIconType (IconType value);
	public abstract void SetMessage (string text);
	public abstract void SetWatched (bool value);

	public abstract IObservable<Unit> ObserveVideoClick ();
	public abstract IObservable<Unit> ObserveCancelClick ();
	public abstract IObservable<Unit> ObservePresentClick ();
}
