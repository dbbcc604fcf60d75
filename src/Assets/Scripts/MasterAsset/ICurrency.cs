/*
 * Generic currency contracts over any amount type. The wallet is itself an observable amount, and
 * each change can carry a tag object.
 */
using UniRx;

public interface ICurrency<T>
{
    T Value { get; }
}

public interface ICurrencyFactory<T, TC>
{
    TC CreateCurrency(T value);
}

public interface ICurrencyArithmetic<T>
{
    T Add(T x, T y);
    T Substract(T x, T y);
    int Compare(T x, T y);
}

public interface IWallet<T> : IReadOnlyReactiveProperty<T>
{
    T Amount { get; }
    void SetAmount(T value, object tag = null);
    void Add(T value, object tag = null);
    bool Spend(T value, object tag = null, bool dryRun = false);
}

public enum WalletAmountChangedEventType
{
    SetAmount,
    Add,
    Spend,
}
