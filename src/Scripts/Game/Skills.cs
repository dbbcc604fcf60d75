/*
 * Gameplay skills. Each SkillBase subclass reports whether it can be used through CanActivate and
 * returns an ISkillInstance from Activate. Most skills follow one of two patterns: a callback
 * passed to SkillInstance.Create with the tick stream and a delay or duration, or a nested
 * SkillInstance that runs its own timers. Timed buffs add a talent to a context's collection at
 * once and pass its removal as that callback. Skills reach the game through the Contexts
 * interfaces and announce hits and phases on MessageBroker.Default. Skills that also implement
 * IDisposable own derived reactive properties, so their owner must dispose them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using ScottGarland;

public static class Skills
{
	/// <summary>
	/// Skill with no effect that finishes immediately.
	/// </summary>
	public class Nop : SkillBase
	{
		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider services)
		{
			return SkillInstance.Immediate();
		}
	}

	/// <summary>
	/// Single hit on the target once the delay has elapsed on the context's tick stream.
	/// </summary>
	public class Enryuzan : SkillBase
	{
		private IReadOnlyReactiveProperty<BigInteger> damage;
		private TimeSpan delay;
		private Contexts.IEnryuzan context;

		public Enryuzan(IReadOnlyReactiveProperty<BigInteger> damage, TimeSpan delay, Contexts.IEnryuzan context)
		{
			this.damage = damage;
			this.delay = delay;
			this.context = context;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			return SkillInstance.Create(context.Ticks, delay, () =>
			{
				// The damage property is read inside the callback, so any change to it during the
				// delay applies to the hit. The value is negated because AddToCurrent adds to
				// current health.
				Health.AddToCurrent(context.TargetHealth, -damage.Value);
				MessageBroker.Default.Publish(new EnryuzanAttackEvent(damage.Value));
			});
		}
	}
	
	/// <summary>
	/// Repeating hits on one target for the duration, spaced by successive values of the cooldown
	/// sequence.
	/// </summary>
	public class GlareBloom : SkillBase
	{
		private IReadOnlyReactiveProperty<TimeSpan> duration;
		private IReadOnlyReactiveProperty<BigInteger> damage;
		/// <summary>
		/// Each gap between hits takes the next element of this sequence. A fresh enumerator is
		/// made per activation, so every activation starts from the first element.
		/// </summary>
		private IEnumerable<TimeSpan> cooldown;
		private Contexts.IGlareBloom context;

		public GlareBloom(IReadOnlyReactiveProperty<TimeSpan> duration, IReadOnlyReactiveProperty<BigInteger> damage, IEnumerable<TimeSpan> cooldown, Contexts.IGlareBloom context)
		{
			this.duration = duration;
			this.damage = damage;
			this.cooldown = cooldown;
			this.context = context;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			return new SkillInstance(this, context);
		}

		private class SkillInstance : DisposableBase, ISkillInstance
		{
			private CountdownTickTimer timer;

			public SkillInstance(GlareBloom parent, Contexts.IGlareBloom context)
			{
				// The countdown both feeds TimeRemaining and, through the timeout below, stops the
				// hits.
				timer = CountdownTickTimer.StartNew(context.Ticks, parent.duration.Value).AddTo(Disposables);

				// Defer runs again on each repeat, so every repeat advances the enumerator and
				// waits that element. For example, the sequence 1s, 0.5s, 0.5s gives hits at 1s,
				// 1.5s and 2s.
				var cooldown = parent.cooldown.GetEnumerator().AddTo(Disposables);
				var interval = Observable.RepeatSafe(Observable.Defer(() =>
				{
					cooldown.MoveNext();
					return Observable.Timer(cooldown.Current, context.Scheduler);
				}));
				// Fires once, the first time remaining time is zero or less, which ends the
				// interval stream.
				var timeout = timer.TimeRemaining.TakeOne(t => t <= TimeSpan.Zero);
				interval.TakeUntil(timeout).Subscribe(_ =>
				{
					// Damage is read per hit, so upgrades during the skill take effect on the next
					// hit.
					Health.AddToCurrent(context.TargetHealth, -parent.damage.Value);
					MessageBroker.Default.Publish(GlareBloomAttackEvent.Default);
				}).AddTo(Disposables);
			}

			public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining { get { return timer.TimeRemaining; } }

			/// <summary>
			/// One shared property with a null value serves every instance, since this skill yields
			/// no result.
			/// </summary>
			private static readonly ConstantProperty<object> noResult = new ConstantProperty<object>(null);
			public IReadOnlyReactiveProperty<object> Result { get { return noResult; } }
		}
	}

	public class DeadlyChop : SkillBase
	{
		private IObservable<TimeSpan> ticks;
		private IReadOnlyReactiveProperty<TimeSpan> duration;
		private IReadOnlyReactiveProperty<double> chance;
		private IServiceProvider services;

		public DeadlyChop(IObservable<TimeSpan> ticks, IReadOnlyReactiveProperty<TimeSpan> duration, IReadOnlyReactiveProperty<double> chance, IServiceProvider services)
		{
			this.ticks = ticks;
			this.duration = duration;
			this.chance = chance;
			this.services = services;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		/// <summary>
		/// The context comes from the services given to the constructor; the Activate argument is
		/// not used. Duration is read once here, so later changes do not alter a running buff.
		/// </summary>
		public override ISkillInstance Activate(IServiceProvider a)
		{
			var context = (Contexts.IDeadlyChop)services.GetService(typeof(Contexts.IDeadlyChop));
			var talent = new Talents.CriticalChance(chance);
			// The talent is active from this point until the callback passed to Create removes
			// this same instance.
			context.Talents.Add(talent);
			return SkillInstance.Create(ticks, duration.Value, () => context.Talents.Remove(talent));
		}
	}
	
	public class SongOfSpirits : SkillBase
	{
		private IObservable<TimeSpan> ticks;
		private IReadOnlyReactiveProperty<TimeSpan> duration;
		private IReadOnlyReactiveProperty<double> increase;
		private IServiceProvider services;

		public SongOfSpirits(IObservable<TimeSpan> ticks, IReadOnlyReactiveProperty<TimeSpan> duration, IReadOnlyReactiveProperty<double> increase, IServiceProvider services)
		{
			this.ticks = ticks;
			this.duration = duration;
			this.increase = increase;
			this.services = services;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			// Same add-then-remove pattern as DeadlyChop, using the attack speed talent.
			var context = (Contexts.ISongOfSpirits)services.GetService(typeof(Contexts.ISongOfSpirits));
			var talent = new Talents.IncreaseAllHeroAttackSpeed(increase);
			context.Talents.Add(talent);
			return SkillInstance.Create(ticks, duration.Value, () => context.Talents.Remove(talent));
		}
	}

	public class CureEtoile : SkillBase
	{
		private IReadOnlyReactiveProperty<double> healAmount;
		private IServiceProvider services;

		public CureEtoile(IReadOnlyReactiveProperty<double> healAmount, IServiceProvider services)
		{
			this.healAmount = healAmount;
			this.services = services;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			var context = (Contexts.ICureEtoile)services.GetService(typeof(Contexts.ICureEtoile));

			// After the context's delay, heals every target that is still alive.
			return SkillInstance.Create(context.Ticks, context.Delay, () =>
			{
				foreach (var hero in context.Targets)
				{
					// Targets with current health of zero or less are skipped, so this skill does
					// not revive heroes.
					if (hero.Current.Value > 0)
					{
						// Flat heal of 1000 × healAmount / 100 with BigInteger division. For
						// example, healAmount 25 gives 25000 / 100 = 250 for every hero,
						// regardless of their maximum health.
						Health.AddToCurrent(hero, ((BigInteger)1000).Multiply(healAmount.Value) / 100);
					}
				}
			});
		}
	}
	
	public class RagingPower : SkillBase
	{
		private IObservable<TimeSpan> ticks;
		private IReadOnlyReactiveProperty<TimeSpan> duration;
		private IReadOnlyReactiveProperty<double> increase;
		private IServiceProvider services;

		public RagingPower(IObservable<TimeSpan> ticks, IReadOnlyReactiveProperty<TimeSpan> duration, IReadOnlyReactiveProperty<double> increase, IServiceProvider services)
		{
			this.ticks = ticks;
			this.duration = duration;
			this.increase = increase;
			this.services = services;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			var context = (Contexts.IRagingPower)services.GetService(typeof(Contexts.IRagingPower));
			// Same add-then-remove pattern, with a tap damage talent.
			var talent = new Talents.IncreaseTapDamageBySkill(increase);
			context.Talents.Add(talent);
			return SkillInstance.Create(ticks, duration.Value, () => context.Talents.Remove(talent));
		}
	}

	public class GoldSteel : SkillBase
	{
		private IReadOnlyReactiveProperty<TimeSpan> duration;
		private IReadOnlyReactiveProperty<double> amount;
		private Contexts.IGoldSteel context;

		public GoldSteel(IReadOnlyReactiveProperty<TimeSpan> duration, IReadOnlyReactiveProperty<double> amount, Contexts.IGoldSteel context)
		{
			this.duration = duration;
			this.amount = amount;
			this.context = context;
		}

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			// Each tap attack during the duration grants gold. Disposing the subscription in the
			// Create callback stops the payouts.
			var subscription = context.TapAttacker.ObserveAttack().Subscribe(_ =>
			{
				// Stage base gold scaled by amount. For example, 200 × 0.05 gives 10.
				var gold = context.StageBaseGold.Value.Multiply(amount.Value);
				// A product of zero or less is raised to 1, so every tap pays something.
				if (gold <= 0) gold = 1;
				var goldValue = new Gold(gold);
				context.AddReward(new Rewards.Gold(goldValue, "GOLD_STEEL", context.GoldWallet));
			});
			return SkillInstance.Create(context.Ticks, duration.Value, subscription.Dispose);
		}
	}
	
	/// <summary>
	/// Converts current progress into mana, collects egg rewards, then resets progress. The mana
	/// properties are also exposed for display before activation.
	/// </summary>
	public class Prestige : SkillBase, IDisposable
	{
		private IServiceProvider services;

		private ReadOnlyReactiveProperty<int> manaFromRound;
		private ReadOnlyReactiveProperty<int> manaFromHeroLevel;
		private ReadOnlyReactiveProperty<int> totalMana;
		/// <summary>
		/// Guards both creation of the mana properties and their disposal, which only happens if
		/// they were created.
		/// </summary>
		private bool isInitialized;
		private bool isDisposed;

		public Prestige(IServiceProvider services)
		{
			this.services = services;
		}
		
		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public IReadOnlyReactiveProperty<int> ManaFromRound { get { LazyInitialize(); return manaFromRound; } }
		public IReadOnlyReactiveProperty<int> ManaFromHeroLevel { get { LazyInitialize(); return manaFromHeroLevel; } }
		public IReadOnlyReactiveProperty<int> TotalMana { get { LazyInitialize(); return totalMana; } }

		/// <summary>
		/// Order matters: totalMana is read before ResetProgress, so the reward reflects the round
		/// and party level being given up.
		/// </summary>
		public override ISkillInstance Activate(IServiceProvider a)
		{
			LazyInitialize();

			var context = (Contexts.IPrestige)services.GetService(typeof(Contexts.IPrestige));
			var rewards = context.HatchAllEggs();

			// The mana reward is appended to the same list HatchAllEggs returned, and that list
			// becomes the result.
			rewards.Add(new Rewards.Mana(new Mana(totalMana.Value), context.ManaWallet, "PRESTIGE"));

			context.ResetProgress();

			return SkillInstance.Immediate(new PrestigeResult(rewards));
		}

		public void Dispose()
		{
			if (isDisposed) return;
			isDisposed = true;
			
			if (isInitialized)
			{
				manaFromRound.Dispose();
				manaFromHeroLevel.Dispose();
				totalMana.Dispose();
			}
		}

		private void LazyInitialize()
		{
			if (isInitialized) return;
			isInitialized = true;
			var context = (Contexts.IPrestige)services.GetService(typeof(Contexts.IPrestige));

			// Base mana from round is floor(max(round/15 − 4, 0)^1.7 × 2), before talent percent
			// bonuses. Round 60 or lower gives 0. Round 90 gives 2^1.7 ≈ 3.25, then 6.5, floored
			// to 6.
			manaFromRound = ScalarTalent.AddTalentsAsPercent<Talents.IncreaseManaFromPrestige>(context.Round.Select(round => (int)Math.Floor(Math.Pow(Math.Max((round / 15.0) - 4, 0), 1.7) * 2)).ToReadOnlyReactivePropertySafe(), context.TalentOwner);
			// floor(level / 200 × 2), which equals floor(level / 100). For example, level 450
			// gives 4.
			manaFromHeroLevel = ScalarTalent.AddTalentsAsPercent<Talents.IncreaseManaFromPrestige>(context.PartyLevel.Select(level => (int)Math.Floor(level/ 200.0 * 2)).ToReadOnlyReactivePropertySafe(), context.TalentOwner);
			// Recomputed whenever either part changes.
			totalMana = Observable.CombineLatest(manaFromRound, manaFromHeroLevel, (x,y) => x + y).ToReadOnlyReactivePropertySafe();
		}
	}

	/// <summary>
	/// Result of a prestige activation, holding the full reward list.
	/// </summary>
	public class PrestigeResult
	{
		private List<IReward> rewards;
		public PrestigeResult(List<IReward> rewards)
		{
			this.rewards = rewards;
		}

		public List<IReward> Rewards { get { return rewards; } }
	}
	
	/// <summary>
	/// Pays out stage base gold × 5000 as a stream of small gold rewards with a final remainder.
	/// The amount property is built in the constructor, so Dispose must be called to release it.
	/// </summary>
	public class GoldRush : SkillBase, IDisposable
	{
		private Contexts.IGoldRush context;

		private ReadOnlyReactiveProperty<BigInteger> goldAmount;
		private bool isDisposed;

		public GoldRush(Contexts.IGoldRush context)
		{
			this.context = context;
			// Tracks stage changes, so the amount shown follows the current stage.
			goldAmount = context.StageBaseGold.Select(x => x * 5000).ToReadOnlyReactivePropertySafe();
		}
			
		public IReadOnlyReactiveProperty<BigInteger> GoldAmount { get { return goldAmount; } }

		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			return new SkillInstance(this);
		}
		
		public void Dispose()
		{
			if (isDisposed) return;
			isDisposed = true;

			goldAmount.Dispose();
		}

		private class SkillInstance : DisposableBase, ISkillInstance
		{
			const double DURATION = 3.0;
			const int COINS = 100;

			private CountdownTickTimer timer;

			public SkillInstance(GoldRush parent)
			{
				// This 3-second countdown only supplies TimeRemaining. Payout pace is set by the
				// interval below.
				timer = CountdownTickTimer.StartNew(parent.context.Ticks, TimeSpan.FromSeconds(DURATION)).AddTo(Disposables);
				MessageBroker.Default.Publish(GoldRushBeginEvent.Default);

				// The current amount is split into coin values once, at activation. The enumerator
				// is disposed with the instance.
				var coins = GoldHelper.Split(parent.goldAmount.Value, COINS, 0.1f).AsEnumerable().GetEnumerator().AddTo(Disposables);
				var finish = new Subject<Unit>().AddTo(Disposables);
				var sum = (BigInteger)0;

				// Pays one coin every 30 ms on the context's scheduler. With 100 coins that takes
				// about 100 × 0.03 = 3 s, in line with DURATION.
				Observable.Interval(TimeSpan.FromSeconds(.03), parent.context.Scheduler).TakeUntil(finish)
					.Finally(() =>
					{
						// Runs when the stream ends, whether through finish, an error or disposal
						// of the subscription. It grants the current amount minus what was already
						// paid, so pieces the split did not cover are still granted, and then
						// announces the end.
						parent.context.AddReward(new Rewards.Gold(new Gold(parent.goldAmount.Value - sum), "GOLD_RUSH", parent.context.GoldWallet));
						MessageBroker.Default.Publish(GoldRushEndEvent.Default);
					})
					.Subscribe(_ =>
					{
						if (coins.MoveNext())
						{
							parent.context.AddReward(new Rewards.Gold(new Gold(coins.Current), "GOLD_RUSH", parent.context.GoldWallet));
							sum += coins.Current;
						}
						else
						{
							// Emitting on finish makes TakeUntil complete the stream, which
							// triggers Finally.
							finish.OnNext(Unit.Default);
							finish.OnCompleted();
						}
					}).AddTo(Disposables);
			}

			public IReadOnlyReactiveProperty<TimeSpan> TimeRemaining { get { return timer.TimeRemaining; } }

			private static readonly ConstantProperty<object> noResult = new ConstantProperty<object>(null);
			public IReadOnlyReactiveProperty<object> Result { get { return noResult; } }
		}
	}

	/// <summary>
	/// Clears the cooldown of every hero power slot. It can only be used while at least one slot is
	/// still cooling down.
	/// </summary>
	public class SkillRefresh : SkillBase, IDisposable
	{
		private Contexts.ISkillRefresh context;

		private ReadOnlyReactiveProperty<bool> canActivate;
		private bool isDisposed;

		public SkillRefresh(Contexts.ISkillRefresh context)
		{
			this.context = context;
			// Combines the latest cooldown of all slots and is true if any of them is above zero.
			canActivate = context.HeroPowerSlots.Select<SkillSlot, IObservable<TimeSpan>>(slot => slot.CooldownRemaining).CombineLatest().Select(list => list.Any(cd => cd > TimeSpan.Zero)).ToReadOnlyReactivePropertySafe();
		}
		
		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return canActivate; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			// Returns null, not an instance, when there is nothing to refresh. Callers must handle
			// null.
			if (!canActivate.Value) return null;

			foreach (var slot in context.HeroPowerSlots)
			{
				// Setting cooldowns to zero also drives canActivate back to false through the
				// combined stream.
				slot.CooldownRemaining.Value = TimeSpan.Zero;
			}
			MessageBroker.Default.Publish(SkillRefreshEvent.Default);
			return SkillInstance.Immediate();
		}
		
		public void Dispose()
		{
			if (isDisposed) return;
			isDisposed = true;
			
			canActivate.Dispose();
		}
	}
	
	/// <summary>
	/// Grants a fixed number of free diamonds, labelled with the given source.
	/// </summary>
	public class DropDiamonds : SkillBase
	{
		private int amount;
		private string from;
		private Contexts.IDropDiamonds context;

		public DropDiamonds(int amount, string from, Contexts.IDropDiamonds context)
		{
			this.amount = amount;
			this.from = from;
			this.context = context;
		}
		
		public override IReadOnlyReactiveProperty<bool> CanActivate { get { return AlwaysTrue; } }

		public override ISkillInstance Activate(IServiceProvider a)
		{
			var diamond = Diamond.CreateFreeDiamonds(amount);
			context.AddReward(new Rewards.Diamonds(diamond, from, context.DiamondWallet));
			return SkillInstance.Immediate();
		}
	}
	
	/// <summary>
	/// Each interface lists only what one skill reads or calls, so each skill can be given a narrow
	/// view of the game.
	/// </summary>
	public static class Contexts
	{
		public interface ICureEtoile
		{
			IEnumerable<IHealth> Targets { get; }
			TimeSpan Delay { get; }
			IObservable<TimeSpan> Ticks { get; }
		}
		
		public interface IDeadlyChop
		{
			ICollection<ITalent> Talents { get; }
		}
		
		public interface IDropDiamonds
		{
			DiamondWallet DiamondWallet { get; }
			void AddReward(IReward reward);
		}
		
		public interface IEnryuzan
		{
			IHealth TargetHealth { get; }
			IObservable<TimeSpan> Ticks { get; }
		}
		
		public interface IGlareBloom
		{
			IHealth TargetHealth { get; }
			IObservable<TimeSpan> Ticks { get; }
			IScheduler Scheduler { get; }
		}
		
		public interface IGoldRush
		{
			IObservable<TimeSpan> Ticks { get; }
			IScheduler Scheduler { get; }
			GoldWallet GoldWallet { get; }
			IReadOnlyReactiveProperty<BigInteger> StageBaseGold { get; }
			void AddReward(IReward reward);
		}
		
		public interface IGoldSteel
		{
			GoldWallet GoldWallet { get; }
			Gold StageBaseGold { get; }
			TapAttacker TapAttacker { get; }
			void AddReward(IReward reward);
			IObservable<TimeSpan> Ticks { get; }
		}
		
		public interface IPrestige
		{
			IReadOnlyReactiveProperty<int> Round { get; }
			IReadOnlyReactiveProperty<int> PartyLevel { get; }
			ManaWallet ManaWallet { get; }
			ITalentOwner TalentOwner { get; }

			List<IReward> HatchAllEggs();
			void ResetProgress();
		}
		
		public interface IRagingPower
		{
			ICollection<ITalent> Talents { get; }
		}
		
		public interface ISkillRefresh
		{
			IEnumerable<SkillSlot> HeroPowerSlots { get; }
		}
		
		public interface ISongOfSpirits
		{
			ICollection<ITalent> Talents { get; }
		}
	}
}

/// <summary>
/// Message published on each Enryuzan hit, carrying the damage dealt.
/// </summary>
public class EnryuzanAttackEvent
{
	private BigInteger damage;
	public EnryuzanAttackEvent(BigInteger damage)
	{
		this.damage = damage;
	}

	public BigInteger Damage { get { return damage; } }
}

public class GlareBloomAttackEvent
{
	/// <summary>
	/// These events carry no data, so one shared instance is published every time.
	/// </summary>
	public static readonly GlareBloomAttackEvent Default = new GlareBloomAttackEvent();
}

public class GoldRushBeginEvent
{
	public static readonly GoldRushBeginEvent Default = new GoldRushBeginEvent();
}

public class GoldRushEndEvent
{
	public static readonly GoldRushEndEvent Default = new GoldRushEndEvent();
}

public class SkillRefreshEvent
{
	public static readonly SkillRefreshEvent Default = new SkillRefreshEvent();
}
