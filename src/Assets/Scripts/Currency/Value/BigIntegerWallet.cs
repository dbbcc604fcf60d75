/*
 * Wallet over a BigInteger amount, with BigIntegerCurrencyArithmetic supplying WalletBase's
 * arithmetic.
 */
using UnityEngine;

using ScottGarland;

public class BigIntegerWallet : WalletBase<BigInteger, BigIntegerCurrencyArithmetic>
{
    public BigIntegerWallet() : base() { }

    public BigIntegerWallet(BigInteger amount) : base(amount) { }
}
