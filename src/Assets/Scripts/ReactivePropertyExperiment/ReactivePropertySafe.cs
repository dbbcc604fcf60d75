/*
 * Variants of ReactiveProperty and ReadOnlyReactiveProperty that hold a second subscription to the
 * source, besides whatever the base class does with it. That subscription's error handler rethrows
 * the exception, and it is disposed with the property. The extension methods are plain constructor
 * calls in fluent form.
 */
using System;
using UniRx;

public class ReactivePropertySafe<T> : ReactiveProperty<T>
{
    /// <summary>
    /// Null when built from an initial value alone; otherwise the extra subscription to the source.
    /// </summary>
    IDisposable sourceConnection;

    public ReactivePropertySafe(T initialValue)
        : base(initialValue)
    {
        sourceConnection = null;
    }

    public ReactivePropertySafe(IObservable<T> source)
        : base(source)
    {
        // Values and completion are ignored here; only an error does anything, and it is thrown
        // from inside the source's OnError call.
        sourceConnection = source
            .Subscribe(_ => { }, ex => { throw ex; }, () => { });
    }

    public ReactivePropertySafe(IObservable<T> source, T initialValue)
        : base(source, initialValue)
    {
        sourceConnection = source
            .Subscribe(_ => { }, ex => { throw ex; }, () => { });
    }

    bool isDisposed;

    protected override void Dispose(bool disposing)
    {
        // The guard keeps the connection from being disposed twice; the extra subscription is
        // dropped before the base class disposes its own state.
        if (isDisposed) return;
        isDisposed = true;

        if (sourceConnection != null)
        {
            sourceConnection.Dispose();
            sourceConnection = null;
        }

        base.Dispose(disposing);
    }
}

/// <summary>
/// Same pattern over the read-only base, which offers no constructor taking only an initial value.
/// </summary>
public class ReadOnlyReactivePropertySafe<T> : ReadOnlyReactiveProperty<T>
{
    IDisposable sourceConnection;

    public ReadOnlyReactivePropertySafe(IObservable<T> source)
        : base(source)
    {
        sourceConnection = source
            .Subscribe(_ => { }, ex => { throw ex; }, () => { });
    }

    public ReadOnlyReactivePropertySafe(IObservable<T> source, T initialValue)
        : base(source, initialValue)
    {
        sourceConnection = source
            .Subscribe(_ => { }, ex => { throw ex; }, () => { });
    }

    bool isDisposed;

    protected override void Dispose(bool disposing)
    {
        if (isDisposed) return;
        isDisposed = true;

        if (sourceConnection != null)
        {
            sourceConnection.Dispose();
            sourceConnection = null;
        }

        base.Dispose(disposing);
    }
}

public static class ReactivePropertySafeExtensions
{
    public static ReactivePropertySafe<T> ToReactivePropertySafe<T>(this IObservable<T> source)
    {
        return new ReactivePropertySafe<T>(source);
    }

    public static ReactivePropertySafe<T> ToReactivePropertySafe<T>(this IObservable<T> source, T initialValue)
    {
        return new ReactivePropertySafe<T>(source, initialValue);
    }

    public static ReadOnlyReactivePropertySafe<T> ToReadOnlyReactivePropertySafe<T>(this IObservable<T> source)
    {
        return new ReadOnlyReactivePropertySafe<T>(source);
    }

    public static ReadOnlyReactivePropertySafe<T> ToReadOnlyReactivePropertySafe<T>(this IObservable<T> source, T initialValue)
    {
        return new ReadOnlyReactivePropertySafe<T>(source, initialValue);
    }
}
