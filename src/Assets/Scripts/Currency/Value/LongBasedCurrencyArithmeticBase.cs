/*
 * Does arithmetic on currency wrappers holding a long Value. Add and Substract wrap the raw result
 * through a static TF factory shared per closed generic type, and Compare orders by Value.
 */
using System;
using UnityEngine;


public abstract class LongBasedCurrencyArithmeticBase<TC, TF> : ICurrencyArithmetic<TC>
    where TC : ICurrency<long>
    where TF : ICurrencyFactory<long, TC>, new()
{
    private static readonly TF factory = new TF();

    public TC Add(TC x, TC y)
    {
        var factory = LongBasedCurrencyArithmeticBase<TC, TF>.factory;
        return factory.CreateCurrency(x.Value + y.Value);
    }

    public TC Substract(TC x, TC y)
    {
        var factory = LongBasedCurrencyArithmeticBase<TC, TF>.factory;
        return factory.CreateCurrency(x.Value - y.Value);
    }

    public int Compare(TC x, TC y)
    {
        return x.Value.CompareTo(y.Value);
    }
}
