/*
 * Wallet over a long amount, backed by LongCurrencyArithmetic.
 */
using UnityEngine;

public class LongWallet : WalletBase<long, LongCurrencyArithmetic>
{
    public LongWallet() : base() { }

    public LongWallet(long amount) : base(amount) { }
}
