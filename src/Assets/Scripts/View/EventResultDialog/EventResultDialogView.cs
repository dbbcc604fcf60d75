/*
 * Base event result dialog, shown with an isFirst flag and a tap count, and with three abstract
 * click streams.
 */
using UnityEngine;
using UniRx;

public abstract class EventResultDialogView : MonoBehaviour
{
	public virtual void Show (bool isFirst)
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void SetTapCount (string num)
	{
	}

	public abstract IObservable<Unit> ObserveFirstResultOkClick ();
	public abstract IObservable<Unit> ObserveFirstResultWatchClick ();
	public abstract IObservable<Unit> ObserveResultNextClick ();
}
