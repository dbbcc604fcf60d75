/*
 * Abstract party list view. Callers fill a header and rows, update or append rows, and subscribe
 * to close and row clicks. The ten, hundred, revive, detail and prestige streams, ClearList and
 * SetPrestigeVisible default to doing nothing.
 */
using UnityEngine;
using UniRx;

public abstract class PartyView : MonoBehaviour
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
	/// This shorthand uses the Coin header type, while the other list views default to Diamond or
	/// Feed.
	/// </summary>
	public virtual void SetHeader (string gold, string title)
	{
		SetHeader (ScrollHeaderType.Coin, gold, title);
	}

	public abstract void SetHeader (ScrollHeaderType headerType, string num, string name);
	public abstract void SetList (PartyListModel[] models);

	public virtual void ClearList ()
	{
	}

	public abstract void ChangeModel (int index, PartyListModel model);
	public abstract void AddModel (PartyListModel model);

	public abstract IObservable<Unit> ObserveCloseClick ();
	public abstract IObservable<PartyListModel> ObserveClick ();

	/// <summary>
	/// Each optional stream defaults to Observable.Never, so a subclass that skips it never raises
	/// that click.
	/// </summary>
	public virtual IObservable<PartyListModel> ObserveTenClick ()
	{
		return Observable.Never<PartyListModel>();
	}

	public virtual IObservable<PartyListModel> ObserveHundredClick ()
	{
		return Observable.Never<PartyListModel>();
	}

	public virtual IObservable<PartyListModel> ObserveReviveClick ()
	{
		return Observable.Never<PartyListModel>();
	}

	public virtual IObservable<Unit> ObservePrestigeClick ()
	{
		return Observable.Never<Unit>();
	}

	public virtual IObservable<PartyListModel> ObserveDetailClick ()
	{
		return Observable.Never<PartyListModel>();
	}

	public virtual void SetPrestigeVisible (bool visible)
	{
	}
}
