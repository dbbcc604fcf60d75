/*
 * Advances StageProgress each time the watched enemy dies. Killing an active boss moves to the
 * next round at wave 1, clears both boss flags and publishes a RoundIncrementEvent. Otherwise the
 * wave advances until it reaches StageStatus.WavesPerRound, after which Boss is set. For example,
 * with 10 waves per round, a kill at round 3 wave 10 flags the boss; killing the boss gives round
 * 4 wave 1. Each outcome can also be observed as a WaveChangedEvent.
 */
using System;
using UniRx;
using UnityGameMasterpiece;
public class StageUpdater : DisposableBase {
    private Subject<WaveChangedEvent> waveChanged;

    public StageUpdater(StageProgress stageProgress, StageStatus stageStatus, EnemyModel enemy) {
        enemy.ObserveDeath().Subscribe(_ => {
            // Read before progress changes so the event reports the enemy that was killed.
            EnemySpawnInfo killedEnemyInfo = enemy.SpawnInfo.Value;
            // A boss fight counts only when Boss is set and BossCanceled is not; a cancelled boss
            // falls through to the wave checks.
            if (stageProgress.Boss.Value && !stageProgress.BossCanceled.Value) {
                int oldRound = stageProgress.Round.Value;
                stageProgress.RoundInfo.Value = new RoundInfo(stageProgress.Round.Value + 1, 1);
                stageProgress.Boss.Value = false;
                stageProgress.BossCanceled.Value = false;
                if (waveChanged != null) {
                    waveChanged.OnNext(new WaveChangedEvent(oldRound, stageProgress.Round.Value, killedEnemyInfo, false));
                }
                MessageBroker.Default.Publish(new RoundIncrementEvent(stageProgress.Round.Value));
            } else if (stageProgress.Wave.Value < stageStatus.WavesPerRound.Value) {
                stageProgress.RoundInfo.Value = new RoundInfo(stageProgress.Round.Value, stageProgress.Wave.Value + 1);
                if (waveChanged != null) {
                    waveChanged.OnNext(new WaveChangedEvent(stageProgress.Round.Value, stageProgress.Round.Value, killedEnemyInfo, false));
                }
            } else {
                // The last wave is done, so the boss is flagged and the event reports
                // bossNextRound as true.
                stageProgress.Boss.Value = true;
                if (waveChanged != null) {
                    waveChanged.OnNext(new WaveChangedEvent(stageProgress.Round.Value, stageProgress.Round.Value, killedEnemyInfo, true));
                }
            }
        }).AddTo(Disposables);
    }

    public IObservable<WaveChangedEvent> ObserveWaveChanged() {
        // The subject is created on first request, so deaths before that call produce no
        // WaveChangedEvent.
        return waveChanged ?? (waveChanged = new Subject<WaveChangedEvent>().AddTo(Disposables));
    }
}
