/*
 * Tracks diamond spending. It submits once on load, then watches the wallet's purchased amount
 * and, on each decrease, records the difference as consumed and submits again.
 */
using System;
using UniRx;

public class DiamondConsumerPresenter : GameModelPresenterBase
{
    protected override IDisposable OnLoaded(GameModel model)
    {
        var disposable = new CompositeDisposable();

        model.DiamondConsumer.Submit();

        var wallet = model.MoneyInventory.DiamondWallet;

        var current = Observable.Return(wallet.Amount.PurchasedAmount);
        // Server-sync changes are dropped, so the next difference is measured from the last value
        // that was not a sync.
        var changed = wallet
            .ObservePurchasedAmountChanged()
            .Where(e => (e.Tag as string) != "SYNC_WITH_SERVER")
            .Select(e => e.NewAmount);

        // Pairs the starting amount with each later value: a change from 100 to 70 gives −30,
        // which consumes 30, while increases are ignored.
        current.Concat(changed)
            .Pairwise((old, neu) => neu - old)
            .Subscribe(deltaAmount =>
            {
                if (deltaAmount < 0)
                {
                    model.DiamondConsumer.Consume(-deltaAmount);
                    model.DiamondConsumer.Submit();
                }
            })
            .AddTo(disposable);

        return disposable;
    }
}
