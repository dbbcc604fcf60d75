/*
 * Base fairy view. The show and hide hooks are empty and the click stream never fires, while
 * ObserveOpenBox must be overridden.
 */
using UnityEngine;
using UniRx;

public abstract class FairyView : MonoBehaviour
{
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void HideFairy ()
	{
	}

	public virtual void HideTreasureBox ()
	{
	}

	public virtual IObservable<Unit> ObserveClick ()
	{
		return Observable.Never<Unit>();
	}

	public abstract IObservable<Unit> ObserveOpenBox ();
}
