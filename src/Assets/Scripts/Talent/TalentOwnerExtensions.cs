/*
 * Produces a Unit stream that signals when a predicate-matching talent is handed to the callback,
 * when it changes, and when it is released.
 */
using System;
using UniRx;

public static class TalentOwnerExtensions {
    public static IObservable<Unit> ObserveChanges(this ITalentOwner source, Func<ITalent, bool> predicate) {
        return Observable.Create<Unit>(observer => {
            return source.Talents.ForEachReactive(x => {
                // Skipped talents emit nothing and are not watched.
                if (!predicate(x))
                    return Disposable.Empty;
                observer.OnNext(Unit.Default);
                var subscription = x.ObserveChanges().Subscribe(_ => observer.OnNext(Unit.Default));
                // Releasing a talent ends its change subscription, then emits once more.
                return Disposable.Create(() => {
                    subscription.Dispose();
                    observer.OnNext(Unit.Default);
                });
            });
        });
    }
}
