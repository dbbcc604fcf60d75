// Stand-in for UniRx's ReactiveProperty family: a value that notifies its changes (and its current value on subscribe).
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    /// <summary>Shared core: the value, its subscribers, the source connection and the error the source ended with.</summary>
    public abstract class ReactivePropertyCore<T> : IDisposable
    {
        /// <summary>
        /// The comparer is always EqualityComparer&lt;T&gt;.Default and cannot be overridden here,
        /// unlike UniRx, whose ReactiveProperty exposes an overridable EqualityComparer that
        /// defaults to UniRx's comparers for Unity types.
        /// </summary>
        static readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;
        internal T value;
        internal bool hasValue;
        bool isDisposed;
        Exception lastError;
        Subject<T> publisher;
        IDisposable sourceConnection;

        internal ReactivePropertyCore() { }
        internal ReactivePropertyCore(T initialValue) { value = initialValue; hasValue = true; }
        internal void Connect(IObservable<T> source) { sourceConnection = source.Subscribe(x => SetValue(x, false), OnSourceError, () => { }); }
        void OnSourceError(Exception e) { lastError = e; publisher?.OnError(e); }

        internal void SetValue(T newValue, bool force)
        {
            if (!force && hasValue && comparer.Equals(value, newValue)) return;
            value = newValue;
            hasValue = true;
            if (!isDisposed) publisher?.OnNext(newValue);
        }

        public bool HasValue { get { return hasValue; } }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (lastError != null) { observer.OnError(lastError); return Disposable.Empty; }
            if (isDisposed) { observer.OnCompleted(); return Disposable.Empty; }
            var subscription = (publisher ?? (publisher = new Subject<T>())).Subscribe(observer);
            if (hasValue) observer.OnNext(value);
            return subscription;
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;
            isDisposed = true;
            sourceConnection?.Dispose();
            if (publisher == null) return;
            try { publisher.OnCompleted(); } finally { publisher.Dispose(); publisher = null; }
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }
    }

    public class ReactiveProperty<T> : ReactivePropertyCore<T>, IReactiveProperty<T>
    {
        public ReactiveProperty() : base(default(T)) { }
        public ReactiveProperty(T initialValue) : base(initialValue) { }
        public ReactiveProperty(IObservable<T> source) { Connect(source); }
        public ReactiveProperty(IObservable<T> source, T initialValue) : base(initialValue) { Connect(source); }

        public T Value { get { return value; } set { SetValue(value, false); } }
        public void SetValueAndForceNotify(T value) { SetValue(value, true); }
    }

    public class ReadOnlyReactiveProperty<T> : ReactivePropertyCore<T>, IReadOnlyReactiveProperty<T>
    {
        public ReadOnlyReactiveProperty(IObservable<T> source) { Connect(source); }
        public ReadOnlyReactiveProperty(IObservable<T> source, T initialValue) : base(initialValue) { Connect(source); }

        public T Value { get { return value; } }
    }

    public static class ReactivePropertyExtensions
    {
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source) { return new ReadOnlyReactiveProperty<T>(source); }
        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source, T initialValue) { return new ReadOnlyReactiveProperty<T>(source, initialValue); }
        /// <summary>Leaves out the current value that a subscription would get first.</summary>
        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this IReadOnlyReactiveProperty<T> source) { return source.HasValue ? Rx.Skip(source, 1) : source; }
    }
}
