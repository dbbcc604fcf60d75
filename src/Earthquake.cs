/*
 * Extension method that shakes a transform. A timer repeating every 1/frequency seconds moves it
 * to a random offset within ±amplitude of its starting local position. A second timer disposes the
 * shaking after duration, and Finally then restores the start position. Disposing the returned
 * handle stops both timers early.
 */
using System;
using UniRx;
using UnityEngine;

public static class Earthquake
{
    public static IDisposable PlayEarthquake(this Transform source, TimeSpan duration, Vector2 amplitude, double frequency)
    {
        // The start is captured once so offsets never accumulate; with amplitude (0.1, 0.2), x
        // stays within ±0.1 of it.
        var initialPosition = source.localPosition;
        // A frequency of 10 gives a 0.1 s period; zero makes an infinite interval that
        // TimeSpan.FromSeconds rejects.
        var vibrationDisposable =
            Observable
                .Timer(TimeSpan.FromSeconds(1d/frequency))
                .RepeatSafe()
                .Finally(() =>
                {
                    // Unity's object test skips the restore if the transform was destroyed
                    // mid-shake.
                    if (source) {
                        source.localPosition = initialPosition;
                    }
                })
                .Subscribe(_ =>
                {
                    var position = source.localPosition;
                    position.x = initialPosition.x + UnityEngine.Random.Range(-amplitude.x, amplitude.x);
                    position.y = initialPosition.y + UnityEngine.Random.Range(-amplitude.y, amplitude.y);
                    source.localPosition = position;
                });
        var stopDisposable =
            Observable.Timer(duration)
                .Subscribe(_ => vibrationDisposable.Dispose());
        return StableCompositeDisposable.Create(vibrationDisposable, stopDisposable);
    }
}
