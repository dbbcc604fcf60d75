/*
 * Both checks call the wallet's Spend with null and true. The reactive form re-runs only after
 * both wallet and price have emitted, reports only changes and starts at false.
 */
using UnityEngine;
using UniRx;

public static class WalletExtensions
{
    public static bool CanSpend<T>(this IWallet<T> wallet, T value)
    {
        return wallet.Spend(value, null, true);
    }

    public static ReadOnlyReactiveProperty<bool> CanSpendReactive<T>(this IWallet<T> wallet, IReadOnlyReactiveProperty<T> value)
    {
        return wallet.CombineLatest(value, (_, x) => wallet.Spend(x, null, true)).DistinctUntilChanged().ToReadOnlyReactivePropertySafe(false);
    }
}
