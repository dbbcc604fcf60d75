/*
 * Builds the two service objects that skills and conditions are given. SkillContexts implements
 * the skill context interfaces and ConditionSources the condition source interfaces; each holds
 * only its GameModel and reads the model's parts at every call. RegisterAsItsInterfaces puts one
 * object into a ServiceContainer under each interface its type implements, so a lookup by any of
 * them returns that object. Condition sources reach the hero and achievement inventories through
 * WhenBuilt, so they can be asked before those parts exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScottGarland;
using UniRx;

/// <summary>The services that skills and conditions look up: views of the game's parts, read when asked.</summary>
public partial class GameModel
{
	/// <summary>
	/// These hold null until the inventories are built, which is why ConditionSources reaches them
	/// through WhenBuilt and never reads them directly.
	/// </summary>
	readonly ReactiveProperty<HeroInventory> heroInventory = new ReactiveProperty<HeroInventory>();
	readonly ReactiveProperty<AchievementInventory> achievementInventory = new ReactiveProperty<AchievementInventory>();

	/// <summary>Registers the object as each interface that it implements.</summary>
	static void RegisterAsItsInterfaces(ServiceContainer services, object implementation)
	{
		// GetInterfaces also returns interfaces inherited through other interfaces or base
		// classes, so the object is registered under those as well.
		foreach (var type in implementation.GetType().GetInterfaces())
		{
			services.AddService(type, implementation);
		}
	}

	/// <summary>An observable of a part that is built later than the services that show it.</summary>
	static IObservable<T> WhenBuilt<T>(IReadOnlyReactiveProperty<T> part) where T : class
	{
		return part.TakeNotNullOne();
	}

	class SkillContexts : Skills.Contexts.ICureEtoile, Skills.Contexts.IDeadlyChop, Skills.Contexts.IDropDiamonds, Skills.Contexts.IEnryuzan,
		Skills.Contexts.IGlareBloom, Skills.Contexts.IGoldRush, Skills.Contexts.IGoldSteel, Skills.Contexts.IPrestige,
		Skills.Contexts.IRagingPower, Skills.Contexts.ISkillRefresh, Skills.Contexts.ISongOfSpirits
	{
		readonly GameModel parent;

		public SkillContexts(GameModel parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Every member reads through parent when it is called, so a skill sees the part the model
		/// holds now, not one captured when this object was made.
		/// </summary>
		public IObservable<TimeSpan> Ticks { get { return parent.Ticker; } }
		public IScheduler Scheduler { get { return parent.TickerScheduler; } }
		public ICollection<ITalent> Talents { get { return parent.TalentContainer.Talents; } }
		public IHealth TargetHealth { get { return parent.BattleTarget.Health; } }
		/// <summary>
		/// Targets and HeroPowerSlots are lazy Select queries: the heroes are read each time the
		/// result is enumerated, not when the property is read.
		/// </summary>
		public IEnumerable<IHealth> Targets { get { return parent.HeroInventory.Items.Select(hero => hero.Health); } }
		/// <summary>A hero power lands after its attack motion, as Enryuzan's does.</summary>
		public TimeSpan Delay { get { return TimeSpan.FromMilliseconds(1750); } }
		public GoldWallet GoldWallet { get { return parent.MoneyInventory.GoldWallet; } }
		public DiamondWallet DiamondWallet { get { return parent.MoneyInventory.DiamondWallet; } }
		public ManaWallet ManaWallet { get { return parent.MoneyInventory.ManaWallet; } }
		public TapAttacker TapAttacker { get { return parent.TapAttacker; } }
		public IReadOnlyReactiveProperty<int> Round { get { return parent.StageProgress.Round; } }
		public IReadOnlyReactiveProperty<int> PartyLevel { get { return parent.HeroInventory.PartyLevel; } }
		public ITalentOwner TalentOwner { get { return parent; } }
		public IEnumerable<SkillSlot> HeroPowerSlots { get { return parent.HeroInventory.Items.Select(hero => hero.HeroPower.Slot); } }

		/// <summary>
		/// Both StageBaseGold members are explicit because IGoldRush and IGoldSteel name the same
		/// property with different types. IGoldRush gets the live BigInteger property, and
		/// IGoldSteel gets a Gold made from its value at the moment of the call.
		/// </summary>
		IReadOnlyReactiveProperty<BigInteger> Skills.Contexts.IGoldRush.StageBaseGold { get { return parent.StageProgress.BaseGold; } }
		Gold Skills.Contexts.IGoldSteel.StageBaseGold { get { return new Gold(parent.StageProgress.BaseGold.Value); } }

		public void AddReward(IReward reward)
		{
			parent.DropInbox.Add(reward);
		}

		public List<IReward> HatchAllEggs()
		{
			return parent.EggHatchery.HatchAllEggs();
		}

		/// <summary>Prestige starts the stage, the heroes and the monsters over.</summary>
		public void ResetProgress()
		{
			// The resets run in this order; if one throws, the ones after it do not run.
			parent.StageProgress.ResetProgress();
			parent.HeroInventory.ResetHeroes();
			parent.MonsterInventory.ResetMonsters();
		}
	}

	class ConditionSources : Conditions.Sources.IOwnHero, Conditions.Sources.IHeroLevel, Conditions.Sources.IUnlockAchievement,
		Conditions.Sources.IEnemyKillCount, Conditions.Sources.IBossKillCount, Conditions.Sources.ITotalGold, Conditions.Sources.IRound,
		Conditions.Sources.ITapCount, Conditions.Sources.IMaxMonsterCount, Conditions.Sources.IMaxDps, Conditions.Sources.IPrestigeCount,
		Conditions.Sources.IFairyGiftCount, Conditions.Sources.ITotalHeroLevelUp, Conditions.Sources.ITotalMonsterLevelUp,
		Conditions.Sources.IFirstEgg
	{
		readonly GameModel parent;

		public ConditionSources(GameModel parent)
		{
			this.parent = parent;
		}

		Statistics Statistics { get { return parent.Statistics; } }

		IObservable<HeroModel> Conditions.Sources.IOwnHero.GetValue(string heroId)
		{
			// Once the hero inventory is built, this emits whatever the inventory's property for
			// heroId emits; IHeroLevel below maps a null hero to level 0.
			return WhenBuilt(parent.heroInventory).SelectMany(inventory => inventory.GetAsReactiveProperty(heroId));
		}

		IReadOnlyReactiveProperty<int> Conditions.Sources.IHeroLevel.GetValue(string heroId)
		{
			// Switch follows only the latest hero's Level. ToReadOnlyReactiveProperty(0) starts at
			// 0, so a reader sees 0 before the inventory is built or while the hero is null, then
			// 5 once a level-5 hero appears, and each later level.
			return WhenBuilt(parent.heroInventory)
				.SelectMany(inventory => inventory.GetAsReactiveProperty(heroId))
				.Select(hero => hero == null ? Observable.Return(0) : (IObservable<int>)hero.Level)
				.Switch()
				.ToReadOnlyReactiveProperty(0);
		}

		IObservable<AchievementModel> Conditions.Sources.IUnlockAchievement.GetValue(string achievementId)
		{
			// This waits the same way as IOwnHero, keyed by achievementId in the achievement
			// inventory.
			return WhenBuilt(parent.achievementInventory).SelectMany(inventory => inventory.GetAsReactiveProperty(achievementId));
		}

		/// <summary>
		/// The Unit key is ignored: each of these sources has a single value, read from Statistics
		/// or, for IRound, from StageProgress.
		/// </summary>
		IReadOnlyReactiveProperty<int> Conditions.Sources.IEnemyKillCount.GetValue(Unit key) { return Statistics.EnemyKillCount; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.IBossKillCount.GetValue(Unit key) { return Statistics.BossKillCount; }
		IReadOnlyReactiveProperty<BigInteger> Conditions.Sources.ITotalGold.GetValue(Unit key) { return Statistics.TotalGold; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.IRound.GetValue(Unit key) { return parent.StageProgress.Round; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.ITapCount.GetValue(Unit key) { return Statistics.TapCount; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.IMaxMonsterCount.GetValue(Unit key) { return Statistics.MaxMonsterCount; }
		IReadOnlyReactiveProperty<BigInteger> Conditions.Sources.IMaxDps.GetValue(Unit key) { return Statistics.MaxDps; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.IPrestigeCount.GetValue(Unit key) { return Statistics.PrestigeCount; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.IFairyGiftCount.GetValue(Unit key) { return Statistics.FairyGiftCount; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.ITotalHeroLevelUp.GetValue(Unit key) { return Statistics.TotalHeroLevelUp; }
		IReadOnlyReactiveProperty<int> Conditions.Sources.ITotalMonsterLevelUp.GetValue(Unit key) { return Statistics.TotalMonsterLevelUp; }
		IObservable<bool> Conditions.Sources.IFirstEgg.GetValue(Unit key) { return Statistics.FirstEgg; }
	}
}
