/*
 * A UniRx IScheduler on game time: Now starts at the UTC time of construction and moves only by
 * tick deltas. Cancelling only marks an item, which is then skipped when due. Dispose unsubscribes
 * and drops all pending items.
 */
using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// ゲーム時間のスケジューラ（ティッカーのティックごとに時計が進み、期限の来た処理を期限順に実行）
/// </summary>
public class TickerScheduler : IScheduler, IDisposable
{
    class Item
    {
        public DateTimeOffset Due;
        public Action Action;
        public bool Cancelled;
    }

    readonly List<Item> queue = new List<Item>();
    readonly IDisposable connection;
    DateTimeOffset now = DateTimeOffset.UtcNow;

    public TickerScheduler(IObservable<TimeSpan> ticks)
    {
        connection = ticks.Subscribe(Advance);
    }

    public DateTimeOffset Now { get { return now; } }

    /// <summary>
    /// 期限の来た処理を実行（その中で予約された処理は次のティックまで待つ）
    /// </summary>
    void Advance(TimeSpan delta)
    {
        now += delta;
        // FindAll copies the due items before any of them runs, so the loop doesn't enumerate the
        // list that actions insert into.
        var due = queue.FindAll(x => x.Due <= now);
        queue.RemoveAll(x => x.Due <= now);
        foreach (var item in due)
        {
            if (!item.Cancelled) item.Action();
        }
    }

    IDisposable Enqueue(DateTimeOffset due, Action action)
    {
        var item = new Item { Due = due, Action = action };
        // Inserting before the first later item keeps equal due times in scheduling order: with
        // items due at 5, 5, 7, a new 5 goes to index 2.
        var index = queue.FindIndex(x => x.Due > due);
        queue.Insert(index < 0 ? queue.Count : index, item);
        return Disposable.Create(() => item.Cancelled = true);
    }

    public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
    {
        return Schedule(state, TimeSpan.Zero, action);
    }

    public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        // A zero or negative delay is due at the next tick, never at once.
        return Schedule(state, now + dueTime, action);
    }

    public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
    {
        var inner = new SerialDisposable();
        // The SerialDisposable holds what the action returns, so disposing the result cancels a
        // pending run and also disposes work the action started.
        var cancel = Enqueue(dueTime, () => inner.Disposable = action(this, state));
        return StableCompositeDisposable.Create(cancel, inner);
    }

    public void Dispose()
    {
        connection.Dispose();
        queue.Clear();
    }
}
