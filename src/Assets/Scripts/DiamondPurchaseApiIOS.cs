/*
 * iOS purchases are unsupported: the returned observable fails with NotSupportedException.
 */
using System;
using UniRx;

public class DiamondPurchaseApiIOS : IDiamondPurchaseApiIOS
{
    public IObservable<string> PurchaseAsync(string userId, string receipt, string token)
    {
        return Observable.Throw<string>(new NotSupportedException());
    }
}
