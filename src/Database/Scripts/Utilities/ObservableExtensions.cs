using System.Collections.Generic;
using System.Linq;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> TakeOne<T>(this IObservable<T> source)
        {
            return source.Take(1);
        }

        public static IObservable<T> TakeOne<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return source.Where(predicate).Take(1);
        }

        public static IObservable<T> TakeNotNullOne<T>(this IObservable<T> source) where T : class
        {
            return source.TakeOne(x => x != null);
        }

        public static IObservable<bool> TakeTrueOne(this IObservable<bool> source)
        {
            return source.TakeOne(x => x);
        }

        /// <summary>Completes once the Unity object is destroyed.</summary>
        public static IObservable<T> TakeWhileObjectExists<T>(this IObservable<T> source, UnityEngine.Object obj)
        {
            return source.TakeWhile(_ => obj != null);
        }

        public static IDisposable SubscribeToProperty<T>(this IObservable<T> source, IReactiveProperty<T> target)
        {
            return source.Subscribe(x => target.Value = x);
        }

        public static IObservable<Unit> ObserveTrueToFalse(this IObservable<bool> source)
        {
            return source.Pairwise((previous, current) => previous && !current).Where(x => x).AsUnitObservable();
        }

        public static IObservable<Unit> ObserveFalseToTrue(this IObservable<bool> source)
        {
            return source.Pairwise((previous, current) => !previous && current).Where(x => x).AsUnitObservable();
        }

        public static IObservable<Tuple<T1, T2>> ZipIntoTuple<T1, T2>(this IObservable<T1> first, IObservable<T2> second)
        {
            return first.Zip(second, Tuple.Create);
        }

        public static IObservable<Tuple<T1, T2>> CombineLatestIntoTuple<T1, T2>(this IObservable<T1> first, IObservable<T2> second)
        {
            return first.CombineLatest(second, Tuple.Create);
        }

        public static IObservable<bool> CombineLatestAllTrue(this IObservable<bool> first, params IObservable<bool>[] others)
        {
            return new[] { first }.Concat(others).ObserveAllTrue();
        }

        public static IObservable<bool> ObserveAllTrue(this IEnumerable<IObservable<bool>> sources)
        {
            return CombineAll(sources, xs => xs.All(x => x), true);
        }

        public static IObservable<bool> ObserveAllFalse(this IEnumerable<IObservable<bool>> sources)
        {
            return CombineAll(sources, xs => xs.All(x => !x), true);
        }

        public static IObservable<bool> ObserveAnyTrue(this IEnumerable<IObservable<bool>> sources, bool valueIfEmpty)
        {
            return CombineAll(sources, xs => xs.Any(x => x), valueIfEmpty);
        }

        static IObservable<bool> CombineAll(IEnumerable<IObservable<bool>> sources, Func<IList<bool>, bool> selector, bool valueIfEmpty)
        {
            var list = sources.ToList();
            return list.Count == 0 ? Return(valueIfEmpty) : list.CombineLatest().Select(selector);
        }

        /// <summary>Subscribes to each source after the last value of the previous one; emits the last value once all are done.</summary>
        public static IObservable<T> Chain<T>(IEnumerable<IObservable<T>> sources)
        {
            return sources.Aggregate(Return(default(T)), (chain, next) => chain.ContinueWith(_ => next));
        }

        /// <summary>A dictionary of the collection's items by key, kept in step with the collection.</summary>
        public static IReadOnlyReactiveDictionary<TKey, T> SelectToReadOnlyReactiveDictionary<T, TKey>(this IReadOnlyReactiveCollection<T> source, Func<T, TKey> keySelector)
        {
            var dict = source.ToDictionary(keySelector).ToReactiveDictionary();
            source.ObserveAdd().Subscribe(e => dict[keySelector(e.Value)] = e.Value);
            source.ObserveRemove().Subscribe(e => dict.Remove(keySelector(e.Value)));
            source.ObserveReplace().Subscribe(e => { dict.Remove(keySelector(e.OldValue)); dict[keySelector(e.NewValue)] = e.NewValue; });
            source.ObserveReset().Subscribe(_ => { dict.Clear(); foreach (var x in source) dict[keySelector(x)] = x; });
            return dict;
        }
    }
}
