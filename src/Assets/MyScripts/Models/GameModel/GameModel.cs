/*
 * Builds the whole game model from one save file, in a fixed order: each part is constructed only
 * after the parts it takes as arguments, under its own key of the save's root dictionary. Parts
 * are also registered in GameServices for those that look them up by type. Talent sources join one
 * composite that the model exposes as its own talents. After construction, message-broker
 * subscriptions count statistics and turn enemy deaths into drops. Every disposable part and
 * subscription is tied to Disposables, and saving goes through the same PersistentJson the parts
 * were read from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScottGarland;
using UniRx;
using Random = UnityEngine.Random;

/// <summary>
/// The game's root: builds every part from one save file (a JSON dictionary whose sub-dictionaries the parts read and write
/// in place), registers in the game's services what the parts ask for, and saves the file.
/// </summary>
public partial class GameModel : DisposableBase, IGlobalTalentOwner, ISavable
{
	/// <summary>
	/// Used three ways: the main hero type's name is the user's starting name, Prestige is given
	/// this hero's model, and MainHeroNameProvider gives only this hero the player's name.
	/// </summary>
	const string MainHeroId = "hero_takuto";

	/// <summary>
	/// Holds the loaded save; json.Root is the dictionary whose keyed sub-dictionaries are handed
	/// to the parts below.
	/// </summary>
	readonly PersistentJson json;
	/// <summary>
	/// Gathers the talent sources added in the constructor: the defaults, TalentContainer, then the
	/// monster, weapon and hero inventories as each is built; Talents exposes its combined list.
	/// </summary>
	readonly CompositeTalentOwner talents;

	public GameModel(string path, GameModelCreationContext context)
	{
		var services = context.GameServices;
		GameServices = services;
		Clock = context.Clock;
		HeroTypeProvider = context.HeroTypeProvider;
		MonsterTypeProvider = context.MonsterTypeProvider;
		WeaponTypeProvider = context.WeaponTypeProvider;
		EggTypeProvider = context.EggTypeProvider;
		AchievementTypeProvider = context.AchievementTypeProvider;
		PerkTypeProvider = context.PerkTypeProvider;
		EnemyTypeContainer = context.EnemyTypeContainer;
		UserApi = context.UserApi;
		EventApi = context.EventApi;
		DiamondPurchaseApiAndroid = context.DiamondPurchaseApiAndroid;

		json = new PersistentJson(path).AddTo(Disposables);
		// Loaded at once, before Root is read at the next line, because every part below takes its
		// sub-dictionary from that root during construction.
		json.LoadImmediate();
		var root = json.Root;

		// The ticker is registered first; the ticker scheduler wraps it and most parts below are
		// driven by one or the other.
		Ticker = new GameTicker().AddTo(Disposables);
		services.AddService(typeof(IGameTicker), Ticker);
		TickerScheduler = new TickerScheduler(Ticker).AddTo(Disposables);

		talents = new CompositeTalentOwner().AddTo(Disposables);
		TalentContainer = new TalentContainer().AddTo(Disposables);
		// The default talents are added before any inventory, so the composite holds them even
		// while the later sources are still unbuilt.
		talents.Add(DefaultTalentOwner.Default);
		talents.Add(TalentContainer);
		// The model registers itself as the global talent owner before the talent-bearing
		// inventories exist; their talents reach it later through the composite.
		services.AddService(typeof(IGlobalTalentOwner), this);
		RegisterAsItsInterfaces(services, new SkillContexts(this));
		RegisterAsItsInterfaces(services, new ConditionSources(this));

		MoneyInventory = new MoneyInventory(root.SetDefaultDicitonary("money")).AddTo(Disposables);
		services.AddService(typeof(GoldWallet), MoneyInventory.GoldWallet);
		services.AddService(typeof(DiamondWallet), MoneyInventory.DiamondWallet);
		services.AddService(typeof(ManaWallet), MoneyInventory.ManaWallet);
		services.AddService(typeof(TapMonster.RuneWallet), MoneyInventory.RuneWallet);

		Statistics = new Statistics(root.SetDefaultDicitonary("statistics")).AddTo(Disposables);
		services.AddService(typeof(Statistics), Statistics);
		Misc = new Misc(root.SetDefaultDicitonary("misc"), Statistics);
		StageProgress = new StageProgress(root.SetDefaultDicitonary("stage_progress")).AddTo(Disposables);
		services.AddService(typeof(StageProgress), StageProgress);
		StageStatus = new StageStatus(this).AddTo(Disposables);
		LoginStatus = new LoginStatus(root.SetDefaultDicitonary("login_status"), Clock).AddTo(Disposables);
		// Stored as a string under "offline"/"gold" and converted to BigInteger; a save without
		// that key starts at "0", which reads as zero.
		OfflineGold = root.SetDefaultDicitonary("offline").ToReactiveDictionary().ValueAsReactiveProperty("gold", "0")
			.SelectReactiveProperty<object, BigInteger>(MyValueConverterProvider.Default);
		// The user's default name is the main hero type's name; CreateUploadData is passed in so
		// the user model can get the save text on demand.
		User = new UserModel(UserApi, root.SetDefaultDicitonary("user"), HeroTypeProvider.Get(MainHeroId).Name, CreateUploadData).AddTo(Disposables);

		Enemy = new EnemyModel(root.SetDefaultDicitonary("enemy")).AddTo(Disposables);
		// Built on a fresh dictionary that is not part of the root, so this enemy's state is never
		// written to the save.
		var specialEnemy = new EnemyModel(new Dictionary<string, object>()).AddTo(Disposables);
		BattleTarget = new BattleTarget(root.SetDefaultDicitonary("battle_target"), Enemy, specialEnemy, EnemyTypeContainer).AddTo(Disposables);
		TapAttacker = new TapAttacker(BattleTarget, this, TickerScheduler).AddTo(Disposables);
		services.AddService(typeof(ITapAttacker), TapAttacker);
		// Created before the hero inventory exists; monsters and weapons take it in their
		// contexts, and it finds the inventory through heroInventory once that gets its value.
		HeroAliveness = new HeroAlivenessImpl(this);

		var monsterContext = new MonsterCreationContext { Ticks = Ticker, ManaWallet = MoneyInventory.ManaWallet, HeroAliveness = HeroAliveness };
		services.AddService(typeof(MonsterCreationContext), monsterContext);
		MonsterInventory = new MonsterInventory(root.SetDefaultDicitonary("monsters"), MonsterTypeProvider, monsterContext).AddTo(Disposables);
		services.AddService(typeof(MonsterInventory), MonsterInventory);
		talents.Add(MonsterInventory);
		var weaponContext = new TapMonster.WeaponCreationContext { Ticks = Ticker, RuneWallet = MoneyInventory.RuneWallet, HeroAliveness = HeroAliveness };
		WeaponInventory = new TapMonster.WeaponInventory(root.SetDefaultDicitonary("weapons"), WeaponTypeProvider, weaponContext).AddTo(Disposables);
		new TapMonster.WeaponInitializer(WeaponTypeProvider, WeaponInventory, weaponContext);
		talents.Add(WeaponInventory);
		EggInventory = new EggInventory(root.SetDefaultDicitonary("eggs"), EggTypeProvider).AddTo(Disposables);
		services.AddService(typeof(EggInventory), EggInventory);
		FairySkillContainer = new FairySkillContainer().AddTo(Disposables);
		services.AddService(typeof(FairySkillContainer), FairySkillContainer);
		var rewardConverter = new RewardConverter(services);
		services.AddService(typeof(RewardConverter), rewardConverter);
		// The converter is registered before the drop inbox is built, and both inboxes below share
		// it.
		DropInbox = new DropInbox(root.SetDefaultDicitonary("drop_inbox"), rewardConverter);
		services.AddService(typeof(DropInbox), DropInbox);

		HeroTalentServices = new HeroTalentServices(this).AddTo(Disposables);
		var heroContext = new HeroCreationContext
		{
			Ticks = Ticker,
			AttackScheduler = TickerScheduler,
			RegenerationScheduler = TickerScheduler,
			GoldWallet = MoneyInventory.GoldWallet,
			DiamondWallet = MoneyInventory.DiamondWallet,
			BattleTarget = BattleTarget,
			TalentServices = HeroTalentServices,
			GlobalTalentOwner = this,
			GameServices = services,
			CustomHeroNameProvider = new MainHeroNameProvider(User),
		};
		// context.DefaultHeroes is handed to the inventory along with the saved "heroes"
		// dictionary.
		HeroInventory = new HeroInventory(root.SetDefaultDicitonary("heroes"), HeroTypeProvider, heroContext, context.DefaultHeroes).AddTo(Disposables);
		// Setting this makes the inventory visible to HeroAlivenessImpl, whose IsAlive results
		// read false until this point.
		heroInventory.Value = HeroInventory;
		talents.Add(HeroInventory);

		var stageUpdater = new StageUpdater(StageProgress, StageStatus, Enemy).AddTo(Disposables);
		// The stage updater built just above is passed in here and kept alive only through
		// Disposables and this respawner.
		EnemyRespawner = new EnemyRespawner(root.SetDefaultDicitonary("enemy_respawner"), Enemy, EnemyTypeContainer, StageProgress, stageUpdater, this).AddTo(Disposables);
		BossAttacker = new BossAttacker(new BossAttackerCreationContext
		{
			Enemy = Enemy,
			StageProgress = StageProgress,
			HeroInventory = HeroInventory,
			Scheduler = TickerScheduler,
			TalentOwner = this,
			BossAI = new BossAI(this).AddTo(Disposables),
		}).AddTo(Disposables);
		// Needs BossAttacker, so it must come after it.
		ContinueModel = new ContinueModel(root.SetDefaultDicitonary("continue"), HeroInventory, MoneyInventory.DiamondWallet, StageProgress, BossAttacker).AddTo(Disposables);
		AchievementInventory = new AchievementInventory(root.SetDefaultDicitonary("achievements"), AchievementTypeProvider, services).AddTo(Disposables);
		achievementInventory.Value = AchievementInventory;
		TutorialInventory = new TutorialInventory(root.SetDefaultDicitonary("tutorials"), context.TutorialTypeProvider).AddTo(Disposables);
		PerkInventory = new PerkInventory(root.SetDefaultDicitonary("perks"), PerkTypeProvider,
			new PerkCreationContext { Ticks = Ticker, DiamondWallet = MoneyInventory.DiamondWallet, GameServices = services }).AddTo(Disposables);
		EventInventory = new TapMonster.EventInventory(root.SetDefaultDicitonary("events"), context.EventTypeProvider).AddTo(Disposables);
		TapSprint = new TapSprint(TapAttacker, BattleTarget, EventInventory, Ticker).AddTo(Disposables);
		EggHatchery = new EggHatchery(root.SetDefaultDicitonary("egg_hatchery"), EggInventory, MonsterInventory, MoneyInventory.ManaWallet,
			HeroAliveness, MonsterTypeProvider, User, Ticker).AddTo(Disposables);

		PrestigeInbox = new RewardInbox(root.SetDefaultDicitonary("prestige_inbox"), rewardConverter);
		// Indexes the hero inventory by MainHeroId, so the inventory must already hold the main
		// hero when this line runs.
		Prestige = new Prestige(PrestigeInbox, Ticker, services, HeroInventory.ItemsForIds[MainHeroId], this).AddTo(Disposables);
		GiftInbox = new RewardInbox(root.SetDefaultDicitonary("gift_inbox"), rewardConverter);
		Fairy = new Fairy(GiftInbox, HeroInventory, DropInbox, TickerScheduler, services).AddTo(Disposables);
		// Drives the drop inbox on the ticker scheduler with a ten-second span.
		DropCollector = new RewardCollector(DropInbox, TimeSpan.FromSeconds(10), TickerScheduler).AddTo(Disposables);
		WeaponGacha = new TapMonster.WeaponGacha(root.SetDefaultDicitonary("weapon_gacha"), WeaponInventory, weaponContext, WeaponTypeProvider,
			MoneyInventory.DiamondWallet, MoneyInventory.RuneWallet, this, User).AddTo(Disposables);
		// The model is given as Savable, so a save requested there runs SaveImmediate through
		// ISavable.Save.
		DiamondSynchronizer = new DiamondSynchronizer(root.SetDefaultDicitonary("diamond_synchronizer"), new DiamondSynchronizerCreationContext
		{
			User = User,
			DiamondWallet = MoneyInventory.DiamondWallet,
			UserApi = UserApi,
			DiamondConsumeApi = context.DiamondConsumeApi,
			Savable = this,
		}).AddTo(Disposables);
		DiamondConsumer = new DiamondConsumer(User, context.DiamondConsumeApi, DiamondSynchronizer).AddTo(Disposables);
		OfflineSimulator = new OfflineSimulator(this).AddTo(Disposables);
		BadgeModel = new BadgeModel(this).AddTo(Disposables);

		// These subscribe only after all the parts they read (TapAttacker, DropInbox,
		// StageProgress, the inventories) exist.
		CountStatistics();
		DropRewardsOfKilledEnemies();

		// Built last, after every other part and subscription is in place.
		Tutorial = new Tutorial(this).AddTo(Disposables);
	}

	public IServiceProvider GameServices { get; private set; }
	public IClock Clock { get; private set; }
	public IIdedObjectProvider<HeroType> HeroTypeProvider { get; private set; }
	public IIdedObjectProvider<MonsterType> MonsterTypeProvider { get; private set; }
	public IIdedObjectProvider<TapMonster.WeaponType> WeaponTypeProvider { get; private set; }
	public IIdedObjectProvider<EggType> EggTypeProvider { get; private set; }
	public IIdedObjectProvider<AchievementType> AchievementTypeProvider { get; private set; }
	public IIdedObjectProvider<PerkType> PerkTypeProvider { get; private set; }
	public EnemyTypeContainer EnemyTypeContainer { get; private set; }
	public IUserApi UserApi { get; private set; }
	public IEventApi EventApi { get; private set; }
	public IDiamondPurchaseApiAndroid DiamondPurchaseApiAndroid { get; private set; }

	public GameTicker Ticker { get; private set; }
	public TickerScheduler TickerScheduler { get; private set; }
	public TalentContainer TalentContainer { get; private set; }
	public MoneyInventory MoneyInventory { get; private set; }
	public Statistics Statistics { get; private set; }
	public Misc Misc { get; private set; }
	public StageProgress StageProgress { get; private set; }
	public StageStatus StageStatus { get; private set; }
	public LoginStatus LoginStatus { get; private set; }
	public IReactiveProperty<BigInteger> OfflineGold { get; private set; }
	public UserModel User { get; private set; }
	public EnemyModel Enemy { get; private set; }
	public BattleTarget BattleTarget { get; private set; }
	public TapAttacker TapAttacker { get; private set; }
	public IHeroAliveness HeroAliveness { get; private set; }
	public MonsterInventory MonsterInventory { get; private set; }
	public TapMonster.WeaponInventory WeaponInventory { get; private set; }
	public EggInventory EggInventory { get; private set; }
	public FairySkillContainer FairySkillContainer { get; private set; }
	public DropInbox DropInbox { get; private set; }
	public HeroTalentServices HeroTalentServices { get; private set; }
	public HeroInventory HeroInventory { get; private set; }
	public EnemyRespawner EnemyRespawner { get; private set; }
	public BossAttacker BossAttacker { get; private set; }
	public ContinueModel ContinueModel { get; private set; }
	public AchievementInventory AchievementInventory { get; private set; }
	public TutorialInventory TutorialInventory { get; private set; }
	public PerkInventory PerkInventory { get; private set; }
	public TapMonster.EventInventory EventInventory { get; private set; }
	public TapSprint TapSprint { get; private set; }
	public EggHatchery EggHatchery { get; private set; }
	public RewardInbox PrestigeInbox { get; private set; }
	public Prestige Prestige { get; private set; }
	public RewardInbox GiftInbox { get; private set; }
	public Fairy Fairy { get; private set; }
	public RewardCollector DropCollector { get; private set; }
	public TapMonster.WeaponGacha WeaponGacha { get; private set; }
	public DiamondSynchronizer DiamondSynchronizer { get; private set; }
	public DiamondConsumer DiamondConsumer { get; private set; }
	public OfflineSimulator OfflineSimulator { get; private set; }
	public BadgeModel BadgeModel { get; private set; }
	public Tutorial Tutorial { get; private set; }

	public IReadOnlyReactiveCollection<ITalent> Talents { get { return talents.Talents; } }

	/// <summary>Fires before each save serializes the game.</summary>
	public IObservable<Unit> ObserveSaving()
	{
		return json.ObserveSaving();
	}

	public void Save(IScheduler scheduler)
	{
		// Passes the scheduler to PersistentJson; SaveImmediate below is the path that is needed
		// when the file must be written before continuing.
		json.Save(scheduler);
	}

	public void SaveImmediate()
	{
		json.SaveImmediate();
	}

	/// <summary>
	/// The explicit ISavable entry point used by parts such as DiamondSynchronizer; it writes right
	/// away.
	/// </summary>
	void ISavable.Save()
	{
		SaveImmediate();
	}

	/// <summary>The takeover upload: the save file's text (the server hands it back in Base64, which the splash writes as the file).</summary>
	string CreateUploadData()
	{
		// Saves first so the text read back from json.Path holds the current state, not the last
		// saved one.
		SaveImmediate();
		return File.ReadAllText(json.Path);
	}

	/// <summary>Statistics counts what the parts publish and what they reach.</summary>
	void CountStatistics()
	{
		var broker = MessageBroker.Default;
		broker.Receive<EnemyDeathEvent>().Subscribe(e =>
		{
			// Every death message is counted, including those whose enemy or spawn info is null.
			Statistics.EnemyKillCount.Value++;
			var info = e.Enemy == null ? null : e.Enemy.SpawnInfo.Value;
			// Any spawn tag beginning with "boss" also counts as a boss kill.
			if (info != null && info.Tag.StartsWith("boss")) Statistics.BossKillCount.Value++;
		}).AddTo(Disposables);
		broker.Receive<GoldIncreaseEvent>().Subscribe(e => Statistics.TotalGold.Value += e.Amount).AddTo(Disposables);
		broker.Receive<HeroLevelUpEvent>().Subscribe(e => Statistics.TotalHeroLevelUp.Value += e.LevelUpCount).AddTo(Disposables);
		broker.Receive<MonsterLevelUpEvent>().Subscribe(e => Statistics.TotalMonsterLevelUp.Value += e.LevelUpCount).AddTo(Disposables);
		broker.Receive<FairyGiftEvent>().Subscribe(_ => Statistics.FairyGiftCount.Value++).AddTo(Disposables);
		broker.Receive<HeroPowerActivateEvent>().Subscribe(_ => Statistics.FirstSkill.Value = true).AddTo(Disposables);
		broker.Receive<PrestigeSuccessEvent>().Subscribe(_ => Statistics.PrestigeCount.Value++).AddTo(Disposables);
		TapAttacker.ObserveAttack().Subscribe(_ => Statistics.TapCount.Value++).AddTo(Disposables);
		DropInbox.Rewards.ObserveAdd().Where(e => e.Value is Rewards.Egg).Subscribe(_ => Statistics.FirstEgg.Value = true).AddTo(Disposables);
		// Only a round above the recorded maximum passes the filter, so MaxRound never goes down
		// when the round falls back.
		StageProgress.Round.Where(x => x > Statistics.MaxRound.Value).Subscribe(x => Statistics.MaxRound.Value = x).AddTo(Disposables);
		MonsterInventory.Items.ObserveCountChanged(true).Where(x => x > Statistics.MaxMonsterCount.Value)
			.Subscribe(x => Statistics.MaxMonsterCount.Value = x).AddTo(Disposables);
		// As with MaxRound, only a higher party DPS replaces the stored value.
		HeroInventory.PartyDps.Where(x => x > Statistics.MaxDps.Value).Subscribe(x => Statistics.MaxDps.Value = x).AddTo(Disposables);
	}

	/// <summary>A killed enemy drops its gold by its kind, and an egg by the egg drop chance talents, into the drop inbox.</summary>
	void DropRewardsOfKilledEnemies()
	{
		// Only deaths of the model's own Enemy with spawn info drop rewards; the unsaved special
		// enemy never does.
		MessageBroker.Default.Receive<EnemyDeathEvent>().Where(e => e.Enemy == Enemy && e.Enemy.SpawnInfo.Value != null).Subscribe(e =>
		{
			var tag = e.Enemy.SpawnInfo.Value.Tag;
			// A tag beginning with "boss" pays the boss gold for the current round, exactly
			// "treasure" pays treasure gold, and any other tag pays ordinary gold.
			var gold = tag.StartsWith("boss") ? StageProgress.GetBossGold(StageProgress.Round.Value, this)
				: tag == "treasure" ? StageProgress.GetTreasureGold(this)
				: StageProgress.GetZakoGold(this);
			DropInbox.Add(new Rewards.Gold(new Gold(gold), "ENEMY", MoneyInventory.GoldWallet));

			var eggTypes = EggTypeProvider.AllObjects().ToArray();
			// The summed IncreaseEggDropChance talents act as a percent: with a total of 5,
			// Random.value * 100 falls below 5 about one time in twenty; with a total of 0 no egg
			// drops, and with no egg types none is rolled.
			if (eggTypes.Length > 0 && Random.value * 100 < this.SumTalentsOfDouble<Talents.IncreaseEggDropChance>())
			{
				// Random.Range with int bounds excludes the upper bound, so the index is always in
				// 0..Length-1 and each egg type is equally likely.
				DropInbox.Add(new Rewards.Egg(EggInventory, eggTypes[Random.Range(0, eggTypes.Length)]));
			}
		}).AddTo(Disposables);
	}

	/// <summary>Whether an owned hero is alive; false for a hero not owned.</summary>
	class HeroAlivenessImpl : IHeroAliveness
	{
		readonly GameModel parent;

		public HeroAlivenessImpl(GameModel parent)
		{
			this.parent = parent;
		}

		public IReadOnlyReactiveProperty<bool> IsAlive(string heroId)
		{
			// Waits for the hero inventory, follows the hero with this id, and switches to that
			// hero's IsAlive stream; while the hero is absent the value is false, and the property
			// starts at false before anything arrives.
			return WhenBuilt(parent.heroInventory)
				.SelectMany(inventory => inventory.GetAsReactiveProperty(heroId))
				.Select(hero => hero == null ? Observable.Return(false) : (IObservable<bool>)hero.IsAlive)
				.Switch()
				.ToReadOnlyReactiveProperty(false);
		}
	}

	/// <summary>The main hero bears the player's name.</summary>
	class MainHeroNameProvider : ICustomHeroNameProvider
	{
		readonly UserModel user;

		public MainHeroNameProvider(UserModel user)
		{
			this.user = user;
		}

		public IReadOnlyReactiveProperty<string> GetName(HeroModel hero)
		{
			// Every hero other than the main hero gets null from here.
			return hero.ItemType.Id == MainHeroId ? user.UserName : null;
		}
	}
}
