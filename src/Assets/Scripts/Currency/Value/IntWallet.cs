/*
 * Wallet over an int amount, backed by IntCurrencyArithmetic.
 */
using UnityEngine;

public class IntWallet : WalletBase<int, IntCurrencyArithmetic>
{
    public IntWallet() : base() { }

    public IntWallet(int amount) : base(amount) { }
}
