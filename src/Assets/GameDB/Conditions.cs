/*
 * Defines game conditions that each expose an observable which signals when its requirement is
 * met, plus a nested converter that builds the condition from a string-keyed dictionary and writes
 * it back. ObserveSatisfy looks up a source interface from the IServiceProvider it is given, reads
 * that source's reactive value, narrows it with a test on the value and maps the result to Unit.
 * Conditions that also implement IIncrementalCondition expose a Goal and a GetProgress method, and
 * their ObserveSatisfy is built on GetProgress, so progress and satisfaction come from the same
 * source. Each condition's attribute names a string key and its Converter type, and each converter
 * reads and writes the same dictionary keys.
 */
using System.Collections.Generic;
using UniRx;

public static partial class Conditions
{
	/// <summary>
	/// Has no parameters, so the converter ignores its input and every converted instance is the
	/// shared Default.
	/// </summary>
	[ConvertibleCondition("always_true", typeof(AlwaysTrue.Converter))]
	public class AlwaysTrue : ICondition
	{
		/// <summary>
		/// Shared instance; the class holds no state, so one object can serve every caller.
		/// </summary>
		public static readonly AlwaysTrue Default = new AlwaysTrue();

		/// <summary>
		/// Satisfied at once: the services argument is not used, and Observable.Return emits a
		/// single Unit and then completes.
		/// </summary>
		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return UniRx.Observable.Return<UniRx.Unit>(UniRx.Unit.Default);
		}

		/// <summary>
		/// The nested Converter is the type named in the attribute above; every condition below
		/// follows the same pattern.
		/// </summary>
		public class Converter : IValueConverter<object, AlwaysTrue>
		{
			public AlwaysTrue Convert(object value)
			{
				// Any input, including null or a non-dictionary, yields Default, since nothing is
				// read from value.
				return Conditions.AlwaysTrue.Default;
			}

