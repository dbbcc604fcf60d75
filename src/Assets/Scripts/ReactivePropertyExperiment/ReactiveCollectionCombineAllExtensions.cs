/*
 * Combines one reactive property per collection item into a single stream, and recomputes it with
 * a caller-supplied aggregate whenever a property is added or removed or any of their values
 * changes. The four boolean helpers only pick the aggregate, and CombineAll does the work. It
 * keeps a list of the selected properties that each item's subscription and removal callback
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public static class ReactiveCollectionCombineAllExtensions
{
    public static IObservable<bool> ObserveAllTrue<T>(this IReadOnlyReactiveCollection<T> source, Func<T, IReadOnlyReactiveProperty<bool>> selector)
    {
        // All over no values yields true, so on an empty collection this first emits true.
        return source.CombineAll(selector, xs => xs.All(x => x));
    }

    public static IObservable<bool> ObserveAnyTrue<T>(this IReadOnlyReactiveCollection<T> source, Func<T, IReadOnlyReactiveProperty<bool>> selector)
    {
        // Any over no values yields false, so this starts at false.
        return source.CombineAll(selector, xs => xs.Any(x => x));
    }

    public static IObservable<bool> ObserveAllFalse<T>(this IReadOnlyReactiveCollection<T> source, Func<T, IReadOnlyReactiveProperty<bool>> selector)
    {
        return source.CombineAll(selector, xs => xs.All(x => !x));
    }

    public static IObservable<bool> ObserveAnyFalse<T>(this IReadOnlyReactiveCollection<T> source, Func<T, IReadOnlyReactiveProperty<bool>> selector)
    {
        return source.CombineAll(selector, xs => xs.Any(x => !x));
    }

    public static IObservable<TResult> CombineAll<T, TResult>(this IReadOnlyReactiveCollection<T> source, Func<T, IReadOnlyReactiveProperty<TResult>> selector, Func<IEnumerable<TResult>, TResult> resultSelector)
    {
        return Observable.Create<TResult>(observer =>
        {
            // An initial result over no items goes out before the source is walked, so subscribers
            // get a value even when the collection is empty.
            observer.OnNext(resultSelector(Enumerable.Empty<TResult>()));
            var list = new List<IReadOnlyReactiveProperty<TResult>>();

            return source.ForEachReactive(item =>
            {
                var obj = selector(item);
                // Values are aggregated in the order properties were added to this list, not by
                // their position in the collection.
                list.Add(obj);

                observer.OnNext(resultSelector(list.Select(x => x.Value)));

                var subscription = obj.Subscribe(_ => observer.OnNext(resultSelector(list.Select(x => x.Value))));
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    // Remove drops only the first matching reference, so a property that the
                    // selector returns for two items still counts once for the other item.
                    list.Remove(obj);
                    observer.OnNext(resultSelector(list.Select(x => x.Value)));
                });
            });
        });
    }
}
