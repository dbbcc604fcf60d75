/*
 * Applies damage to a chosen target on a cooldown that is timed by an external tick stream. A
 * TickTimer counts elapsed time. Once that time reaches the current cooldown, the timer is reset,
 * the next cooldown is taken, damage is subtracted from the target's health, and any attack
 * subscribers are notified.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UniRx;

public class AutoAttacker : DisposableBase, IAutoAttacker {
    private TickTimer timer;
    private Subject<Unit> attack;

    public AutoAttacker(
        Func<IHealth> targetSelector,
        IReadOnlyReactiveProperty<ScottGarland.BigInteger> damage,
        IEnumerable<TimeSpan> cooldown,
        IObservable<TimeSpan> ticks
    ) {
        timer = new TickTimer(ticks).AddTo(Disposables);
        var e = cooldown.GetEnumerator().AddTo(Disposables);
        // The first cooldown is read before any attack, and each attack moves the enumerator
        // forward one more step.
        e.MoveNext();

        var cd = e.Current;

        timer.Elapsed
            .TakeOne(x => x >= cd)
            .RepeatSafe()
            .Subscribe(_ => {
                e.MoveNext();
                cd = e.Current;
                // Resetting the elapsed time to zero makes the repeated TakeOne wait a full new
                // cooldown.
                timer.Elapsed.Value = TimeSpan.Zero;

                Health.AddToCurrent(targetSelector(), -damage.Value);

                if(attack != null) {
                    attack.OnNext(Unit.Default);
                }
            })
            .AddTo(Disposables);

        timer.Start();
    }

    public bool IsRunning {
        get { return timer.IsRunning; }
        set {
            if(value) {
                timer.Start();
            } else {
                timer.Stop();
            }
        }
    }

    public IObservable<Unit> ObserveAttack() {
        // The subject is created on first request, so attacks that happen before any call here are
        // not reported.
        return attack ?? (attack = new Subject<Unit>().AddTo(Disposables));
    }
}
