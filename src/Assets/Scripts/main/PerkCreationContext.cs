/*
 * Carries the tick stream, diamond wallet and service provider with which each PerkModel is built.
 */
using System;
using UniRx;
using UnityEngine;

public class PerkCreationContext
{
  public IObservable<TimeSpan> Ticks { get; set; }

  public DiamondWallet DiamondWallet { get; set; }

  public IServiceProvider GameServices { get; set; }
}
