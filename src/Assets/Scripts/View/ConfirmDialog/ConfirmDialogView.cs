/*
 * Abstract confirm dialog. Callers set the message, button type and button labels, then subscribe
 * to yes and no clicks; Show and Hide are empty.
 */
using System;

using UnityEngine;
using UniRx;

public abstract class ConfirmDialogView : MonoBehaviour
{
	public enum DialogBtnType
	{
		Confirm,
		/// <summary>
		/// YesNo has the same value as Confirm, so the two cannot be told apart at runtime.
		/// </summary>
		YesNo = Confirm,
		Message,
	}

	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public abstract void SetMessage (string message);
	public abstract void SetType (DialogBtnType type);
	public abstract void SetYesBtnName (string name);
	public abstract void SetNoBtnName (string name);
	public abstract IObservable<Unit> ObserveNoClick ();
	public abstract IObservable<Unit> ObserveYesClick ();
}
