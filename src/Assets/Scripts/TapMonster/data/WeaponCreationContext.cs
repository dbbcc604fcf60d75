/*
 * Groups the tick stream, rune wallet and hero aliveness that each weapon model requires.
 */
using System;
using UniRx;

namespace TapMonster {
	public class WeaponCreationContext {
		public IObservable<TimeSpan> Ticks { get; set; }
		public RuneWallet RuneWallet { get; set; }
		public IHeroAliveness HeroAliveness { get; set; }
	}
}
