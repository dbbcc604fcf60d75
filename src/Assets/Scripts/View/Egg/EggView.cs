/*
 * Base egg screen view. It takes display items and a close stream, and all defaults are empty or
 * never emit.
 */
using UnityEngine;
using UniRx;

public abstract class EggView : MonoBehaviour
{
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void SetItems (EggViewItem[] items)
	{
	}

	public virtual IObservable<Unit> ObserveCloseClick ()
	{
		return Observable.Never<Unit>();
	}
}
