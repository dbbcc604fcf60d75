/*
 * Immutable record of one wallet change: the kind of operation, the amounts before and after, the
 * caller's tag, and the arithmetic the wallet used.
 */
using UniRx;

public class WalletAmountChangedEvent<T>
{
    private WalletAmountChangedEventType eventType;

    public WalletAmountChangedEventType EventType
    {
        get { return this.eventType; }
    }

    private T oldAmount;

    public T OldAmount
    {
        get { return this.oldAmount; }
    }

    private T newAmount;

    public T NewAmount
    {
        get { return this.newAmount; }
    }

    private object tag;

    public object Tag
    {
        get { return this.tag; }
    }

    private ICurrencyArithmetic<T> arithmetic;

    public ICurrencyArithmetic<T> Arithmetic
    {
        get { return this.arithmetic; }
    }

    /// <summary>
    /// Computed on every read by passing the new and old amounts to the arithmetic's Substract, so
    /// it uses the wallet's own rules for T.
    /// </summary>
    public T DeltaAmount
    {
        get { return this.arithmetic.Substract(this.newAmount, this.oldAmount); }
    }

    public WalletAmountChangedEvent(WalletAmountChangedEventType eventType, T oldAmount, T newAmount, object tag, ICurrencyArithmetic<T> arithmetic)
    {
        this.eventType = eventType;
        this.oldAmount = oldAmount;
        this.newAmount = newAmount;
        this.tag = tag;
        this.arithmetic = arithmetic;
    }
}
