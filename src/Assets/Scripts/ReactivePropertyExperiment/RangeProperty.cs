/*
 * Keeps its value inside [MinValue, MaxValue] at construction and on every set. Subscription,
 * HasValue and disposal pass straight to an inner ReactiveProperty.
 */
using System.Collections.Generic;
using UniRx;

public class RangeProperty<T> : IReactiveProperty<T>, IDisposable where T : IComparable<T>
{
    private readonly ReactiveProperty<T> inner;

    public RangeProperty(T initialValue, T minValue, T maxValue)
    {
        // The bounds must be set before the inner property is built, since Clamp reads them.
        MinValue = minValue;
        MaxValue = maxValue;
        inner = new ReactiveProperty<T>(Clamp(initialValue));
    }

    public T MinValue { get; private set; }
    public T MaxValue { get; private set; }

    public T Value
    {
        get { return inner.Value; }
        // With range 0..10 and value 10, setting 15 stores 10; UniRx's ReactiveProperty then
        // notifies nobody, since the value is unchanged.
        set { inner.Value = Clamp(value); }
    }

    public bool HasValue
    {
        get { return inner.HasValue; }
    }

    private T Clamp(T value)
    {
        // Out-of-range values become the nearer bound: with 0..10, -3 becomes 0.
        if (value.CompareTo(MinValue) < 0) return MinValue;
        if (value.CompareTo(MaxValue) > 0) return MaxValue;
        return value;
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return inner.Subscribe(observer);
    }

    public void Dispose()
    {
        inner.Dispose();
    }

    public override string ToString()
    {
        return inner.ToString();
    }
}