			public object ConvertBack(AlwaysTrue value)
			{
				// Written back as an empty dictionary, which Convert accepts because it reads no
				// keys.
				return new Dictionary<string, object>();
			}
		}
	}

	/// <summary>
	/// Satisfied when the owned-hero source reports a non-null value for heroId.
	/// </summary>
	[ConvertibleCondition("own_hero", typeof(OwnHero.Converter))]
	public class OwnHero : ICondition
	{
		/// <summary>
		/// Key passed to the IOwnHero source; stored as given, null included.
		/// </summary>
		private string heroId;

		public OwnHero(string heroId)
		{
			this.heroId = heroId;
		}

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			// Resolved on each call from the supplied provider. The explicit cast throws
			// InvalidCastException if the registered service has another type, and a null result
			// makes the GetValue call below throw NullReferenceException.
			var heroService = (Conditions.Sources.IOwnHero)services.GetService(typeof(Conditions.Sources.IOwnHero));
			// The predicate passes only non-null values, and AsUnitObservable drops the value
			// itself, so subscribers learn only that the hero is present.
			return heroService.GetValue(heroId)
				.TakeOne(x => (x != null))
				.AsUnitObservable();
		}

		public class Converter : IValueConverter<object, OwnHero>
		{
			public OwnHero Convert(object value)
			{
				// The input must be a Dictionary<string, object>. Any other type throws
				// InvalidCastException, and a missing "hero_id" key throws KeyNotFoundException.
				var data = (Dictionary<string, object>)value;
				// The raw entry goes through the shared provider's object-to-string converter
				// rather than a direct cast.
				var heroId = MyValueConverterProvider.Default.GetConverter<object, string> ().Convert(data["hero_id"]);
				return new OwnHero(heroId);
			}

			/// <summary>
			/// Uses the same "hero_id" key that Convert reads, so the output can be fed back to
			/// Convert.
			/// </summary>
			public object ConvertBack(OwnHero value)
			{
				var data = new Dictionary<string, object>();
				data.Add("hero_id", value.heroId);
				return data;
			}
		}
	}

	/// <summary>
	/// Per-hero level threshold; level doubles as the Goal of the incremental interface.
	/// </summary>
	[ConvertibleCondition("hero_level", typeof(HeroLevel.Converter))]
	public class HeroLevel : ICondition, IIncrementalCondition<int>
	{
		private string heroId;
		private int level;

		public HeroLevel(string heroId, int level)
		{
			this.heroId = heroId;
			this.level = level;
		}

		public int Goal { get { return this.level; } }

		/// <summary>
		/// Built on GetProgress. With level 10 and progress values 7, 9, 10, the predicate fails
		/// twice and passes on 10. A value above the goal, such as 12, also passes because the test
		/// is &gt;= rather than equality.
		/// </summary>
		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.level))
				.AsUnitObservable();
		}

		/// <summary>
		/// Returns the source's read-only reactive property for heroId directly, so callers can
		/// read the current level or subscribe to it. The service is looked up again on each call.
		/// </summary>
		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var heroLevelService = (Conditions.Sources.IHeroLevel)services.GetService(typeof(Conditions.Sources.IHeroLevel));
			return heroLevelService.GetValue(heroId);
		}

		public class Converter : IValueConverter<object, HeroLevel>
		{
			public HeroLevel Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var heroId = MyValueConverterProvider.Default.GetConverter<object, string> ().Convert(data["hero_id"]);
				// "level" is required alongside "hero_id"; it is read through the provider's
				// object-to-int converter.
				var level = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["level"]);
				return new HeroLevel(heroId, level);
			}

			/// <summary>
			/// Writes level as a boxed int under "level", the key Convert reads.
			/// </summary>
			public object ConvertBack(HeroLevel value)
			{
				var data = new Dictionary<string, object>();
				data.Add("hero_id", value.heroId);
				data.Add("level", value.level);
				return data;
			}
		}
	}

	/// <summary>
	/// Satisfied once the named achievement is present and its completion state reaches Completed.
	/// </summary>
	[ConvertibleCondition("unlock_achievement", typeof(UnlockAchievement.Converter))]
	public class UnlockAchievement : ICondition
	{
		private string achievementId;

		public UnlockAchievement(string achievementId)
		{
			this.achievementId = achievementId;
		}

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			var unlockAchivementService = (Conditions.Sources.IUnlockAchievement)services.GetService(typeof(Conditions.Sources.IUnlockAchievement));
			// Works in two stages. The achievement value is first narrowed to a non-null one, then
			// SelectMany switches to that achievement's CompleteState stream. The predicate is
			// true only for AchievementCompleteState.Completed and false for every other state.
			return unlockAchivementService.GetValue(achievementId)
				.TakeNotNullOne()
				.SelectMany(a => a.CompleteState)
				.TakeOne(state => (state == AchievementCompleteState.Completed))
				.AsUnitObservable();
		}

		public class Converter : IValueConverter<object, UnlockAchievement>
		{
			public UnlockAchievement Convert(object value)
			{
				// Needs an "achievement_id" entry; a missing key throws KeyNotFoundException.
				var data = (Dictionary<string, object>)value;
				var achievementId = MyValueConverterProvider.Default.GetConverter<object, string> ().Convert(data["achievement_id"]);
				return new UnlockAchievement(achievementId);
			}

			public object ConvertBack(UnlockAchievement value)
			{
				var data = new Dictionary<string, object>();
				data.Add("achievement_id", value.achievementId);
				return data;
			}
		}
	}

	/// <summary>
	/// The counter conditions from here on share one shape: a single goal, a source queried with
	/// Unit.Default because it takes no identifying argument, and a converter using the "goal" key.
	/// </summary>
	[ConvertibleCondition("enemy_kill_count", typeof(EnemyKillCount.Converter))]
	public class EnemyKillCount : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public EnemyKillCount(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			// With goal 50 and counts 49 then 51, nothing passes at 49 and the condition fires at
			// 51. A goal of 0 or less passes on any non-negative count.
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			// Unlike the hero conditions this uses as, so a missing service and a wrong-typed one
			// both come back as null, and the GetValue call then throws NullReferenceException.
			var enemyKillCountService = (services.GetService(typeof(Conditions.Sources.IEnemyKillCount)) as Conditions.Sources.IEnemyKillCount);
			return enemyKillCountService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, EnemyKillCount>
		{
			public EnemyKillCount Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new EnemyKillCount(goal);
			}

			/// <summary>
			/// Stored as a boxed int; Convert reads it back through the object-to-int converter.
			/// </summary>
			public object ConvertBack(EnemyKillCount value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	[ConvertibleCondition("boss_kill_count", typeof(BossKillCount.Converter))]
	public class BossKillCount : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public BossKillCount(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var bossKillCountService = (services.GetService(typeof(Conditions.Sources.IBossKillCount)) as Conditions.Sources.IBossKillCount);
			return bossKillCountService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, BossKillCount>
		{
			public BossKillCount Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new BossKillCount(goal);
			}

			public object ConvertBack(BossKillCount value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Same shape as the int counters but with ScottGarland.BigInteger values, so totals beyond the
	/// int range can be compared.
	/// </summary>
	[ConvertibleCondition("total_gold", typeof(TotalGold.Converter))]
	public class TotalGold : ICondition, IIncrementalCondition<ScottGarland.BigInteger>
	{
		private ScottGarland.BigInteger goal;

		public TotalGold(ScottGarland.BigInteger goal)
		{
			this.goal = goal;
		}

		public ScottGarland.BigInteger Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			// The >= test uses BigInteger's own comparison operator.
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<ScottGarland.BigInteger> GetProgress(System.IServiceProvider services)
		{
			var totalGoldService = (services.GetService(typeof(Conditions.Sources.ITotalGold)) as Conditions.Sources.ITotalGold);
			return totalGoldService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, TotalGold>
		{
			public TotalGold Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				// Read through the shared provider's object-to-BigInteger converter.
				var goal = MyValueConverterProvider.Default.GetConverter<object, ScottGarland.BigInteger> ().Convert(data["goal"]);
				return new TotalGold(goal);
			}

			public object ConvertBack(TotalGold value)
			{
				var data = new Dictionary<string, object> ();
				// Unlike the int goals, the BigInteger goal is stored as its ToString text, so
				// Convert later receives a string under "goal".
				data.Add("goal", value.goal.ToString());
				return data;
			}
		}
	}

	/// <summary>
	/// Fires when the round source's value reaches the goal; the same value serves as progress.
	/// </summary>
	[ConvertibleCondition("reach_round", typeof(ReachRound.Converter))]
	public class ReachRound : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public ReachRound(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var roundService = (services.GetService(typeof(Conditions.Sources.IRound)) as Conditions.Sources.IRound);
			return roundService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, ReachRound>
		{
			public ReachRound Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new ReachRound(goal);
			}

			public object ConvertBack(ReachRound value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Tap-count condition; apart from the source interface it mirrors EnemyKillCount, including
	/// the "goal" key.
	/// </summary>
	[ConvertibleCondition("tap_count", typeof(TapCount.Converter))]
	public class TapCount : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public TapCount(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var tapCountService = (services.GetService(typeof(Conditions.Sources.ITapCount)) as Conditions.Sources.ITapCount);
			return tapCountService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, TapCount>
		{
			public TapCount Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new TapCount(goal);
			}

			public object ConvertBack(TapCount value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Compares the IMaxMonsterCount source value against the goal with &gt;=, so it fires when
	/// that value first reaches or exceeds the goal.
	/// </summary>
	[ConvertibleCondition("max_monster_count", typeof(MaxMonsterCount.Converter))]
	public class MaxMonsterCount : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public MaxMonsterCount(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var maxMonsterCountService = (services.GetService(typeof(Conditions.Sources.IMaxMonsterCount)) as Conditions.Sources.IMaxMonsterCount);
			return maxMonsterCountService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, MaxMonsterCount>
		{
			public MaxMonsterCount Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new MaxMonsterCount(goal);
			}

			public object ConvertBack(MaxMonsterCount value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// BigInteger condition like TotalGold, reading the IMaxDps source.
	/// </summary>
	[ConvertibleCondition("max_dps", typeof(MaxDps.Converter))]
	public class MaxDps : ICondition, IIncrementalCondition<ScottGarland.BigInteger>
	{
		private ScottGarland.BigInteger goal;

		public MaxDps(ScottGarland.BigInteger goal)
		{
			this.goal = goal;
		}

		public ScottGarland.BigInteger Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<ScottGarland.BigInteger> GetProgress(System.IServiceProvider services)
		{
			var maxDpsService = (services.GetService(typeof(Conditions.Sources.IMaxDps)) as Conditions.Sources.IMaxDps);
			return maxDpsService.GetValue(UniRx.Unit.Default);
		}


		public class Converter : IValueConverter<object, MaxDps>
		{
			public MaxDps Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, ScottGarland.BigInteger> ().Convert(data["goal"]);
				return new MaxDps(goal);
			}

			public object ConvertBack(MaxDps value)
			{
				var data = new Dictionary<string, object> ();
				// Written as text, matching TotalGold, so both BigInteger conditions share one
				// stored form.
				data.Add("goal", value.goal.ToString());
				return data;
			}
		}
	}

	/// <summary>
	/// Int counter over IPrestigeCount. A goal of 1 passes on the first reported value of 1 or
	/// more.
	/// </summary>
	[ConvertibleCondition("prestige_count", typeof(PrestigeCount.Converter))]
	public class PrestigeCount : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public PrestigeCount(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var prestigeCountService = (services.GetService(typeof(Conditions.Sources.IPrestigeCount)) as Conditions.Sources.IPrestigeCount);
			return prestigeCountService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, PrestigeCount>
		{
			public PrestigeCount Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new PrestigeCount(goal);
			}

			public object ConvertBack(PrestigeCount value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Int counter over IFairyGiftCount with the usual "goal" key.
	/// </summary>
	[ConvertibleCondition("fairy_gift_count", typeof(FairyGiftCount.Converter))]
	public class FairyGiftCount : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public FairyGiftCount(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var fairyGiftCountService = (services.GetService(typeof(Conditions.Sources.IFairyGiftCount)) as Conditions.Sources.IFairyGiftCount);
			return fairyGiftCountService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, FairyGiftCount>
		{
			public FairyGiftCount Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new FairyGiftCount(goal);
			}

			public object ConvertBack(FairyGiftCount value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Int counter over ITotalHeroLevelUp. It is read with Unit.Default rather than a hero id,
	/// unlike HeroLevel.
	/// </summary>
	[ConvertibleCondition("total_hero_level_up", typeof(TotalHeroLevelUp.Converter))]
	public class TotalHeroLevelUp : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public TotalHeroLevelUp(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var totalHeroLevelUpService = (services.GetService(typeof(Conditions.Sources.ITotalHeroLevelUp)) as Conditions.Sources.ITotalHeroLevelUp);
			return totalHeroLevelUpService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, TotalHeroLevelUp>
		{
			public TotalHeroLevelUp Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new TotalHeroLevelUp(goal);
			}

			public object ConvertBack(TotalHeroLevelUp value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Int counter over ITotalMonsterLevelUp, following the same pattern as TotalHeroLevelUp.
	/// </summary>
	[ConvertibleCondition("total_monster_level_up", typeof(TotalMonsterLevelUp.Converter))]
	public class TotalMonsterLevelUp : ICondition, IIncrementalCondition<int>
	{
		private int goal;

		public TotalMonsterLevelUp(int goal)
		{
			this.goal = goal;
		}

		public int Goal { get { return this.goal; } }

		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			return this.GetProgress(services)
				.TakeOne(x => (x >= this.goal))
				.AsUnitObservable();
		}

		public UniRx.IReadOnlyReactiveProperty<int> GetProgress(System.IServiceProvider services)
		{
			var totalMonsterLevelUpService = (services.GetService(typeof(Conditions.Sources.ITotalMonsterLevelUp)) as Conditions.Sources.ITotalMonsterLevelUp);
			return totalMonsterLevelUpService.GetValue(UniRx.Unit.Default);
		}

		public class Converter : IValueConverter<object, TotalMonsterLevelUp>
		{
			public TotalMonsterLevelUp Convert(object value)
			{
				var data = (Dictionary<string, object>)value;
				var goal = MyValueConverterProvider.Default.GetConverter<object, int> ().Convert(data["goal"]);
				return new TotalMonsterLevelUp(goal);
			}

			public object ConvertBack(TotalMonsterLevelUp value)
			{
				var data = new Dictionary<string, object>();
				data.Add("goal", value.goal);
				return data;
			}
		}
	}

	/// <summary>
	/// Parameterless condition with no Goal or progress, satisfied through the IFirstEgg source.
	/// </summary>
	[ConvertibleCondition("first_egg", typeof(FirstEgg.Converter))]
	public class FirstEgg : ICondition
	{
		public IObservable<UniRx.Unit> ObserveSatisfy(System.IServiceProvider services)
		{
			var firstEggService = (services.GetService(typeof(Conditions.Sources.IFirstEgg)) as Conditions.Sources.IFirstEgg);
			// The source's value is passed to TakeTrueOne and then mapped to Unit. Because the
			// service is resolved with as, a missing service leads to NullReferenceException here.
			return firstEggService.GetValue(UniRx.Unit.Default)
				.TakeTrueOne()
				.AsUnitObservable();
		}

		public class Converter : IValueConverter<object, FirstEgg>
		{
			public FirstEgg Convert(object value)
			{
				// Input is ignored; unlike AlwaysTrue, a new instance is created on every call.
				return new FirstEgg();
			}

			public object ConvertBack(FirstEgg value)
			{
				// Empty dictionary, since the condition carries no data and Convert reads none.
				return new Dictionary<string, object>();
			}
		}
	}
}
