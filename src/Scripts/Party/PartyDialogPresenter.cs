/*
 * Shows the party dialog for each IPartyDialogRequest published on the message broker and hands
 * the request the dialog's close and rename streams. A SerialDisposable holds the current
 * request's subscriptions, so a new request drops the old ones before it reuses the view.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Diagnostics;

public class PartyDialogPresenter : PresenterBase
{
    public PartyDialogView view;

    protected override IPresenter[] Children => EmptyChildren;

    protected override void BeforeInitialize()
    {
    }

    protected override void Initialize()
    {
        var showConnection = new SerialDisposable().AddTo(gameObject);

        MessageBroker.Default.Receive<IPartyDialogRequest>()
            .Subscribe(request =>
            {
                showConnection.Disposable = null;
                view.Show();
                view.SetValue(request.Model);

                // Shared so that the hide handler and the request's own response use one
                // subscription to the close button.
                var closeClickStream = view.ObserveCloseClick().Share();
                var closeClickDisposable = closeClickStream.Subscribe(_ =>
                {
                    view.Hide();
                });

                var responseDisposable = request.Response(closeClickStream, view.ObserveChangeName());
                showConnection.Disposable = StableCompositeDisposable.Create(closeClickDisposable, responseDisposable);
            })
            .AddTo(gameObject);
    }
}
