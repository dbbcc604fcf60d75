/*
 * Plain int arithmetic for wallets, with Compare passing on int.CompareTo's result.
 */
using System;
using UnityEngine;

public class IntCurrencyArithmetic : ICurrencyArithmetic<int>
{
    public int Add(int x, int y)
    {
        return x + y;
    }
    public int Substract(int x, int y)
    {
        return x - y;
    }
    public int Compare(int x, int y)
    {
        return x.CompareTo(y);
    }
}
