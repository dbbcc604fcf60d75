/*
 * Wraps a ReactiveProperty and relays its changes through a LateSubject. The subject is created
 * and connected on first subscription, and observers receive the current value followed by the
 * notifications that come via that subject. Subscribe and GetLateObservable share the lazily
 * created subject and its multicast connection. Dispose tears down the inner property, the subject
 * and the connection; after that, Subscribe completes at once and GetLateObservable returns an
 * empty stream.
 */
using System;
using UniRx;

public class ReactivePropertyLate<T> : IDisposable, IReactiveProperty<T>
{
    private ReactiveProperty<T> inner;
    private LateSubject<T> lateSubject;
    /// <summary>
    /// Connection from inner into lateSubject, kept only so Dispose can disconnect it.
    /// </summary>
    private IDisposable multicastDisposable;

    public T Value
    {
        get
        {
            return this.inner.Value;
        }
        set
        {
            this.inner.Value = value;
        }
    }

    public bool HasValue
    {
        get
        {
            return this.inner.HasValue;
        }
    }

    public ReactivePropertyLate()
    {
        inner = new ReactiveProperty<T>();
    }

    public ReactivePropertyLate(T initialValue)
    {
        inner = new ReactiveProperty<T>(initialValue);
    }

    public ReactivePropertyLate(IObservable<T> source)
    {
        inner = new ReactiveProperty<T>(source);
    }

    public ReactivePropertyLate(IObservable<T> source, T initialValue)
    {
        inner = new ReactiveProperty<T>(source, initialValue);
    }

    public IObservable<T> GetLateObservable(bool skipLatestValueOnSubscribe = false)
    {
        if (isDisposed) return Observable.Empty<T>();

        // The same lazy setup appears in Subscribe; whichever runs first creates the subject and
        // the other reuses it.
        if (this.lateSubject == null)
        {
            this.lateSubject = new LateSubject<T>();
            this.multicastDisposable = this.inner.Multicast(this.lateSubject).Connect();
        }

        // With the flag set, the current value is not pushed; only later notifications from the
        // subject arrive.
        if (skipLatestValueOnSubscribe)
        {
            return this.lateSubject.GetLateObservable();
        }

        // Create defers the work to each subscription, so the disposed check and the read of the
        // current value happen at subscribe time, not when this method ran.
        return Observable.Create<T>(observer =>
        {
            if (isDisposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }

            observer.OnNext(this.inner.Value);

            return this.lateSubject.GetLateObservable().Subscribe(x => observer.OnNext(x), observer.OnError, observer.OnCompleted);
        });
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        if (isDisposed)
        {
            observer.OnCompleted();
            return Disposable.Empty;
        }

        if (this.lateSubject == null)
        {
            this.lateSubject = new LateSubject<T>();
            this.multicastDisposable = this.inner.Multicast(this.lateSubject).Connect();
        }

        observer.OnNext(this.inner.Value);

        return this.lateSubject.Subscribe(x => observer.OnNext(x), observer.OnError, observer.OnCompleted);
    }

    /// <summary>
    /// Set once by Dispose and never cleared, which makes repeated Dispose calls no-ops.
    /// </summary>
    private bool isDisposed;

    public void Dispose()
    {
        if (isDisposed) return;
        isDisposed = true;

        // The inner property goes first, then the subject, then the connection between them.
        inner.Dispose();

        if (this.lateSubject != null)
        {
            this.lateSubject.Dispose();
            this.lateSubject = null;
        }

        if (this.multicastDisposable != null)
        {
            this.multicastDisposable.Dispose();
            this.multicastDisposable = null;
        }
    }

    public override string ToString()
    {
        return this.inner.ToString();
    }
}
