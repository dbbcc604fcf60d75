/*
 * Sends every notification to two inner subjects in turn. Ordinary subscribers get each value
 * first, and observers from GetLateObservable get it after them.
 */
using System.Reactive.Subjects;

public class LateSubject<T> : ISubject<T>, IDisposable
{
    private readonly Subject<T> subject = new Subject<T>();
    private readonly Subject<T> lateSubject = new Subject<T>();

    public IObservable<T> GetLateObservable()
    {
        return lateSubject;
    }

    public void OnNext(T value)
    {
        // Ordinary observers finish handling a value before any late observer receives it.
        subject.OnNext(value);
        lateSubject.OnNext(value);
    }

    public void OnError(Exception error)
    {
        subject.OnError(error);
        lateSubject.OnError(error);
    }

    public void OnCompleted()
    {
        subject.OnCompleted();
        lateSubject.OnCompleted();
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return subject.Subscribe(observer);
    }

    public void Dispose()
    {
        subject.Dispose();
        lateSubject.Dispose();
    }
}
