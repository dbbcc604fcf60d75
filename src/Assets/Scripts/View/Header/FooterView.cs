/*
 * Abstract footer button with a new flag, an enabled state and a click stream.
 */
using UnityEngine;
using UniRx;

public abstract class FooterView : MonoBehaviour
{
	public abstract void SetNewFlag (bool isNew);
	public abstract void SetEnable (bool enable);
	public abstract IObservable<Unit> ObserveClick ();
}
