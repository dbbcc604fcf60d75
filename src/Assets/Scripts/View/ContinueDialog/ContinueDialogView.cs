/*
 * Concrete base for a continue dialog. Every setter is a no-op and both click streams stay silent
 * until a subclass overrides them.
 */
using UnityEngine;
using UniRx;

public class ContinueDialogView : MonoBehaviour
{
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void SetEnable (bool enable)
	{
	}

	public virtual void SetText (string text)
	{
	}

	public virtual void SetCost (string text)
	{
	}

	public virtual void SetDiamond (string text)
	{
	}

	public virtual IObservable<Unit> ObserveCancelClick ()
	{
		// Observable.Never neither emits nor completes, so subscribers simply wait.
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Unit> ObserveContinueClick ()
	{
		return Observable.Never<Unit>();
	} 
}
