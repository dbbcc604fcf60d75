/*
 * Abstract popup with a message and a close stream; Show and Hide are empty.
 */
using UnityEngine;
using UniRx;

public abstract class PopupDialogView : MonoBehaviour
{
	public abstract void SetMessage (string message);
	public abstract IObservable<Unit> ObserveCloseClick ();

	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}
}
