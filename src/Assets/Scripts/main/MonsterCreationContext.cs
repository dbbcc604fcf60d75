/*
 * Bundles the tick stream, mana wallet and hero aliveness used to construct monsters.
 */
using System;
using UniRx;

public class MonsterCreationContext
{
  public IObservable<TimeSpan> Ticks { get; set; }

  public ManaWallet ManaWallet { get; set; }

  public IHeroAliveness HeroAliveness { get; set; }
}
