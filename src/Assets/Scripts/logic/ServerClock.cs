/*
 * Estimates server time. Fetch gets one server time from TimeApi, retrying on errors, then adds
 * each frame's unscaled delta to it and publishes the result in CurrentTime. Revoke stops that
 * chain and sets the value back to null.
 */
using System;
using UniRx;
using UniRx.Diagnostics;

public class ServerClock : DisposableBase, IClock
{
    private static readonly Logger logger = new Logger("ServerClock");

    /// <summary>
    /// These are TimeSpan ticks of 100 ns each, so this is a 5 second retry delay.
    /// </summary>
    private const long RETRY_DELAY = 50000000L;

    private TimeApi api;
    private ReactiveProperty<DateTimeOffset?> currentTime;
    private SerialDisposable updateDisposable;

    public ServerClock()
    {
        api = new TimeApi();
        currentTime = new ReactiveProperty<DateTimeOffset?>().AddTo(Disposables);
        updateDisposable = new SerialDisposable().AddTo(Disposables);
    }

    public IReadOnlyReactiveProperty<DateTimeOffset?> CurrentTime
    {
        get
        {
            return currentTime;
        }
    }

    public void Fetch()
    {
        logger.Log("fetch started");
        
        // Stops any earlier chain before the new request is built and subscribed.
        updateDisposable.Disposable = null;
        // Scan is seeded with the reply. With 0.016 s frames, a reply T yields T+0.016 s, then
        // T+0.032 s.
        updateDisposable.Disposable =
            api.NowAsyncParsed()
            .OnErrorRetry((Exception e) =>
                    logger.WarningFormatLazy("retry: {0}", e),
                new TimeSpan(RETRY_DELAY))
            .SelectMany((DateTimeOffset serverTime) =>
                Observable.EveryUpdate()
                .Select((long _) =>
                    TimeSpan.FromSeconds(UnityEngine.Time.unscaledDeltaTime))
                .Scan(serverTime, (x, y) => x + y))
            .Subscribe((DateTimeOffset x) => { currentTime.Value = x; });
    }

    public void Revoke()
    {
        logger.Log("revoke");
        
        updateDisposable.Disposable = null;
        currentTime.Value = null;
    }

    public override string ToString()
    {
        return string.Format("ServerClock(RETRY_DELAY={0:F0} sec)", new TimeSpan(RETRY_DELAY).TotalSeconds);
    }
}
