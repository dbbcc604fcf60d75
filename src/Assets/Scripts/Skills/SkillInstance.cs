/*
 * Factory for ISkillInstance values that either finish at once or finish after a countdown driven
 * by an external tick stream. The Immediate variants report zero time remaining and a fixed
 * result. The Create variants start a CountdownTickTimer for dueTime and run the supplied callback
 * once the remaining time reaches zero; the Func form publishes the callback's return value as
 * Result. Dispose disposes the timer, and calling it again does nothing.
 */
using System;
using UniRx;

public static class SkillInstance
{
    /// <summary>
    /// Shared constant properties, so immediate instances and instances without a result allocate
    /// no properties of their own.
    /// </summary>
    static readonly ConstantProperty<object> noResult = new ConstantProperty<object>(null);
    static readonly ConstantProperty<TimeSpan> zeroTime = TimeSpan.Zero.ToConstantProperty();

    public static ISkillInstance Immediate()
    {
        // Returns a single shared instance; its Dispose does nothing, so callers may dispose it
        // freely.
        return ImmediateImpl.Default;
    }

    public static ISkillInstance Immediate(object result)
    {
        // The result is fixed at construction and may be null.
        return new ImmediateImpl_(result);
    }

    public static ISkillInstance Create(IObservable<TimeSpan> ticks, TimeSpan dueTime, Action done)
    {
        return new CreateImpl(ticks, dueTime, done);
    }

    public static ISkillInstance Create(IObservable<TimeSpan> ticks, TimeSpan dueTime, Func<object> done)
    {
        return new CreateImpl_(ticks, dueTime, done);
    }

    class ImmediateImpl : IDisposable, ISkillInstance
    {
        public static readonly ImmediateImpl Default = new ImmediateImpl();

        public ImmediateImpl()
        {
        }

        public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining
        {
            get { return zeroTime; }
        }

        public IReadOnlyReactiveProperty<object> Result
        {
            get { return noResult; }
        }

        public void Dispose()
        {
        }
    }

    class ImmediateImpl_ : IDisposable, ISkillInstance
    {
        private ConstantProperty<object> result;

        public ImmediateImpl_(object result)
        {
            this.result = result.ToConstantProperty<object>();
        }

        public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining
        {
            get { return zeroTime; }
        }

        public IReadOnlyReactiveProperty<object> Result
        {
            get { return result; }
        }

        public void Dispose()
        {
        }
    }

    class CreateImpl : IDisposable, ISkillInstance
    {
        private CountdownTickTimer timer;
        private ReadOnlyReactiveProperty<TimeSpan> timeRemaining;
        private bool isDisposed;

        public CreateImpl(IObservable<TimeSpan> ticks, TimeSpan dueTime, Action apply)
        {
            timer = CountdownTickTimer.StartNew(ticks, dueTime);
            // Waits for a remaining time at or below zero, then runs apply and stops the timer.
            // The timer and action are passed as state instead of being captured in the lambda.
            timer.TimeRemaining.TakeOne(rem => rem <= TimeSpan.Zero)
                .SubscribeWithState2(timer, apply, (x, t, a) =>
                {
                    a();
                    t.Stop();
                });
        }

        public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining
        {
            get { return timer.TimeRemaining; }
        }

        public IReadOnlyReactiveProperty<object> Result
        {
            // This form has no result, so callers watch TimeRemaining to see when it finishes.
            get { return noResult; }
        }

        public void Dispose()
        {
            // The guard makes repeated Dispose calls harmless. Once timer is nulled, TimeRemaining
            // must not be read.
            if (isDisposed) return;

            isDisposed = true;
            timer.Dispose();
            timer = null;
        }
    }

    class CreateImpl_ : IDisposable, ISkillInstance
    {
        private CountdownTickTimer timer;
        private ReadOnlyReactiveProperty<TimeSpan> timeRemaining;
        private ReactiveProperty<object> result;
        private bool isDisposed;

        public CreateImpl_(IObservable<TimeSpan> ticks, TimeSpan dueTime, Func<object> apply)
        {
            // Result stays null until the countdown ends, then takes whatever apply returns.
            this.result = new ReactiveProperty<object>();

            timer = CountdownTickTimer.StartNew(ticks, dueTime);
            timer.TimeRemaining.TakeOne(rem => rem <= TimeSpan.Zero)
                .SubscribeWithState2(result, apply, (_, r, a) => r.Value = a());
        }

        public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining
        {
            get { return timer.TimeRemaining; }
        }

        public IReadOnlyReactiveProperty<object> Result
        {
            get { return result; }
        }

        public void Dispose()
        {
            if (isDisposed) return;

            isDisposed = true;
            timer.Dispose();
            timer = null;
        }
    }
}
