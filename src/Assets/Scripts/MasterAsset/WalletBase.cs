/*
 * Generic currency wallet. It keeps the amount in a ReactiveProperty and does all math through a
 * static TA instance. Subscribe streams the amount values, while ObserveAmountChanged streams
 * change events carrying the old amount, new amount and tag. That subject is created on first
 * request, so events are built only after someone asks. SetAmount, Add and Spend throw
 * ObjectDisposedException after Dispose.
 */
using System;
using UniRx;

public abstract class WalletBase<T, TA> : IDisposable, IWallet<T>
    where T : new()
    where TA : ICurrencyArithmetic<T>, new()
{
    /// <summary>
    /// There is one arithmetic instance per closed generic type, shared by every wallet with the
    /// same T and TA.
    /// </summary>
    private static readonly TA arithmetic = new TA();
    
    private ReactiveProperty<T> amount;
    T IReadOnlyReactiveProperty<T>.Value { get { return this.amount.Value; } }
    bool IReadOnlyReactiveProperty<T>.HasValue { get { return this.amount.HasValue; } }

    public T Amount
    {
        get { return this.amount.Value; }
    }

    public WalletBase()
    {
        // The starting amount is the default-constructed T.
        this.amount = new ReactiveProperty<T>(new T());
    }

    public WalletBase(T amount)
    {
        this.amount = new ReactiveProperty<T>(amount);
    }

    private Subject<WalletAmountChangedEvent<T>> amountChanged;
    public IObservable<WalletAmountChangedEvent<T>> ObserveAmountChanged()
    {
        return this.amountChanged ?? (this.amountChanged = new Subject<WalletAmountChangedEvent<T>>());
    }

    public void SetAmount(T value, object tag = null)
    {
        if (this.isDisposed) {
            throw new ObjectDisposedException(string.Empty);
        }

        var oldAmount = this.amount.Value;

        // The amount is stored before the event is built, so the event's new amount matches what
        // subscribers of the amount see.
        this.amount.Value = value;

        if (this.amountChanged != null)
        {
            var evt = new WalletAmountChangedEvent<T>(WalletAmountChangedEventType.SetAmount, oldAmount, this.amount.Value, tag, WalletBase<T, TA>.arithmetic);
            this.amountChanged.OnNext(evt);
        }
    }

    public void Add(T value, object tag = null)
    {
        if (this.isDisposed) {
            throw new ObjectDisposedException(string.Empty);
        }

        var oldAmount = this.amount.Value;

        this.amount.Value = WalletBase<T, TA>.arithmetic.Add(this.amount.Value, value);

        if (this.amountChanged != null)
        {
            var evt = new WalletAmountChangedEvent<T>(WalletAmountChangedEventType.Add, oldAmount, this.amount.Value, tag, WalletBase<T, TA>.arithmetic);
            this.amountChanged.OnNext(evt);
        }
    }

    public bool Spend(T value, object tag = null, bool dryRun = false)
    {
        if (this.isDisposed) {
            throw new ObjectDisposedException(string.Empty);
        }

        // Spend succeeds when Compare returns zero or more. With dryRun it then returns true
        // without changing the amount or raising an event; a failed check returns false and leaves
        // everything as it was.
        if (WalletBase<T, TA>.arithmetic.Compare(this.amount.Value, value) >= 0)
        {
            if (!dryRun)
            {
                var oldAmount = this.amount.Value;

                this.amount.Value = WalletBase<T, TA>.arithmetic.Substract(this.amount.Value, value);

                if (this.amountChanged != null)
                {
                    var evt = new WalletAmountChangedEvent<T>(WalletAmountChangedEventType.Spend, oldAmount, this.amount.Value, tag, WalletBase<T, TA>.arithmetic);
                    this.amountChanged.OnNext(evt);
                }
            }
            return true;
        }

        return false;
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        // Subscribers go straight to the ReactiveProperty, which sends them the current amount
        // first.
        return this.amount.Subscribe(observer);
    }

    private bool isDisposed;
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls return here, so the property and subject are disposed only once.
        if (this.isDisposed) return;
        this.isDisposed = true;

        if (this.amount != null)
        {
            this.amount.Dispose();
        }
        if (this.amountChanged != null)
        {
            this.amountChanged.Dispose();
        }
    }
}
