/*
 * Adds up the TimeSpan deltas of an injected tick stream into the reactive Elapsed value, but only
 * between Start and Stop. Stop keeps the total, so a later Start resumes from it. IsRunning just
 * reports whether the subscription exists. After Dispose, Start and Stop throw, while another
 * Dispose returns quietly.
 */
using System;
using UniRx;

/// <summary>The count-up twin of CountdownTickTimer: while running, each tick's delta adds to Elapsed.</summary>
public class TickTimer : IDisposable
{
    IObservable<TimeSpan> ticks;
    ReactiveProperty<TimeSpan> elapsed;
    IDisposable ticksConnection;
    bool isDisposed;

    public TickTimer(IObservable<TimeSpan> ticks)
    {
        if (ticks == null)
        {
            throw new ArgumentNullException("ticks");
        }
        this.ticks = ticks;
        this.elapsed = new ReactiveProperty<TimeSpan>(TimeSpan.Zero);
    }

    public IReactiveProperty<TimeSpan> Elapsed { get { return this.elapsed; } }
    public bool IsRunning { get { return this.ticksConnection != null; } }

    public void Start()
    {
        if (this.isDisposed)
        {
            throw new ObjectDisposedException(String.Empty);
        }

        if (this.ticksConnection == null)
        {
            // A second Start while running does nothing, so each delta is added once. The handler
            // reaches the timer through the state argument rather than a closure.
            this.ticksConnection = ticks.SubscribeWithState(this, (deltaTime, this_) => this_.elapsed.Value += deltaTime);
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

    public void Dispose()
    {
        if (this.isDisposed)
        {
            return;
        }

        this.isDisposed = true;
        elapsed.Dispose();
        if (this.ticksConnection != null)
        {
            this.ticksConnection.Dispose();
            this.ticksConnection = null;
        }
    }
}
