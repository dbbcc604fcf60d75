/*
 * Applies the effects of time spent away from the game to a GameModel. Each non-null UnplayedTime
 * from LoginStatus shortens hero skill, respawn and monster sleep cooldowns, heals living heroes,
 * adds estimated gold to OfflineGold and publishes an OfflineSimulatorEvent. Kill and gold
 * estimates assume enemies fall at party DPS with a fixed respawn delay. The subscription is held
 * in Disposables, so disposing stops further updates.
 */
using System;
using UniRx;
using UnityEngine.Purchasing;
using UnityEngine;
using UniRx.Diagnostics;
using ScottGarland;

public class OfflineSimulator : DisposableBase
{
  const int ENEMY_RESPAWN_DELAY = 1;
  /// <summary>
  /// 259200 seconds is 72 hours; longer absences count as this much for kills and gold, while
  /// cooldowns and regeneration use the full elapsed time.
  /// </summary>
  const double MAX_ELAPSED_SECONDS = 259200;
  private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("OfflineSimulator");

  private GameModel parent;

  public OfflineSimulator(GameModel parent)
  {
    this.parent = parent;
    Initialize();
  }

  public int GetEnemyKillCount(TimeSpan elapsedTime)
  {
    var elapsedSeconds = Math.Min(elapsedTime.TotalSeconds, MAX_ELAPSED_SECONDS);
    var partyDps = parent.HeroInventory.PartyDps.Value;
    var zakoHP = parent.StageProgress.GetCurrentZakoHP();
    // Each kill takes zakoHP/dps seconds plus the delay, so kills = dps*t/(dps*delay+hp). Example:
    // dps 10, hp 50, t 60 gives 600/60 = 10.
    var killCount = BigInteger.ToInt32(partyDps.Multiply(elapsedSeconds) / (partyDps * ENEMY_RESPAWN_DELAY + zakoHP));
    logger.LogFormatLazy("killCount({0})=dps({1})*time({2})/((dps({1})*delay({3}))+zakoHP({4}))", killCount, partyDps, elapsedSeconds, ENEMY_RESPAWN_DELAY, zakoHP);
    return killCount;
  }

  private void Initialize()
  {
    parent.LoginStatus.UnplayedTime.Subscribe(nullableElapsedTime =>
      {
        if(!nullableElapsedTime.HasValue)
          return;
        var elapsedTime = nullableElapsedTime.Value;
        
        // One health point per whole second away, with partial seconds truncated.
        var regenerationAmount = new BigInteger(1L * (elapsedTime.Ticks / TimeSpan.TicksPerSecond));
        foreach(var item in parent.HeroInventory.Items)
        {
          item.HeroPower.Slot.CooldownRemaining.Value -= elapsedTime; // SkillCasting
          item.RespawnCooldownRemaining.Value -= elapsedTime; // Death
          // Only living heroes regenerate.
          if(item.IsAlive.Value)
          {
            Health.AddToCurrent(item.Health, regenerationAmount, HeroModel.REGENERATION_MAX_HEALTH);
          }
        }
        foreach(var item in parent.MonsterInventory.Items)
        {
          item.SleepCooldownRemaining.Value -= elapsedTime; // Sleep
        }

        BigInteger goldAmount;
        Func<string> goldDetail;
        GetOfflineGold(elapsedTime, out goldAmount, out goldDetail);
        parent.OfflineGold.Value += goldAmount;
        logger.LogFormatLazy("regen amount={0}", regenerationAmount);
        logger.LogLazy(() => string.Format("offline gold({0})={1}", goldAmount, goldDetail()));

        MessageBroker.Default.Publish(new OfflineSimulatorEvent(elapsedTime, regenerationAmount, goldAmount, goldDetail));
      }).AddTo(Disposables);
  }

  private void GetOfflineGold(TimeSpan elapsedTime, out BigInteger result, out Func<string> detail)
  {
    var elapsedSeconds = Math.Min(elapsedTime.TotalSeconds, MAX_ELAPSED_SECONDS);
    var partyDps = parent.HeroInventory.PartyDps.Value;
    var zakoHP = parent.StageProgress.GetCurrentZakoHP();
    var baseGold = parent.StageProgress.BaseGold.Value;
    // Gold is kills times BaseGold, multiplied out before the division so fractional kills still
    // pay. Example: dps 10, baseGold 3, hp 50, t 60 gives 1800/60 = 30.
    result = (partyDps * baseGold).Multiply(elapsedSeconds) / (partyDps * ENEMY_RESPAWN_DELAY + zakoHP);
    // Deferred, so the formula text is formatted only when a log or an event reader calls it.
    detail = () => string.Format("dps({0})*baseGold({1})*time({2})/((dps({0})*delay({3}))+zakoHP({4}))", partyDps, baseGold, elapsedSeconds, ENEMY_RESPAWN_DELAY, zakoHP);
  }
}
