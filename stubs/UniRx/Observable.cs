// Stand-in for UniRx's Observable: factories and operators hand on to System.Reactive.Linq.Observable; time-based ones default to Scheduler.MainThread.
using System.Collections.Generic;
using System.Reactive.Concurrency;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // factories
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) { return Rx.Create(subscribe); }
        public static IObservable<T> CreateWithState<T, TState>(TState state, Func<TState, IObserver<T>, IDisposable> subscribe) { return Rx.Create<T>(o => subscribe(state, o)); }
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) { return Rx.Defer(observableFactory); }
        public static IObservable<T> Empty<T>() { return Rx.Empty<T>(); }
        public static IObservable<T> Never<T>() { return Rx.Never<T>(); }
        public static IObservable<T> Return<T>(T value) { return Rx.Return(value); }
        public static IObservable<T> Throw<T>(Exception error) { return Rx.Throw<T>(error); }
        public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, Scheduler.MainThread); }
        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler) { return Rx.Timer(dueTime, scheduler); }
        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(period, Scheduler.MainThread); }
        public static IObservable<long> Interval(TimeSpan period, IScheduler scheduler) { return Rx.Interval(period, scheduler); }
        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler)
        {
            return Rx.Create<Unit>(o =>
            {
                Action handler = () => o.OnNext(Unit.Default);
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });
        }
        public static IObservable<TEventArgs> FromEvent<TDelegate, TEventArgs>(Func<Action<TEventArgs>, TDelegate> conversion, Action<TDelegate> addHandler, Action<TDelegate> removeHandler) { return Rx.FromEvent(conversion, addHandler, removeHandler); }

        // combining
        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Merge(sources); }
        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds) { var all = new IObservable<T>[seconds.Length + 1]; all[0] = first; seconds.CopyTo(all, 1); return Rx.Merge(all); }
        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Concat(sources); }
        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds) { var all = new IObservable<T>[seconds.Length + 1]; all[0] = first; seconds.CopyTo(all, 1); return Rx.Concat(all); }
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) { return Rx.Switch(sources); }
        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources) { return Rx.CombineLatest(sources); }
        public static IObservable<TR> CombineLatest<T1, T2, TR>(this IObservable<T1> s1, IObservable<T2> s2, Func<T1, T2, TR> selector) { return Rx.CombineLatest(s1, s2, selector); }
        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, Func<T1, T2, T3, TR> selector) { return Rx.CombineLatest(s1, s2, s3, selector); }
        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, TR>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, Func<T1, T2, T3, T4, TR> selector) { return Rx.CombineLatest(s1, s2, s3, s4, selector); }
        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, T5, TR>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, IObservable<T5> s5, Func<T1, T2, T3, T4, T5, TR> selector) { return Rx.CombineLatest(s1, s2, s3, s4, s5, selector); }
        public static IObservable<IList<T>> Zip<T>(params IObservable<T>[] sources) { return Rx.Zip(sources); }
        public static IObservable<TR> Zip<T1, T2, TR>(this IObservable<T1> first, IObservable<T2> second, Func<T1, T2, TR> selector) { return Rx.Zip(first, second, selector); }
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) { return Rx.StartWith(source, value); }
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) { return Rx.TakeUntil(source, other); }

        // projecting and filtering
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) { return Rx.SelectMany(source, selector); }
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) { return Rx.DistinctUntilChanged(source); }
        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector) { return Rx.DistinctUntilChanged(source, keySelector); }
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.TakeWhile(source, predicate); }
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) { return Rx.Skip(source, count); }
        public static IObservable<TAcc> Scan<T, TAcc>(this IObservable<T> source, TAcc seed, Func<TAcc, T, TAcc> accumulator) { return Rx.Scan(source, seed, accumulator); }
        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan, IScheduler scheduler) { return Rx.Buffer(source, timeSpan, scheduler); }
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) { return Rx.Select(source, _ => Unit.Default); }
        /// <summary>Emits selector(previous, current) for each value after the first.</summary>
        public static IObservable<TR> Pairwise<T, TR>(this IObservable<T> source, Func<T, T, TR> selector)
        {
            return Rx.Select(Rx.Where(Rx.Buffer(source, 2, 1), b => b.Count == 2), b => selector(b[0], b[1]));
        }

        // timing
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, dueTime, Scheduler.MainThread); }
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler) { return Rx.Delay(source, dueTime, scheduler); }

        // side effects, sharing, errors
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }
        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) { return Rx.Finally(source, finallyAction); }
        public static IObservable<T> Share<T>(this IObservable<T> source) { return Rx.RefCount(Rx.Publish(source)); }
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source) { return Rx.Publish(source); }
        public static IConnectableObservable<T> Multicast<T>(this IObservable<T> source, ISubject<T> subject) { return Rx.Multicast(source, subject); }
        /// <summary>On the source's completion, continues with selector(last value); completes without calling it when the source was empty.</summary>
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) { return Rx.SelectMany(Rx.TakeLast(source, 1), selector); }
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
        {
            return Rx.Catch(source, (TException e) => { errorAction(e); return Rx.Empty<T>(); });
        }
        /// <summary>On a TException: calls onError, waits delay (on the frame loop) and subscribes again; other errors go through.</summary>
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, TimeSpan delay) where TException : Exception
        {
            return Rx.RetryWhen(source, errors => Rx.SelectMany(errors, e =>
            {
                if (!(e is TException ex)) return Rx.Throw<long>(e);
                onError(ex);
                return Rx.Timer(delay, Scheduler.MainThread);
            }));
        }
        /// <summary>Repeats the source while each round yields at least one value; stops when a round completes empty.</summary>
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source)
        {
            return Rx.Create<T>(o =>
            {
                var current = new SerialDisposable();
                var loop = System.Reactive.Concurrency.Scheduler.Schedule(CurrentThreadScheduler.Instance, self =>
                {
                    bool gotValue = false;
                    current.Disposable = source.Subscribe(x => { gotValue = true; o.OnNext(x); }, o.OnError, () => { if (gotValue) self(); else o.OnCompleted(); });
                });
                return StableCompositeDisposable.Create(loop, current);
            });
        }

        // UniRx's Subscribe forms that carry state
        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext) { return source.Subscribe(x => onNext(x, state)); }
        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext) { return source.Subscribe(x => onNext(x, state1, state2)); }
        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext, Action<Exception, TState1, TState2> onError, Action<TState1, TState2> onCompleted)
        {
            return source.Subscribe(x => onNext(x, state1, state2), e => onError(e, state1, state2), () => onCompleted(state1, state2));
        }
        public static IDisposable SubscribeWithState3<T, TState1, TState2, TState3>(this IObservable<T> source, TState1 state1, TState2 state2, TState3 state3, Action<T, TState1, TState2, TState3> onNext) { return source.Subscribe(x => onNext(x, state1, state2, state3)); }
    }
}
