/*
 * Does arithmetic on currency wrappers whose Value is a ScottGarland BigInteger. Add and Substract
 * combine the raw values and wrap the result through a static TF factory, one per closed generic
 * type, while Compare orders by Value.
 */
using ScottGarland;

public abstract class BigIntegerBasedCurrencyArithmeticBase<TC, TF> : ICurrencyArithmetic<TC>
    where TC : ICurrency<BigInteger>
    where TF : ICurrencyFactory<BigInteger, TC>, new()
{
    private static readonly TF factory = new TF();

    public TC Add(TC x, TC y)
    {
        var factory = BigIntegerBasedCurrencyArithmeticBase<TC, TF>.factory;
        return factory.CreateCurrency(x.Value + y.Value);
    }

    public TC Substract(TC x, TC y)
    {
        var factory = BigIntegerBasedCurrencyArithmeticBase<TC, TF>.factory;
        return factory.CreateCurrency(x.Value - y.Value);
    }

    public int Compare(TC x, TC y)
    {
        return x.Value.CompareTo(y.Value);
    }
}
