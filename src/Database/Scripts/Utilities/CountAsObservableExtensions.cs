/*
 * Turns a reactive collection into a live count of the entries that match a predicate. Each
 * subscription walks the collection through ForEachReactive, which runs the per-item callback for
 * current and later entries and disposes the returned handle when an entry leaves; that handle
 * decrements the count. The canPublish flag keeps the initial pass silent, so subscribers first
 * see one total and then one value per change.
 */
using System;
using UniRx;


public static class CountAsObservableExtensions
{
    // returns the number of entries in the observable that obey the given predicate
    public static IObservable<int> CountAsObservable<T>(this IReadOnlyReactiveCollection<T> source, Func<T, bool> predicate)
    {
        return Observable.Create<int>(observer =>
        {
            int count = 0;

            bool canPublish = false;            // this skips the count increments/decrements until OnNext is called the first time

            IDisposable connection = source.ForEachReactive(x =>
            {
                // The predicate is checked once, when the entry arrives. Later changes inside the
                // entry do not move the count.
                if (predicate(x))
                {
                    count++;

                    if (canPublish)
                        observer.OnNext(count);
 
                    return Disposable.Create(() =>
                    {
                        count--;

                        if (canPublish)
                            observer.OnNext(count);
                    });
                }

                return Disposable.Empty;
            });
            
            canPublish = true;

            // This is sent after the initial pass, so a collection with two matches out of five
            // yields 2 first.
            observer.OnNext(count);
            
            return connection;
        });
    }
    
    
    public static IObservable<int> CountAsObservable<T>(this IReadOnlyReactiveCollection<T> source, Func<T, IObservable<bool>> predicate)
    {
        return Observable.Create<int>(observer =>
        {
            int count = 0;
            
            bool canPublish = false;            // this skips the count increments/decrements until OnNext is called the first time

            IDisposable connection = source.ForEachReactive(x =>
            {
                bool increment = false;
                
                // Each entry's predicate stream can flip repeatedly. DistinctUntilChanged drops
                // repeats, so a second true cannot count the entry twice.
                IDisposable subscription = predicate(x).DistinctUntilChanged().Subscribe(success =>        // keep track of whether this entry was counted so a false value only decrements after a true one
                {
                    if (success)
                    {
                        count++;
                        
                        if (canPublish)
                            observer.OnNext(count);

                        increment = true;
                    }
                    else if (increment)
                    {
                        count--;
                        
                        if (canPublish)
                            observer.OnNext(count);

                        increment = false;
                    }
                });
                
                // Removing the entry stops its predicate stream first, then takes back its
                // contribution only if it was being counted.
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    
                    if (increment)
                    {
                        count--;
                        
                        if (canPublish)
                            observer.OnNext(count);
                    }
                });
            });
            
            canPublish = true;

            observer.OnNext(count);
                
            return connection;
        });
    }
}
