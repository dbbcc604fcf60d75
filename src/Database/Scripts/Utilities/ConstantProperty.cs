/*
 * Wraps a fixed value as a read-only reactive property whose subscribers get that value once,
 * immediately, and nothing after.
 */
using System;
using UniRx;

// version of ReactiveProperty that is constant. Useful when some apis require IReadOnlyReactiveProperty

public class ConstantProperty<T> : IReadOnlyReactiveProperty<T>
{
    private T value;
    
    public ConstantProperty(T value)
    {
        this.value = value;
    }
    
    public T Value => value;

    public bool HasValue => true;
    
    public IDisposable Subscribe(IObserver<T> observer) 
    {
        observer.OnNext(value);

        // Nothing is kept per subscriber, so there is nothing to cancel.
        return Disposable.Empty;
    }
}

public static class ConstantPropertyExtensions
{
    public static ConstantProperty<T> ToConstantProperty<T>(this T source)
    {
        return new ConstantProperty<T>(source);
    }
}
