/*
 * Bundles a tick stream, separate attack and regeneration schedulers, gold and diamond wallets, a
 * battle target, talent sources, a service provider and a name provider into one object.
 */
using System;
using UniRx;
using UnityEngine;

public class HeroCreationContext
{
    /// <summary>
    /// No property has an initializer, so each one stays null until it is set.
    /// </summary>
    public IObservable<TimeSpan> Ticks { get; set; }
    public IScheduler AttackScheduler { get; set; }
    public IScheduler RegenerationScheduler { get; set; }
    public GoldWallet GoldWallet { get; set; }
    public DiamondWallet DiamondWallet { get; set; }
    public BattleTarget BattleTarget { get; set; }
    public HeroTalentServices TalentServices { get; set; }
    public IGlobalTalentOwner GlobalTalentOwner { get; set; }
    public IServiceProvider GameServices { get; set; }
    public ICustomHeroNameProvider CustomHeroNameProvider { get; set; }
}
