/*
 * Abstract event screen with a list mode and a start view. Callers fill a header and event list,
 * open a start view for a model, return to the list and lock it, and react to close, row, return,
 * reward-info and start clicks.
 */
using UnityEngine;
using UniRx;

public abstract class EventView : MonoBehaviour
{
	public enum ScrollHeaderType
	{
		Diamond,
		Coin,
		Feed,
	}

	public abstract void Show ();
	public abstract void Hide ();

	/// <summary>
	/// Shorthand that always uses the Diamond header type.
	/// </summary>
	public virtual void SetHeader (string diamond, string title)
	{
		SetHeader (ScrollHeaderType.Diamond, diamond, title);
	}

	public abstract void SetHeader (ScrollHeaderType headerType, string num, string name);
	public abstract void SetList (EventListModel[] models);
	/// <summary>
	/// The parameterless overload passes a zero-length array rather than null, so implementations
	/// never receive null here.
	/// </summary>
	public void SetList () { SetList (new EventListModel[0]); }

	public abstract void ChangeModel (int index, EventListModel model);
	public abstract void AddModel (EventListModel model);

	public abstract void ShowStartView (EventStartModel models);
	public abstract void ChangeStartModel (EventStartModel model);
	public abstract void ReturnList ();
	public abstract void LockToStartView (bool isLock);
	public abstract void SetEggSpriteName (string spriteName);
	public abstract void SetListMessage (string message);

	public abstract IObservable<Unit> ObserveCloseClick ();
	public abstract IObservable<EventListModel> ObserveClick ();
	public abstract IObservable<Unit> ObserveReturnClick ();
	public abstract IObservable<Unit> ObserveRewordInfoClick ();
	public abstract IObservable<Unit> ObserveStartClick ();
}
