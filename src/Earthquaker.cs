/*
 * Runs at most one shake of its own transform at a time; each Play stops the previous shake before
 * starting the next.
 */
using System;
using UnityEngine;
using UniRx;

public class Earthquaker : MonoBehaviour
{
    private SerialDisposable playDisposable;

    public void Play(TimeSpan duration, Vector2 amplitude, double frequency)
    {
        // Disposing first lets the old shake restore the position before the new one captures its
        // start point.
        playDisposable.Disposable = null;
        playDisposable.Disposable =
            transform.PlayEarthquake(duration, amplitude, frequency);
    }

    void Awake()
    {
        playDisposable = new SerialDisposable().AddTo (gameObject);
    }
}
