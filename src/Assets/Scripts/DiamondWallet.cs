/*
 * A wallet of Diamond balances whose purchased and free parts mirror two external int properties.
 * It starts from those properties with zero virtual diamonds. After every amount change it writes
 * both parts back and, if observed, emits a per-part change event. The per-part subjects are
 * created lazily on first observe, so changes before that are not reported.
 */
using UnityEngine;
using System;
using UniRx;

public class DiamondWallet : WalletBase<Diamond, Diamond.Arithmetic>
{
    public DiamondWallet(IReactiveProperty<int> purchasedAmountSource, IReactiveProperty<int> freeAmountSource) : base(new Diamond(purchasedAmountSource.Value, freeAmountSource.Value, 0))
    {

        ObserveAmountChanged().Subscribe(e =>
        {
            // Virtual diamonds are not written back, so they exist only inside this wallet.
            purchasedAmountSource.Value = e.NewAmount.PurchasedAmount;
            if (purchasedAmountChanged != null)
            {
                var purchased = new WalletAmountChangedEvent<int>(e.EventType, e.OldAmount.PurchasedAmount, e.NewAmount.PurchasedAmount, e.Tag, intArithmetic);
                purchasedAmountChanged.OnNext(purchased);
            }

            freeAmountSource.Value = e.NewAmount.FreeAmount;
            if (freeAmountChanged != null)
            {
                var free = new WalletAmountChangedEvent<int>(e.EventType, e.OldAmount.FreeAmount, e.NewAmount.FreeAmount, e.Tag, intArithmetic);
                freeAmountChanged.OnNext(free);
            }
        });
    }

    private static readonly IntCurrencyArithmetic intArithmetic = new IntCurrencyArithmetic();

    Subject<WalletAmountChangedEvent<int>> purchasedAmountChanged;
    Subject<WalletAmountChangedEvent<int>> freeAmountChanged;

    public IObservable<WalletAmountChangedEvent<int>> ObservePurchasedAmountChanged()
    {
        return this.purchasedAmountChanged ?? (this.purchasedAmountChanged = new Subject<WalletAmountChangedEvent<int>>());
    }

    public IObservable<WalletAmountChangedEvent<int>> ObserveFreeAmountChanged()
    {
        return this.freeAmountChanged ?? (this.freeAmountChanged = new Subject<WalletAmountChangedEvent<int>>());
    }

    public void SetPurchasedAmount(int purchasedAmount, object tag = null)
    {
        // Keeps the free amount but sets virtual to zero.
        SetAmount(new Diamond(purchasedAmount, Amount.FreeAmount, 0), tag);
    }
}
