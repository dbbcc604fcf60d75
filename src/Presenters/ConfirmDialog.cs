/*
 * Shows a shared confirmation dialog for each IConfirmDialogRequest message and hides it on
 * ConfirmDialogCloseRequest. Only one request is live at a time: a new request or a close request
 * disposes the previous one's subscriptions through `showConnection`.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

public class ConfirmDialogCloseRequest
{
	public static readonly ConfirmDialogCloseRequest Default = new ConfirmDialogCloseRequest ();

	public ConfirmDialogCloseRequest ()
	{
	}
}

public class ConfirmDialogPresenter : PresenterBase
{
	public ConfirmDialogView view;

	protected override IPresenter[] Children {
		get {
			return EmptyChildren;
		}
	}

	protected override void BeforeInitialize ()
	{
	}

	protected override void Initialize ()
	{
		var showConnection = new SerialDisposable ().AddTo (gameObject);

		MessageBroker.Default.Receive<IConfirmDialogRequest> ().Subscribe (request => {
			// Drops the previous request's handlers before the view is reconfigured.
			showConnection.Disposable = null;
			view.Show ();
			view.SetMessage (request.Message);
			view.SetType (request.DialogButtonType);
			view.SetYesBtnName(request.YesButtonName);
			view.SetNoBtnName(request.NoButtonName);
			var yesPush = view.ObserveYesClick ().Select (_ => true);
			var noPush = view.ObserveNoClick ().Select (_ => false);
			// Only the first Yes (true) or No (false) click counts; Publish lets the hide handler
			// and the requester share that one click stream.
			var status = Observable.Merge (yesPush, noPush).Take (1).Publish ();
			var statusChanged = status.Subscribe(
				_ => view.Hide()
			);
			var show = request.Response (status);
			// Connecting after request.Response lets the requester subscribe before any click is
			// delivered.
			var connection = status.Connect ();
			showConnection.Disposable = StableCompositeDisposable.Create(statusChanged, show, connection);
		}).AddTo (gameObject);

		MessageBroker.Default.Receive<ConfirmDialogCloseRequest>().Subscribe (_ => {
			showConnection.Disposable = null;
			view.Hide();
		}).AddTo(gameObject);
	}
}
