/*
 * Reconciles the local diamond wallet with server-reported balances. FindAndSync fetches the user
 * from the server, then calls Sync. Sync sets the purchased amount to the server's pay diamonds,
 * with negatives clamped to zero. A positive free count is stored in "temporary_free_diamonds",
 * saved, and consumed on the server; on success it is added to the wallet. Sync first applies any
 * leftover temporary amount. A new call to FindAndSync or Sync cancels the previous in-flight one
 * of the same kind.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class DiamondSynchronizer : DisposableBase
{
	private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("DiamondSynchronizer");

	private ReactiveDictionary<string, object> source;

	private DiamondSynchronizerCreationContext context;

	private SerialDisposable findDisposable;

	private SerialDisposable syncDisposable;

	private IReactiveProperty<int> temporaryFreeDiamonds;

	public DiamondSynchronizer(Dictionary<string, object> source, DiamondSynchronizerCreationContext context)
	{
		this.source = source.ToReactiveDictionary();
		this.context = context;
		this.findDisposable = new SerialDisposable().AddTo(this.Disposables);
		this.syncDisposable = new SerialDisposable().AddTo(this.Disposables);
		this.temporaryFreeDiamonds =
			this.source.ValueAsReactiveProperty("temporary_free_diamonds", 0).
			SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
	}

	public void FindAndSync()
	{
		logger.Log("find");

		// Clearing first disposes the running find before the new request starts.
		this.findDisposable.Disposable = null;
		this.findDisposable.Disposable = this.context.User.FetchUserToken().
			ContinueWith(userToken =>
				this.context.UserApi.FindUserAsyncParsed(userToken.UserId, userToken.Token)).
			CatchIgnore((Exception e) => {
				logger.ErrorFormatLazy("find failure, exception={0}", e);
			}).Subscribe(result => {
				logger.Log("find complete");

				this.Sync(result);
			});
	}

	public void Sync(ApiExtensions.IDiamondResult result)
	{
		this.syncDisposable.Disposable = null;

		logger.Log("sync");

		// Applies an amount left from an earlier Sync that did not finish, then zeroes it, before
		// new amounts arrive.
		this.ApplyTemporaryFreeDiamonds();

		var group = new CompositeDisposable();
		this.context.User.FetchUserToken().Subscribe(userToken => {
			int? purchaseDiamond = result.PayDiamond;
			if (purchaseDiamond != null) {
				if (purchaseDiamond != null && purchaseDiamond < 0) {
					purchaseDiamond = 0;
				}

				logger.LogFormatLazy("set purchased diamonds, amount={0}", purchaseDiamond.Value);

				this.context.DiamondWallet.SetPurchasedAmount(purchaseDiamond.Value, "SYNC_WITH_SERVER");
				this.context.Savable.Save();
			}

			int? freeDiamond = result.FreeDiamond;
			if (freeDiamond != null && freeDiamond > 0) {
				logger.LogFormatLazy("consume free diamonds, amount={0}", freeDiamond.Value);

				// Saved before the server call, so an amount already requested is still applied by
				// a later Sync if this one stops early.
				this.temporaryFreeDiamonds.Value += freeDiamond.Value;
				this.context.Savable.Save();

				this.context.DiamondConsumeApi.ConsumeFreeAsync(freeDiamond.Value,
					userToken.UserId,
					userToken.Token).CatchIgnore((Exception e) => {
						logger.ErrorFormatLazy("consume free diamonds failure, exception={0}", e);
						// On failure the pending amount is dropped and nothing is added to the
						// wallet.
						this.temporaryFreeDiamonds.Value = 0;
					}).Subscribe(_ => {
						logger.LogFormatLazy("add free diamonds, amount={0}", freeDiamond.Value);
						this.ApplyTemporaryFreeDiamonds();
					}).AddTo(group);
			}
		}).AddTo(group);
		this.syncDisposable.Disposable = group;
	}

	private void ApplyTemporaryFreeDiamonds()
	{
		var value = this.temporaryFreeDiamonds.Value;
		logger.LogFormatLazy("apply temporary free diamonds, amount={0}", value);

		// Runs even when the value is 0; the counter is reset and saved either way.
		this.context.DiamondWallet.Add(Diamond.CreateFreeDiamonds(value));
		this.temporaryFreeDiamonds.Value = 0;
		this.context.Savable.Save();
	}
}
