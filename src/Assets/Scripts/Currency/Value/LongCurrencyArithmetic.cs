/*
 * Plain long arithmetic for wallets, with Compare passing on long.CompareTo's result.
 */
using System;
using UnityEngine;

public class LongCurrencyArithmetic : ICurrencyArithmetic<long>
{
    public long Add(long x, long y)
    {
        return x + y;
    }

    public long Substract(long x, long y)
    {
        return x - y;
    }

    public int Compare(long x, long y)
    {
        return x.CompareTo(y);
    }
}
