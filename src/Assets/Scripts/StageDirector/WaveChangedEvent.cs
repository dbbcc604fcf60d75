/*
 * Immutable record of one enemy-death step. It holds the round before and after the step, the
 * killed enemy's spawn info, and whether a boss was just flagged for the round.
 */
using ScottGarland;
public class WaveChangedEvent {
    private int oldRound;
    private int newRound;
    private EnemySpawnInfo killedEnemyInfo;
    private bool bossNextRound;

    public WaveChangedEvent(int oldRound, int newRound, EnemySpawnInfo killedEnemyInfo, bool bossNextRound) {
        this.oldRound = oldRound;
        this.newRound = newRound;
        this.killedEnemyInfo = killedEnemyInfo;
        this.bossNextRound = bossNextRound;
    }

    /// <summary>
    /// Equals NewRound unless a boss kill moved play into the next round.
    /// </summary>
    public int OldRound {
        get { return oldRound; }
    }

    public int NewRound {
        get { return newRound; }
    }

    /// <summary>A enemy information which took the fatal blow.</summary>
    public EnemySpawnInfo KilledEnemyInfo {
        get { return killedEnemyInfo; }
    }

    /// <summary>
    /// True when the wave limit was reached and the boss fight is about to start.
    /// </summary>
    public bool BossNextRound {
        get { return bossNextRound; }
    }
}
