/*
 * Abstract settings dialog. Presenters set the BGM, SE and push toggles, diamond counts, user ID
 * and a transfer code with its date. They subscribe to click streams for each toggle, the code
 * actions, the two law pages, inquiry and close.
 */
using UnityEngine;
using UniRx;

public abstract class SettingDialogView : MonoBehaviour
{
	public enum ResetDialogBtnType
	{
		Confirm,
		Message,
	}

	/// <summary>
	/// Show, Hide and the transfer-code panel hooks default to no-ops.
	/// </summary>
	public virtual void Show ()
	{
	}

	public virtual void Hide ()
	{
	}

	public virtual void ShowTransferCode ()
	{
	}

	public virtual void HideTransferCode ()
	{
	}

	public abstract void SetBGM (bool on);
	public abstract void SetSE (bool on);
	public abstract void SetPush (bool on);

	public abstract void SetCompensationDiamond (string num);
	public abstract void SetFreeDiamond (string num);

	public abstract void SetUserId (string id);
	public abstract void SetTransferCode (string code);
	public abstract void SetCodeDateTime (string date);

	public abstract IObservable<Unit> ObserveBGMClick ();
	public abstract IObservable<Unit> ObserveSEClick ();
	public abstract IObservable<Unit> ObservePushClick ();

	public abstract IObservable<Unit> ObserveCodeClick ();
	public abstract IObservable<Unit> ObserveUpdateClick ();
	public abstract IObservable<Unit> ObserveCopyClick ();

	/// <summary>
	/// Only the inquiry stream has a default, which never emits; every other stream is abstract.
	/// </summary>
	public virtual IObservable<Unit> ObserveInqueryClick ()
	{
		return Observable.Never<Unit>();
	}

	public abstract IObservable<Unit> ObserveCodeCloseClick ();
	public abstract IObservable<Unit> ObserveFundSettlementLawClick ();
	public abstract IObservable<Unit> ObserveSpecificTradeLawClick ();
	public abstract IObservable<Unit> ObserveCloseClick ();
}
