/*
 * Counts a TimeSpan down to zero using time deltas pushed by an external ticks observable. While
 * running, each tick subtracts its delta from TimeRemaining; when a delta reaches or passes the
 * remaining time, the value is clamped to zero and the timer unsubscribes itself. The
 * ticksConnection subscription doubles as the running flag, so Start does nothing while already
 * running. Stop keeps the remaining time, while Reset also zeroes it, and after Dispose both Start
 * and Stop throw.
 */
using System;
using UniRx;

public class CountdownTickTimer : IDisposable
{
    IObservable<TimeSpan> ticks;
    ReactiveProperty<TimeSpan> timeRemaining;
    IDisposable ticksConnection;
    bool isDisposed;

    public CountdownTickTimer(IObservable<TimeSpan> ticks) : this(ticks, TimeSpan.Zero)
    {
    }

    public CountdownTickTimer(IObservable<TimeSpan> ticks, TimeSpan initialValue)
    {
        if (ticks == null)
        {
            throw new ArgumentNullException("ticks");
        }
        this.ticks = ticks;
        this.timeRemaining = new ReactiveProperty<TimeSpan>(initialValue);
    }

    public IReactiveProperty<TimeSpan> TimeRemaining { get { return this.timeRemaining; } }
    public bool IsRunning { get { return this.ticksConnection != null; } }

    /// <summary>
    /// Builds the timer with zero remaining, then Start sets the given value and subscribes.
    /// </summary>
    public static CountdownTickTimer StartNew(IObservable<TimeSpan> ticks, TimeSpan initialValue)
    {
        var timer = new CountdownTickTimer(ticks);
        timer.Start(initialValue);
        return timer;
    }

    public void Start(TimeSpan initialValue)
    {
        if (this.isDisposed)
        {
            throw new ObjectDisposedException(String.Empty);
        }

        if (this.ticksConnection == null)
        {
            // Setting the value notifies subscribers synchronously, and one of them may dispose
            // the timer, hence the check before subscribing.
            this.timeRemaining.Value = initialValue;
            if (this.isDisposed)
            {
                return;
            }
            this.ticksConnection = ticks.SubscribeWithState(this, (deltaTime, this_) =>
            {
                // Example: with 3s remaining, ticks of 1s leave 2s and then 1s; the next 1s tick
                // equals the remainder, so the else branch sets zero and stops.
                if (deltaTime < this_.timeRemaining.Value)
                {
                    this_.timeRemaining.Value -= deltaTime;
                }
                else
                {
                    this_.timeRemaining.Value = TimeSpan.Zero;
                    if (this.isDisposed)
                    {
                        return;
                    }
                    if (this.ticksConnection != null)
                    {
                        this.ticksConnection.Dispose();
                        this.ticksConnection = null;
                    }
                }
            });
        }
    }

    public void Stop()
    {
        if (this.isDisposed)
        {
            throw new ObjectDisposedException(String.Empty);
        }

        if (this.ticksConnection != null)
        {
            this.ticksConnection.Dispose();
            this.ticksConnection = null;
        }
    }

    public void Reset()
    {
        Stop();
        timeRemaining.Value = TimeSpan.Zero;
    }

    public void Restart(TimeSpan initialValue)
    {
        Reset();
        Start(initialValue);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls return early; the first one disposes TimeRemaining and any live tick
    /// subscription.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.isDisposed)
        {
            return;
        }

        this.isDisposed = true;
        timeRemaining.Dispose();
        if (this.ticksConnection != null)
        {
            this.ticksConnection.Dispose();
            this.ticksConnection = null;
        }
    }
}
