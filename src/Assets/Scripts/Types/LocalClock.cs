/*
 * Clock based on device time. CurrentTime is null until Fetch completes. From then on it starts at
 * DateTimeOffset.Now and advances every frame by Unity's unscaled delta time. Fetch marks the
 * clock fetched after FetchDelay, and Revoke cancels a pending fetch and sets CurrentTime back to
 * null. In this class CurrentTimeOffset is only stored and reported by ToString.
 */
using System;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class LocalClock : DisposableBase, IClock
{
    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("LocalClock");

    private TimeSpan currentTimeOffset = TimeSpan.Zero;
    private TimeSpan fetchDelay = TimeSpan.Zero;
    private ReactiveProperty<bool> isFetched;
    private SerialDisposable fetchDisposable;
    private IReadOnlyReactiveProperty<DateTimeOffset?> currentTime;

    public LocalClock()
    {
        this.isFetched = new ReactiveProperty<bool>().AddTo(Disposables);
        this.fetchDisposable = new SerialDisposable().AddTo(Disposables);
        // Switch drops the previous inner stream on each change, so Revoke stops the per-frame
        // updates and a later fetch restarts from a fresh Now. DistinctUntilChanged means a
        // repeated fetch while already fetched does not reset the running time.
        this.currentTime = this.isFetched.DistinctUntilChanged()
            .Select(fetched =>
                fetched ?
                    Observable.EveryUpdate()
                        .Select(_ => TimeSpan.FromSeconds(UnityEngine.Time.unscaledDeltaTime))
                        .Scan(DateTimeOffset.Now, (x, y) => x + y)
                        .Select(x => (DateTimeOffset?)x)
                : Observable.Return<DateTimeOffset?>(null)
            )
            .Switch()
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
    }

    public IReadOnlyReactiveProperty<DateTimeOffset?> CurrentTime
    {
        get { return this.currentTime; }
    }

    public TimeSpan CurrentTimeOffset
    {
        get
        {
            return this.currentTimeOffset;
        }
        set
        {
            this.currentTimeOffset = value;
        }
    }

    public TimeSpan FetchDelay
    {
        get
        {
            return this.fetchDelay;
        }
        set
        {
            this.fetchDelay = value;
        }
    }

    public void Fetch()
    {
        logger.Log("fetch started");
        // Any pending fetch timer is cancelled before a new one starts, so only the latest Fetch
        // completes.
        this.fetchDisposable.Disposable = null;
        this.fetchDisposable.Disposable = Observable.Timer(this.fetchDelay)
            .Subscribe(_ =>
            {
                logger.Log("fetch finished");
                this.isFetched.Value = true;
            });
    }

    public void Revoke()
    {
        logger.Log("revoke");
        this.fetchDisposable.Disposable = null;
        this.isFetched.Value = false;
    }

    public override string ToString()
    {
        // Both values print rounded with no decimals, e.g. an offset of 100 minutes shows as "2
        // hr".
        return string.Format("LocalClock(CurrentTimeOffset={0:F0} hr, FetchDelay={1:F0} sec)", currentTimeOffset.TotalHours, fetchDelay.TotalSeconds);
    }
}
