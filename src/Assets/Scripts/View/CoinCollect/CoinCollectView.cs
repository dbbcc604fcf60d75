/*
 * Abstract coin-collect view with show, hide and a click stream.
 */
using UnityEngine;
using UniRx;

public abstract class CoinCollectView : MonoBehaviour
{
	public abstract void Show ();
	public abstract void Hide ();

	public abstract IObservable<Unit> ObserveClick ();
}
