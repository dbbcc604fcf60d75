// Stand-in for UniRx's frame and coroutine operators (EveryUpdate, ObserveEveryValueChanged, BatchFrame, FromCoroutine...) and UniRx.Triggers, on the engine's frame loop.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        /// <summary>Runs action once a frame; what it throws is logged and the frame goes on, as UniRx's MainThreadDispatcher does.</summary>
        static IDisposable EveryFrame(Action work, bool late = false)
        {
            Action action = () => { try { work(); } catch (Exception e) { Debug.LogException(e); } };
            if (late) Engine.LateUpdating += action; else Engine.Updating += action;
            return Disposable.Create(() => { if (late) Engine.LateUpdating -= action; else Engine.Updating -= action; });
        }

        /// <summary>Emits the frame number since subscription once a frame, from the next frame on.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(o =>
            {
                long count = 0;
                int startFrame = Time.frameCount;
                return EveryFrame(() => { if (Time.frameCount != startFrame) o.OnNext(count++); });
            });
        }

        /// <summary>Emits the current value, then each change polled once a frame; completes when the source Object is destroyed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector) where TSource : class
        {
            return Rx.Create<TProperty>(o =>
            {
                var unityObject = source as UnityEngine.Object;
                if (source == null || (unityObject is object && !unityObject)) { o.OnCompleted(); return Disposable.Empty; }
                var comparer = EqualityComparer<TProperty>.Default;
                var last = propertySelector(source);
                o.OnNext(last);
                var frames = new SingleAssignmentDisposable();
                frames.Disposable = EveryFrame(() =>
                {
                    if (unityObject is object && !unityObject) { frames.Dispose(); o.OnCompleted(); return; }
                    TProperty value;
                    try { value = propertySelector(source); }
                    catch (Exception e) { frames.Dispose(); o.OnError(e); return; }
                    if (comparer.Equals(last, value)) return;
                    last = value;
                    o.OnNext(value);
                });
                return frames;
            });
        }

        /// <summary>Collects the values of a frame and emits one Unit at its end (LateUpdate).</summary>
        public static IObservable<Unit> BatchFrame(this IObservable<Unit> source)
        {
            return Rx.Create<Unit>(o =>
            {
                var pending = new SerialDisposable();
                var gate = new object();
                var subscription = source.Subscribe(_ =>
                {
                    lock (gate)
                    {
                        if (pending.Disposable != null) return;
                        pending.Disposable = EveryFrame(() => { pending.Disposable = null; o.OnNext(Unit.Default); }, true);
                    }
                }, o.OnError, () =>
                {
                    if (pending.Disposable != null) { pending.Disposable = null; o.OnNext(Unit.Default); }
                    o.OnCompleted();
                });
                return StableCompositeDisposable.Create(subscription, pending);
            });
        }

        /// <summary>Emits the latest value once frameCount frames have passed with no new value.</summary>
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount)
        {
            return Rx.Create<T>(o =>
            {
                var timer = new SerialDisposable();
                bool hasValue = false;
                T latest = default(T);
                var subscription = source.Subscribe(x =>
                {
                    latest = x;
                    hasValue = true;
                    int due = Time.frameCount + Math.Max(frameCount, 1);
                    timer.Disposable = EveryFrame(() =>
                    {
                        if (Time.frameCount < due) return;
                        hasValue = false;
                        timer.Disposable = null;
                        o.OnNext(latest);
                    });
                }, o.OnError, () =>
                {
                    timer.Disposable = null;
                    if (hasValue) o.OnNext(latest);
                    o.OnCompleted();
                });
                return StableCompositeDisposable.Create(subscription, timer);
            });
        }

        /// <summary>Runs the coroutine on the frame loop; emits one Unit and completes when it ends.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return Rx.Create<Unit>(o => CoroutineRunner.Run(new ObservedRoutine(coroutine(), o.OnError, () => { o.OnNext(Unit.Default); o.OnCompleted(); })));
        }
        /// <summary>
        /// Runs the coroutine on the frame loop; the coroutine itself notifies the observer. What a subscriber throws from
        /// OnNext ends the coroutine and is logged, as Unity logs a coroutine's exception; what the coroutine throws is OnError.
        /// </summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return Rx.Create<T>(o =>
            {
                Exception thrown = null;
                var observer = System.Reactive.Observer.Create<T>(x => { try { o.OnNext(x); } catch (Exception e) { thrown = e; throw; } }, o.OnError, o.OnCompleted);
                return CoroutineRunner.Run(new ObservedRoutine(coroutine(observer), e => { if (e == thrown) Debug.LogException(e); else o.OnError(e); }, null));
            });
        }
        public static IObservable<T> FromMicroCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine) { return FromCoroutine(coroutine); }
        public static IObservable<Unit> ToObservable(this IEnumerator coroutine) { return FromCoroutine(() => coroutine); }

        /// <summary>Starts a coroutine that waits for the source to end, then calls onResult with its last value (or onError).</summary>
        public static Coroutine StartAsCoroutine<T>(this IObservable<T> source, Action<T> onResult, Action<Exception> onError)
        {
            return CoroutineRunner.Instance.StartCoroutine(Await(new ObservableYieldInstruction<T>(source, false), onResult, onError));
        }
        static IEnumerator Await<T>(ObservableYieldInstruction<T> wait, Action<T> onResult, Action<Exception> onError)
        {
            yield return wait;
            if (wait.HasError) onError(wait.Error);
            else if (wait.HasResult) onResult(wait.Result);
        }

        /// <summary>Subscribes now; a coroutine that yields the result waits until the source ends (and throws its error).</summary>
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source) { return new ObservableYieldInstruction<T>(source, true); }
    }

    public class ObservableYieldInstruction<T> : IEnumerator, IDisposable
    {
        readonly IDisposable subscription;
        readonly bool reThrowOnError;
        public T Result { get; private set; }
        public bool HasResult { get; private set; }
        public bool IsDone { get; private set; }
        public Exception Error { get; private set; }
        public bool HasError { get { return Error != null; } }

        public ObservableYieldInstruction(IObservable<T> source, bool reThrowOnError)
        {
            this.reThrowOnError = reThrowOnError;
            subscription = source.Subscribe(x => { Result = x; HasResult = true; }, e => { Error = e; IsDone = true; }, () => IsDone = true);
        }

        public object Current { get { return null; } }
        public bool MoveNext()
        {
            if (!IsDone) return true;
            if (HasError && reThrowOnError) throw Error;
            return false;
        }
        public void Reset() { throw new NotSupportedException(); }
        public void Dispose() { subscription.Dispose(); }
    }

    /// <summary>Runs an IEnumerator and its nested IEnumerators as one, turning an exception into onError and the end into onEnd.</summary>
    sealed class ObservedRoutine : IEnumerator
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly Action<Exception> onError;
        readonly Action onEnd;
        bool finished, cancelled;
        internal bool Running { get; private set; }

        public ObservedRoutine(IEnumerator routine, Action<Exception> onError, Action onEnd) { stack.Push(routine); this.onError = onError; this.onEnd = onEnd; }
        public object Current { get; private set; }
        public void Reset() { throw new NotSupportedException(); }
        /// <summary>Ends the routine at its next step without notifying.</summary>
        internal void Cancel() { cancelled = true; }
        public bool MoveNext()
        {
            if (finished || cancelled) return false;
            Running = true;
            try { return Step(); } finally { Running = false; }
        }
        bool Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { finished = true; stack.Clear(); onError(e); return false; }
                if (!moved) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                Current = top.Current;
                return true;
            }
            finished = true;
            onEnd?.Invoke();
            return false;
        }
    }

    /// <summary>A hidden MonoBehaviour on a hidden GameObject that survives scene loads; it runs the coroutines of UniRx.</summary>
    sealed class CoroutineRunner : MonoBehaviour
    {
        static CoroutineRunner instance;
        internal static CoroutineRunner Instance
        {
            get
            {
                if (instance) return instance;
                var go = new GameObject("UniRx.CoroutineRunner");
                DontDestroyOnLoad(go);
                return instance = go.AddComponent<CoroutineRunner>();
            }
        }
        /// <summary>Starts the routine; disposing stops it (at its next step when it is the one disposing).</summary>
        internal static IDisposable Run(ObservedRoutine routine)
        {
            var runner = Instance;
            var co = runner.StartCoroutine(routine);
            return Disposable.Create(() => { routine.Cancel(); if (!routine.Running) runner.StopCoroutine(co); });
        }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>Fires each frame while the component's GameObject is active; completes when it is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (!component) return Rx.Empty<Unit>();
            var trigger = component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.UpdateAsObservable();
        }
    }

    sealed class ObservableUpdateTrigger : ObservableMessageTrigger
    {
        void Update() { Fire(); }
        internal IObservable<Unit> UpdateAsObservable() { return Observe(); }
    }

    /// <summary>A hidden component that turns one Unity message into a stream, completed when its GameObject is destroyed.</summary>
    internal abstract class ObservableMessageTrigger : MonoBehaviour
    {
        Subject<Unit> messages;
        protected void Fire() { messages?.OnNext(Unit.Default); }
        protected IObservable<Unit> Observe()
        {
            if (messages != null) return messages;
            messages = new Subject<Unit>();
            gameObject.Destroyed += () => messages.OnCompleted();
            return messages;
        }
    }
}
