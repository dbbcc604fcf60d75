// Stand-in for UniRx's core names (Unit, Observer, Scheduler, AddTo): subjects and disposables are System.Reactive's.
global using System.Reactive.Subjects;
global using CompositeDisposable = System.Reactive.Disposables.CompositeDisposable;
global using SerialDisposable = System.Reactive.Disposables.SerialDisposable;
global using SingleAssignmentDisposable = System.Reactive.Disposables.SingleAssignmentDisposable;
global using Disposable = System.Reactive.Disposables.Disposable;
global using StableCompositeDisposable = System.Reactive.Disposables.StableCompositeDisposable;
global using ICancelable = System.Reactive.Disposables.ICancelable;
global using IScheduler = System.Reactive.Concurrency.IScheduler;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx.Toolkit { }
namespace UniRx.Operators { }

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) { return true; }
        public override bool Equals(object obj) { return obj is Unit; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "()"; }
    }

    public static class Observer
    {
        public static IObserver<T> Create<T>(Action<T> onNext) { return System.Reactive.Observer.Create(onNext); }
        public static IObserver<T> Create<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) { return System.Reactive.Observer.Create(onNext, onError, onCompleted); }
    }

    public static class Scheduler
    {
        /// <summary>Runs work on the frame loop (Engine.Updating), timed by UnityEngine.Time.time: UniRx's default for time-based operators.</summary>
        public static IScheduler MainThread { get { return MainThreadScheduler.Instance; } }
        public static IScheduler ThreadPool { get { return ThreadPoolScheduler.Instance; } }
        public static IDisposable Schedule(this IScheduler scheduler, Action action) { return System.Reactive.Concurrency.Scheduler.Schedule(scheduler, action); }
    }

    sealed class MainThreadScheduler : IScheduler, ISchedulerPeriodic, IServiceProvider
    {
        internal static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        readonly List<Item> queue = new List<Item>();
        long sequence;
        int lastFrame;

        sealed class Item : IDisposable
        {
            public double Due; public long Seq; public bool Periodic; public TimeSpan Period; public Func<IDisposable> Run; public bool Cancelled; public IDisposable Inner;
            public void Dispose() { Cancelled = true; Inner?.Dispose(); }
        }

        /// <summary>
        /// Now is a fixed epoch plus Time.time, so it follows game time rather than the clock,
        /// unlike UniRx's main-thread scheduler, which reports the current wall-clock time.
        /// </summary>
        public DateTimeOffset Now { get { return Epoch + TimeSpan.FromSeconds(Time.time); } }
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) { return Schedule(state, TimeSpan.Zero, action); }
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) { return Schedule(state, dueTime - Now, action); }
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return Enqueue(new Item { Due = Time.time + Math.Max(0, dueTime.TotalSeconds), Run = () => action(this, state) });
        }
        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            return Enqueue(new Item { Due = Time.time + period.TotalSeconds, Periodic = true, Period = period, Run = () => { state = action(state); return null; } });
        }
        public object GetService(Type serviceType) { return serviceType == typeof(ISchedulerPeriodic) ? this : null; }

        Item Enqueue(Item item)
        {
            lock (queue) { ForgetOldWorld(); item.Seq = sequence++; queue.Add(item); }
            Engine.Updating -= Pump; // Engine.Reset clears the event: hook again, once
            Engine.Updating += Pump;
            return item;
        }

        /// <summary>Engine.Reset rewinds the frame count: work queued before it belongs to the old world and is dropped.</summary>
        void ForgetOldWorld()
        {
            if (Time.frameCount < lastFrame) queue.Clear();
            lastFrame = Time.frameCount;
        }

        /// <summary>Runs the work that is due now; work added meanwhile waits for the next frame.</summary>
        void Pump()
        {
            List<Item> due;
            lock (queue)
            {
                ForgetOldWorld();
                queue.RemoveAll(i => i.Cancelled);
                due = queue.FindAll(i => i.Due <= Time.time);
                due.Sort((a, b) => a.Due != b.Due ? a.Due.CompareTo(b.Due) : a.Seq.CompareTo(b.Seq));
                foreach (var i in due) queue.Remove(i);
            }
            foreach (var item in due)
            {
                if (item.Cancelled) continue;
                try { item.Inner = item.Run(); }
                catch (Exception e) { Debug.LogException(e); }
                if (item.Periodic && !item.Cancelled)
                {
                    item.Due = Math.Max(item.Due + item.Period.TotalSeconds, Time.time);
                    lock (queue) queue.Add(item);
                }
            }
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable { container.Add(disposable); return disposable; }
        /// <summary>Disposes when the GameObject is destroyed (at once if it is already gone).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (!gameObject) { disposable.Dispose(); return disposable; }
            gameObject.Destroyed += () => disposable.Dispose();
            return disposable;
        }
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable { return AddTo(disposable, component ? component.gameObject : null); }
    }
}
