/*
 * Does arithmetic on bare ScottGarland BigInteger values with no currency wrapper: the operators
 * add and subtract, and Compare passes on CompareTo's result.
 */
using System;
using UnityEngine;

using ScottGarland;

public class BigIntegerCurrencyArithmetic : ICurrencyArithmetic<BigInteger>
{
    public BigInteger Add(BigInteger x, BigInteger y)
    {
        return x + y;
    }
    public BigInteger Substract(BigInteger x, BigInteger y)
    {
        return x - y;
    }
    public int Compare(BigInteger x, BigInteger y)
    {
        return x.CompareTo(y);
    }
}
