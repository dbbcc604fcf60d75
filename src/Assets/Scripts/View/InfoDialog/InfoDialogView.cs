/*
 * Abstract info dialog with a visibility getter and setter, title, message, OK label and an OK
 * click stream.
 */
using UnityEngine;
using UniRx;

public abstract class InfoDialogView : MonoBehaviour
{
	public abstract bool GetVisible ();
	public abstract void SetVisible (bool value);
	public abstract void SetTitle (string text);
	public abstract void SetMessage (string text);
	public abstract void SetOKButtonText (string text);
	public abstract IObservable<Unit> ObserveOKButtonClick ();
}
