/*
 * Defines the payload of the enemy death event and the boss's targeting and attack schedule.
 * SelectTarget picks a random index into the array of living heroes. GetAttacks lazily yields
 * attack timings and damage amounts, and chooses its tier from the stage round that is read when
 * enumeration starts.
 */
using System;
using UnityEngine;
using UniRx.Diagnostics;
using System.Collections.Generic;
using UniRx;
using ScottGarland;

/// <summary>
/// Carries the enemy that just died, and BattleTarget publishes it through the message broker.
/// </summary>
public struct EnemyDeathEvent {
    public EnemyModel Enemy;

    public EnemyDeathEvent(EnemyModel enemy) {
        Enemy = enemy;
    }
}

public class BossAI : DisposableBase {
    private GameModel parent;

    public BossAI(GameModel parent) {
        this.parent = parent;
    }

    public int SelectTarget(HeroModel[] aliveHeroes) {
        // The integer overload of Random.Range excludes its upper bound, so results run from 0 to
        // Length minus 1. An empty array gives 0.
        return UnityEngine.Random.Range(0, aliveHeroes.Length);
    }

    public IEnumerable<BossAttackInfo> GetAttacks() {
        // Round 1 yields a single attack after one second and then ends, so only this tier
        // produces a finite sequence.
        if(parent.StageProgress.Round.Value == 1) yield return new BossAttackInfo(TimeSpan.FromSeconds(1), new BigInteger(200));
        else if(parent.StageProgress.Round.Value < 11){
            // The round checks run in order, so each tier covers the rounds from the previous
            // bound up to its own bound, excluding that bound. Every later tier opens with a
            // ten-second attack and then repeats one shared instance forever. For example, round
            // 15 falls in the tier below 21 and attacks every eight seconds after the opening
            // attack.
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(200));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(200));
            while(true) yield return repeatAttack;
        }else if(parent.StageProgress.Round.Value < 21){
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(200));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(8), new BigInteger(200));
            while(true) yield return repeatAttack;
        }else if(parent.StageProgress.Round.Value < 31){
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(200));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(5), new BigInteger(200));
            while(true) yield return repeatAttack;
        }else if(parent.StageProgress.Round.Value < 51){
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(200));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(4), new BigInteger(200));
            while(true) yield return repeatAttack;
        }else if(parent.StageProgress.Round.Value < 101){
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(200));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(3), new BigInteger(200));
            while(true) yield return repeatAttack;
        }else if(parent.StageProgress.Round.Value < 201){
            // From round 101 the repeat interval stays at three seconds and only the damage rises:
            // 250, then 300, then 350 from round 301 onward.
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(250));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(3), new BigInteger(250));
            while(true) yield return repeatAttack;
        }else if(parent.StageProgress.Round.Value < 301){
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(300));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(3), new BigInteger(300));
            while(true) yield return repeatAttack;
        }else{
            yield return new BossAttackInfo(TimeSpan.FromSeconds(10), new BigInteger(350));
            var repeatAttack = new BossAttackInfo(TimeSpan.FromSeconds(3), new BigInteger(350));
            while(true) yield return repeatAttack;
        }
        
    }
}
