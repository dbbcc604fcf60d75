/*
 * Base offline gold view. A Coin carries only an opaque key that Discard takes, and both streams
 * never emit by default.
 */
using UnityEngine;
using UniRx;

public abstract class OfflineGoldView : MonoBehaviour
{
	public class Coin
	{
		public object key;
	}

	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void Add (Coin coin)
	{
	}

	public virtual void Discard (object key)
	{
	}

	public virtual IObservable<Unit> ObserveClick ()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<Coin> ObserveReceived ()
	{
		return Observable.Never<Coin>();
	}
}
