/*
 * Wallet over a double amount, backed by DoubleCurrencyArithmetic.
 */
using UnityEngine;

public class DoubleWallet : WalletBase<double, DoubleCurrencyArithmetic>
{
    public DoubleWallet() : base() { }

    public DoubleWallet(double amount) : base(amount) { }
}
