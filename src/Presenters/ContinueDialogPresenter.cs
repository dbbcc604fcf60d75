/*
 * When the hero with id hero_takuto dies, shows a continue dialog with its cost and the live
 * diamond balance. Continue runs the paid continue command and Cancel runs the free one, after
 * which the dialog hides. Initialize must create `visible` and `dialogDisposable` before
 * base.Initialize, because OnLoaded uses both.
 */
using System;
using System.Linq;
using UniRx;

public class ContinueDialogPresenter : GameModelPresenterBase
{
	public ContinueDialogView dialog;
	ReactiveProperty<bool> visible;
	SerialDisposable dialogDisposable;

	static UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger ("ContinueDialogPresenter");

	protected override void Initialize (IReadOnlyReactiveProperty<GameModel> gameModel)
	{
		if (!dialog) {
			logger.Warning ("dialog is null");
			return;
		}
		visible = new ReactiveProperty<bool> (false).AddTo (gameObject);

		visible.Subscribe (
			x => {
				if (x) {
					dialog.Show ();
				} else {
					dialog.Hide ();
				}
			}).AddTo(gameObject);

		dialogDisposable = new SerialDisposable().AddTo(gameObject);

		base.Initialize (gameModel);
	}

	protected override IDisposable OnLoaded (GameModel model)
	{
		// The indexer throws if the hero id is missing; emissions with alive true change nothing,
		// so only a button click closes the dialog.
		return model.HeroInventory.ItemsForIds ["hero_takuto"].IsAlive.Subscribe (alive => {
			if (alive == false) {
				// Clears a previous death's subscriptions so repeated deaths never stack handlers.
				dialogDisposable.Disposable = null;
				var disposables = new CompositeDisposable();
				visible.Value = true;

				dialog.SetText(Localization.Get("continue_message"));
				dialog.SetCost(model.ContinueModel.Cost.Value.Value.ToString());

				model.MoneyInventory.DiamondWallet.Subscribe(x => {
					dialog.SetDiamond(x.Value.ToString());
				}).AddTo(disposables);

				model.ContinueModel.PayActivateState.Subscribe(state => {
					// The continue button is enabled only while paying is Available.
					if(state == ContinuePayActivateState.Available)
					{
						dialog.SetEnable(true);
					}
					else
					{
						dialog.SetEnable(false);
					}
				}).AddTo(disposables);

				var button = Observable.Merge(
					dialog.ObserveContinueClick().Select(_ => true),
					dialog.ObserveCancelClick().Select(_ => false)
				);

				button.Subscribe (ok => {
					if (ok) {
						model.ContinueModel.PayActivateCommand.Execute();
					} else {
						model.ContinueModel.FreeActivateCommand.Execute();
					}
					visible.Value = false;
					// Disposing here also ends this subscription, so each dialog reacts to one
					// click.
					dialogDisposable.Disposable = null;
				}).AddTo(disposables);

				dialogDisposable.Disposable = disposables;
			}
		});
	}
}
