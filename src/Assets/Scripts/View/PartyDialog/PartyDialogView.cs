/*
 * Abstract party dialog that displays a model and reports name changes as strings and close
 * clicks; Show and Hide are empty.
 */
using UnityEngine;
using UniRx;

public abstract class PartyDialogView : MonoBehaviour
{
	public abstract void SetValue (PartyDialogModel model);

	public abstract IObservable<string> ObserveChangeName ();
	public abstract IObservable<Unit> ObserveCloseClick ();

	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}
}
