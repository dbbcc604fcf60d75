/*
 * Sends a purchase receipt for server verification, with user id, token and signature as form
 * fields and the signed data passed separately.
 */
using UniRx;
using System;

public class DiamondPurchaseApiAndroid : IDiamondPurchaseApiAndroid
{
    public IObservable<string> PurchaseAsync(string userId, string signedData, string signature, string token)
    {
        return ApiHelper.PostText(ApiHelper.ToUrl("/receipt/verify/and"), new[]
        {
            Tuple.Create("u", userId),
            Tuple.Create("t", token),
            Tuple.Create("s", signature),
        }, signedData);
    }
}
