/*
 * Models one hero as a saved inventory item whose state lives in the Source dictionary and whose
 * derived values are UniRx reactive properties. The constructor checks the creation context, then
 * Initialize wires everything in order: talents and name, the saved level and its grade, saved
 * health, costs and damage read from a per-level CSV table and adjusted by global talents,
 * level-up and first-aid commands, the hero power, respawn timing, attack cooldown, the attack
 * streams and regeneration. Later steps read properties built by earlier ones, so the order in
 * Initialize matters. Subscriptions are added to Disposables, so disposing the model stops its
 * timers, commands and talent tracking together.
 */
using ScottGarland;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class HeroModel : InventoryItem<HeroType>, IServiceProvider, ILevelOwner, ITalentOwner
{
    /// <summary>
    /// Turns a saved dictionary into a HeroModel and back. ConvertBack returns the same Source
    /// dictionary the model writes level, health and cooldowns into, so saving needs no separate
    /// serialization step.
    /// </summary>
    public class Converter : IValueConverter<object, HeroModel>
    {
        IIdedObjectProvider<HeroType> heroTypeProvider;
        HeroCreationContext context;

        public Converter(IIdedObjectProvider<HeroType> heroTypeProvider, HeroCreationContext context)
        {
            this.heroTypeProvider = heroTypeProvider;
            this.context = context;
        }

        public HeroModel Convert(object value)
        {
            var dictionary = (Dictionary<string, object>)value;
            // The "id" entry selects the HeroType, and the whole dictionary then becomes the
            // model's Source, so any other saved keys are kept.
            var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dictionary["id"]);

            return new HeroModel(heroTypeProvider.Get(id), context, dictionary);
        }

        public object ConvertBack(HeroModel value)
        {
            return value.Source;
        }
    }

    /// <summary>
    /// Produces the timed attack trigger for heroes other than hero_takuto. Each new attackCooldown
    /// value starts a fresh coroutine, and Switch drops the previous one, so a talent change takes
    /// effect at once rather than after the old interval ends.
    /// </summary>
    class Attacker : DisposableBase
    {
        Subject<Unit> trigger;

        public Attacker(HeroModel parent)
        {
            trigger = new Subject<Unit>().AddTo(Disposables);

            parent.attackCooldown.Select(cd => Observable.FromCoroutine<Unit>(observer => AttackTriggerCoroutine(observer, GetCooldown(cd), parent.context.AttackScheduler)))
                .Switch()
                .Subscribe(_ =>
                {
                    // Ticks are swallowed while the hero or the battle target is dead. The timer
                    // keeps running, so attacks resume on the next tick after both are alive
                    // again.
                    if (parent.isAlive.Value && parent.context.BattleTarget.IsAlive.Value)
                    {
                        trigger.OnNext(Unit.Default);
                    }
                })
                .AddTo(Disposables);
        }

        public IObservable<Unit> AttackTrigger()
        {
            return trigger;
        }

        /// <summary>
        /// Waits for each delay in the sequence on the given scheduler and emits once after each.
        /// The sequence from GetCooldown never ends, so the coroutine runs until Switch or disposal
        /// cancels it.
        /// </summary>
        static IEnumerator AttackTriggerCoroutine(IObserver<Unit> observer, IEnumerable<TimeSpan> cooldown, IScheduler scheduler)
        {
            foreach (var cd in cooldown)
            {
                yield return Observable.Timer(cd, scheduler).ToYieldInstruction();
                observer.OnNext(Unit.Default);
            }
        }

        static IEnumerable<TimeSpan> GetCooldown(TimeSpan cooldown)
        {
            // The first wait is a random fraction of the cooldown, which spreads heroes' first
            // attacks apart; for example, 2 s times 0.3 gives 0.6 s. After that, the full cooldown
            // repeats forever.
            yield return new TimeSpan((long)(cooldown.Ticks * UnityEngine.Random.value));

            while (true)
            {
                yield return cooldown;
            }
        }
    }

    /// <summary>
    /// Heals a living hero once every REGENERATION_COOLDOWN (10 seconds) on the context's
    /// regeneration scheduler.
    /// </summary>
    class Regenerator : DisposableBase
    {
        public Regenerator(HeroModel parent)
        {
            // Starts from a base of 100, raises it by the all-hero and this-hero regeneration
            // talent percentages, then scales by 0.01, so with no talents the 100 becomes 1 health
            // per tick.
            var regenAmount = LevelForGradeC.ToConstantProperty()
                .AddTalentsAsPercent<Talents.IncreaseAllHeroRegeneration>(parent.Context.GlobalTalentOwner)
                .AddTalentsAsPercent<Talents.IncreaseHeroRegeneration>(parent.Context.GlobalTalentOwner, x => x.HeroId == parent.ItemType.Id)
                .Select(x => ((BigInteger)x).Multiply(0.01))
                .ToReadOnlyReactivePropertySafe()
                .AddTo(Disposables);

            Observable.Interval(new TimeSpan(REGENERATION_COOLDOWN), parent.context.RegenerationScheduler)
                .Subscribe(_ =>
                {
                    if (parent.isAlive.Value)
                    {
                        // Passes REGENERATION_MAX_HEALTH (1000) rather than MAX_HEALTH (2000) as
                        // the second argument to AddToCurrent.
                        parent.Health.AddToCurrent(regenAmount.Value, REGENERATION_MAX_HEALTH);
                    }
                })
                .AddTo(Disposables);
        }
    }

    public const int MAX_LEVEL = 2000;
    public const int MAX_HEALTH = 2000;
    public const int REGENERATION_MAX_HEALTH = 1000;

    /// <summary>
    /// Grade values double as indices into gradeStrings, so GradeD through GradeS must stay 0
    /// through 4, in the same order as "D" through "S".
    /// </summary>
    public const int GradeD = 0;
    public const int GradeC = 1;
    public const int GradeB = 2;
    public const int GradeA = 3;
    public const int GradeS = 4;

    /// <summary>
    /// The minimum level for each grade, checked from the highest grade down in GradeForLevel.
    /// </summary>
    public const int LevelForGradeD = 1;
    public const int LevelForGradeC = 100;
    public const int LevelForGradeB = 250;
    public const int LevelForGradeA = 500;
    public const int LevelForGradeS = 1000;

    public const int REGENERATION_AMOUNT = 1;
    /// <summary>
    /// 10 seconds expressed in ticks, used for Regenerator's interval.
    /// </summary>
    public const long REGENERATION_COOLDOWN = 10 * TimeSpan.TicksPerSecond;

    readonly static string[] gradeStrings = new string[] { "D", "C", "B", "A", "S" };

    HeroCreationContext context;
    IReadOnlyReactiveProperty<string> name;
    LevelContainer levelContainer;
    ReadOnlyReactiveProperty<int> grade;
    ReadOnlyReactiveProperty<string> gradeString;
    IHealth health;
    ReadOnlyReactiveProperty<bool> isAlive;
    /// <summary>
    /// Raw table values for the current level, before cost-reduction talents. They are written by
    /// the Level subscription in Initialize and read through the levelUpCost properties.
    /// </summary>
    ReactiveProperty<BigInteger> rawLevelUpCost;
    ReactiveProperty<BigInteger> rawLevelUpCostByTen;
    ReactiveProperty<BigInteger> rawLevelUpCostByHundred;
    ReadOnlyReactiveProperty<Gold> levelUpCost;
    ReadOnlyReactiveProperty<Gold> levelUpCostByTen;
    ReadOnlyReactiveProperty<Gold> levelUpCostByHundred;
    ReadOnlyReactiveProperty<HeroLevelUpState> levelUpState;
    ReadOnlyReactiveProperty<HeroLevelUpState> levelUpByTenState;
    ReadOnlyReactiveProperty<HeroLevelUpState> levelUpByHundredState;
    ReactiveCommand levelUpCommand;
    ReactiveCommand levelUpByTenCommand;
    ReactiveCommand levelUpByHundredCommand;
    ReadOnlyReactiveProperty<Diamond> firstAidCost;
    ReadOnlyReactiveProperty<HeroFirstAidState> firstAidState;
    ReactiveCommand firstAidCommand;
    ReactiveProperty<BigInteger> rawDps;
    ReadOnlyReactiveProperty<BigInteger> dps;
    ReadOnlyReactiveProperty<BigInteger> damage;
    IReadOnlyReactiveProperty<BigInteger> damageForCurrentEnemy;
    IReadOnlyReactiveProperty<TimeSpan> attackCooldown;
    IReactiveProperty<TimeSpan> heroPowerCooldown;
    IHeroPower heroPower;
    IReactiveProperty<TimeSpan> respawnCooldown;
    CountdownTickTimer respawnTimer;
    TalentContainer talentContainer;
    /// <summary>
    /// attack reports that a hit landed, and attackTrigger reports that it is time to attack. For
    /// hero_takuto both are the tap attacker's stream. For other heroes, attack fires from Attack()
    /// and attackTrigger fires from Attacker.
    /// </summary>
    IObservable<Unit> attack;
    IObservable<Unit> attackTrigger;
    Subject<Unit> attackSubject;
    Subject<Unit> firstAidSubject;
    /// <summary>
    /// Holds the one pending respawn subscription; replacing its Disposable or setting it to null
    /// cancels the previous one.
    /// </summary>
    SerialDisposable respawnDisposable;

    /// <summary>
    /// A new hero starts from a dictionary holding only the id, so level, health and cooldowns take
    /// their defaults in Initialize.
    /// </summary>
    public HeroModel(HeroType heroType, HeroCreationContext context) : this(heroType, context, DefaultSource(heroType.Id))
    {
    }

    public HeroModel(HeroType heroType, HeroCreationContext context, Dictionary<string, object> source) : base(heroType, source)
    {
        // Each dependency Initialize reads is checked first, so a missing one fails here with its
        // name instead of deep inside a subscription. CustomHeroNameProvider is optional and is
        // not checked.
        if (context.Ticks == null)
        {
            throw new ArgumentNullException("context.Ticks");
        }
        if (context.AttackScheduler == null)
        {
            throw new ArgumentNullException("context.AttackScheduler");
        }
        if (context.RegenerationScheduler == null)
        {
            throw new ArgumentNullException("context.RegenerationScheduler");
        }
        if (context.GoldWallet == null)
        {
            throw new ArgumentNullException("context.GoldWallet");
        }
        if (context.DiamondWallet == null)
        {
            throw new ArgumentNullException("context.DiamondWallet");
        }
        if (context.BattleTarget == null)
        {
            throw new ArgumentNullException("context.BattleTarget");
        }
        if (context.TalentServices == null)
        {
            throw new ArgumentNullException("context.TalentServices");
        }
        if (context.GlobalTalentOwner == null)
        {
            throw new ArgumentNullException("context.GlobalTalentOwner");
        }
        if (context.GameServices == null)
        {
            throw new ArgumentNullException("context.GameServices");
        }

        // Must be set before Initialize, which reads context throughout.
        this.context = context;

        Initialize();
    }

    public HeroCreationContext Context
    {
        get { return context; }
    }

    public IReadOnlyReactiveProperty<string> Name
    {
        get { return name; }
    }

    /// <summary>
    /// Writable here so callers can set the level directly; the ILevelOwner view below exposes the
    /// same property read-only.
    /// </summary>
    public IReactiveProperty<int> Level
    {
        get { return levelContainer.Level; }
    }

    IReadOnlyReactiveProperty<int> ILevelOwner.Level
    {
        get { return levelContainer.Level; }
    }

    public IReadOnlyReactiveProperty<int> Grade
    {
        get { return grade; }
    }

    public IReadOnlyReactiveProperty<string> GradeString
    {
        get { return gradeString; }
    }

    public IHealth Health
    {
        get { return health; }
    }

    public IReadOnlyReactiveProperty<bool> IsAlive
    {
        get { return isAlive; }
    }

    public IReadOnlyReactiveProperty<Gold> LevelUpCost
    {
        get { return levelUpCost; }
    }

    public IReadOnlyReactiveProperty<Gold> LevelUpCostByTen
    {
        get { return levelUpCostByTen; }
    }

    public IReadOnlyReactiveProperty<Gold> LevelUpCostByHundred
    {
        get { return levelUpCostByHundred; }
    }

    public IReadOnlyReactiveProperty<HeroLevelUpState> LevelUpState
    {
        get { return levelUpState; }
    }

    public IReadOnlyReactiveProperty<HeroLevelUpState> LevelUpByTenState
    {
        get { return levelUpByTenState; }
    }

    public IReadOnlyReactiveProperty<HeroLevelUpState> LevelUpByHundredState
    {
        get { return levelUpByHundredState; }
    }

    public ReactiveCommand LevelUpCommand
    {
        get { return levelUpCommand; }
    }

    public ReactiveCommand LevelUpByTenCommand
    {
        get { return levelUpByTenCommand; }
    }

    public ReactiveCommand LevelUpByHundredCommand
    {
        get { return levelUpByHundredCommand; }
    }

    public IReadOnlyReactiveProperty<Diamond> FirstAidCost
    {
        get { return firstAidCost; }
    }

    public IReadOnlyReactiveProperty<HeroFirstAidState> FirstAidState
    {
        get { return firstAidState; }
    }

    public ReactiveCommand FirstAidCommand
    {
        get { return firstAidCommand; }
    }

    public IReadOnlyReactiveProperty<BigInteger> Dps
    {
        get { return dps; }
    }

    public IReadOnlyReactiveProperty<BigInteger> Damage
    {
        get { return damage; }
    }

    public IReadOnlyReactiveProperty<TimeSpan> AttackCooldown
    {
        get { return attackCooldown; }
    }

    public IHeroPower HeroPower
    {
        get { return heroPower; }
    }

    public IReadOnlyReactiveCollection<ITalent> Talents
    {
        get { return talentContainer.Talents; }
    }

    public IReactiveProperty<TimeSpan> RespawnCooldownRemaining
    {
        get { return respawnTimer.TimeRemaining; }
    }

    public IObservable<Unit> AttackTrigger
    {
        get { return attackTrigger; }
    }

    /// <summary>
    /// Indexes gradeStrings by GradeForLevel; for example, level 300 gives grade 2 and the string
    /// "B".
    /// </summary>
    public static string GradeStringForLevel(int level)
    {
        return gradeStrings[GradeForLevel(level)];
    }

    /// <summary>
    /// Returns the highest grade whose threshold the level reaches: 99 gives GradeD, 100 gives
    /// GradeC, and 1000 or more gives GradeS. Levels below 1 give -1.
    /// </summary>
    public static int GradeForLevel(int level)
    {
        if (level >= LevelForGradeS)
        {
            return GradeS;
        }
        if (level >= LevelForGradeA)
        {
            return GradeA;
        }
        if (level >= LevelForGradeB)
        {
            return GradeB;
        }
        if (level >= LevelForGradeC)
        {
            return GradeC;
        }
        if (level >= LevelForGradeD)
        {
            return GradeD;
        }
        return -1;
    }

    public IObservable<Unit> ObserveAttack()
    {
        return attack;
    }

    public IObservable<Unit> ObserveFirstAid()
    {
        // Created on first request, so no subject exists until someone observes first aid; the
        // first-aid command only publishes when the subject exists.
        return firstAidSubject ?? (firstAidSubject = new Subject<Unit>().AddTo(Disposables));
    }

    public void Attack()
    {
        if (ItemType.Id == "hero_takuto")
        {
            // no-op
            return;
        }

        // Damage per hit comes from damageForCurrentEnemy, which the battle target derives from
        // damage and talents. Observers of ObserveAttack are notified only after the target's
        // health has been reduced.
        context.BattleTarget.Health.AddToCurrent(-damageForCurrentEnemy.Value);
        if (attackSubject != null)
        {
            attackSubject.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// Serves only ILevelOwner, returning this hero; any other type gives null.
    /// </summary>
    public object GetService(Type type)
    {
        if (type == typeof(ILevelOwner))
        {
            return this;
        }

        return null;
    }

    /// <summary>
    /// Minimal save data: just the "id" key that the Converter reads back.
    /// </summary>
    static Dictionary<string, object> DefaultSource(string id)
    {
        var defaultSource = new Dictionary<string, object>();
        defaultSource.Add("id", id);
        return defaultSource;
    }

    /// <summary>
    /// Maps each of the seven known hero ids to its power, passing the saved remaining cooldown so
    /// a power that was cooling down resumes where it left off. Any other id throws.
    /// </summary>
    static IHeroPower CreateHeroPower(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        switch (hero.ItemType.Id)
        {
            case "hero_takuto": return HeroPowers.Enryuzan(hero, initialCooldownRemaining);
            case "hero_mary": return HeroPowers.GlareBloom(hero, initialCooldownRemaining);
            case "hero_josef": return HeroPowers.DeadlyChop(hero, initialCooldownRemaining);
            case "hero_sylvia": return HeroPowers.CureEtoile(hero, initialCooldownRemaining);
            case "hero_phynn": return HeroPowers.SongOfSpirits(hero, initialCooldownRemaining);
            case "hero_ken": return HeroPowers.RagingPower(hero, initialCooldownRemaining);
            case "hero_yaito": return HeroPowers.GoldSteel(hero, initialCooldownRemaining);
        }

        throw new InvalidOperationException();
    }

    void Initialize()
    {
        //
        // talent
        //
        talentContainer = new TalentContainer().AddTo(Disposables);
        if (context.CustomHeroNameProvider != null)
        {
            // The provider may return null for this hero, in which case the type's fixed name is
            // used.
            name = context.CustomHeroNameProvider.GetName(this) ?? ItemType.Name.ToConstantProperty();
        }
        else
        {
            name = ItemType.Name.ToConstantProperty();
        }

        //
        // level
        //
        levelContainer = new LevelContainer(Source, "level", 0, MAX_LEVEL, 1).AddTo(Disposables);
        // Grade and grade string emit only when they change, so going from level 150 to 160
        // produces no new value, while crossing 250 does.
        grade = levelContainer.Level
            .Select(x => GradeForLevel(x))
            .DistinctUntilChanged()
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
        gradeString = levelContainer.Level
            .Select(x => GradeStringForLevel(x))
            .DistinctUntilChanged()
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);

        //
        // health
        //
        {
            var healthMax = new BigInteger(MAX_HEALTH).ToConstantProperty();
            // Current health is saved under "health" as a string, defaulting to "1000", and
            // converted to and from BigInteger. Max health is fixed at MAX_HEALTH.
            var healthCurrent = Source.ValueAsReactiveProperty("health", () => 1000.ToString())
                .SelectReactiveProperty<object, BigInteger>(MyValueConverterProvider.Default);
            health = global::Health.Create(healthCurrent, healthMax);

            // isAlive follows health and drives attacking, regeneration, first aid and respawn
            // below.
            isAlive = health.IsAlive().AddTo(Disposables);
        }

        //
        // status
        //
        rawLevelUpCost = new ReactiveProperty<BigInteger>(BigIntegerConstants.Zero).AddTo(Disposables);
        rawLevelUpCostByTen = new ReactiveProperty<BigInteger>(BigIntegerConstants.Zero).AddTo(Disposables);
        rawLevelUpCostByHundred = new ReactiveProperty<BigInteger>(BigIntegerConstants.Zero).AddTo(Disposables);
        // Each cost is the raw table cost minus the all-hero cost-reduction talent percentage,
        // wrapped as Gold. The raw properties start at zero until the Level subscription fills
        // them.
        levelUpCost = rawLevelUpCost
            .SubstractTalentsAsPercent<Talents.DecreaseAllHeroCost>(context.GlobalTalentOwner, 1)
            .Select(x => new Gold(x))
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
        levelUpCostByTen = rawLevelUpCostByTen
            .SubstractTalentsAsPercent<Talents.DecreaseAllHeroCost>(context.GlobalTalentOwner, 1)
            .Select(x => new Gold(x))
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
        levelUpCostByHundred = rawLevelUpCostByHundred
            .SubstractTalentsAsPercent<Talents.DecreaseAllHeroCost>(context.GlobalTalentOwner, 1)
            .Select(x => new Gold(x))
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);

        rawDps = new ReactiveProperty<BigInteger>(BigIntegerConstants.Zero).AddTo(Disposables);
        // Only hero_takuto also gets a flat main-hero damage bonus, applied before the party-wide
        // and per-hero percentage bonuses.
        if (ItemType.Id == "hero_takuto")
        {
            dps = rawDps.AddTalents<Talents.IncreaseMainHeroDamageAdd>(context.GlobalTalentOwner)
                .AddTalentsAsPercent<Talents.IncreaseAllDamageParty, Talents.IncreaseAllDamageOtomo>(context.GlobalTalentOwner)
                .AddTalentsAsPercent<Talents.IncreaseHeroDamage>(context.GlobalTalentOwner, x => x.HeroId == ItemType.Id)
                .AddTo(Disposables);
        }
        else
        {
            dps = rawDps
                .AddTalentsAsPercent<Talents.IncreaseAllDamageParty, Talents.IncreaseAllDamageOtomo>(context.GlobalTalentOwner)
                .AddTalentsAsPercent<Talents.IncreaseHeroDamage>(context.GlobalTalentOwner, x => x.HeroId == ItemType.Id)
                .AddTo(Disposables);
        }
        // Damage per hit is DPS times the hero type's base attack cooldown in seconds; for
        // example, 50 DPS with a 2 s cooldown gives 100. The talent-shortened attackCooldown is
        // not used here.
        damage = dps.Select(x => x.Multiply(ItemType.AttackCooldown.TotalSeconds))
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
        damageForCurrentEnemy = context.BattleTarget.GetDamageToCurrentEnemy(ItemType.Id, damage, context.GlobalTalentOwner)
            .AddTo(Disposables);

        {
            // The hero type names a CSV file in streaming assets whose rows after the header line
            // are levels 1, 2 and onward, in order.
            var tableCsv = (string)ItemType.UserInfo["table"];
            // Runs on subscription and on every level change, so the raw costs and DPS always
            // match the current level.
            Level.Subscribe(level =>
            {
                // Levels above MAX_LEVEL read the last row; for example, level 2010 uses row index
                // 1999.
                if (level > MAX_LEVEL)
                {
                    level = MAX_LEVEL;
                }

                var rowIndex = level - 1;
                // Skip(1) drops the header line. Columns 1 to 3 are the costs for 1, 10 and 100
                // levels, and column 4 is DPS; each is passed through ExpNotationHelper.Normalize
                // before parsing into a BigInteger.
                var line = StreamingAssetsReader.ReadLines(tableCsv)
                    .Skip(1)
                    .ElementAt(rowIndex)
                    .Split(',');

                // level = line[0]
                rawLevelUpCost.Value = new BigInteger(ExpNotationHelper.Normalize(line[1]));
                rawLevelUpCostByTen.Value = new BigInteger(ExpNotationHelper.Normalize(line[2]));
                rawLevelUpCostByHundred.Value = new BigInteger(ExpNotationHelper.Normalize(line[3]));
                // damage_per_sec = line[4]
                rawDps.Value = new BigInteger(ExpNotationHelper.Normalize(line[4]));
            })
            .AddTo(Disposables);
        }

        // 
        // commnads
        //
        CreateLevelUpCommand(levelUpCost, 1, out levelUpState, out levelUpCommand).AddTo(Disposables);
        CreateLevelUpCommand(levelUpCostByTen, 10, out levelUpByTenState, out levelUpByTenCommand).AddTo(Disposables);
        // LevelForGradeC is 100, so the third command adds 100 levels for the by-hundred cost.
        CreateLevelUpCommand(levelUpCostByHundred, LevelForGradeC, out levelUpByHundredState, out levelUpByHundredCommand).AddTo(Disposables);

        // The remaining hero-power cooldown is saved as a TimeSpan string, defaulting to zero. The
        // power starts from the saved value, and every change is written back so the cooldown
        // survives a reload.
        heroPowerCooldown = Source.ValueAsReactiveProperty("hero_power_cooldown", "0:0:0")
            .SelectReactiveProperty<object, TimeSpan>(MyValueConverterProvider.Default);
        heroPower = CreateHeroPower(this, heroPowerCooldown.Value).AddTo(Disposables);
        heroPower.Slot.CooldownRemaining.Subscribe(x => heroPowerCooldown.Value = x).AddTo(Disposables);

        // The saved remaining respawn time, kept in step with respawnTimer further down.
        respawnCooldown = Source.ValueAsReactiveProperty("respawn_cooldown", "0:0:0")
            .SelectReactiveProperty<object, TimeSpan>(MyValueConverterProvider.Default);

        {
            // The timer counts down the remaining respawn time on context.Ticks. First aid costs
            // one diamond per started six minutes: 60 minutes costs 10, 7 minutes costs 2, and
            // zero remaining costs 0.
            respawnTimer = new CountdownTickTimer(context.Ticks).AddTo(Disposables);

            // Diamond spent per 6 minutes
            firstAidCost = respawnTimer.TimeRemaining
                .Select(time => Diamond.CreateVirtualDiamonds(Math.Max(0, (int)(Math.Ceiling(time.TotalMinutes / 6)))))
                .ToReadOnlyReactivePropertySafe()
                .AddTo(Disposables);

            var canSpend = context.DiamondWallet.CanSpendReactive(firstAidCost).AddTo(Disposables);
            // A living hero never offers first aid; a dead one offers it only while the diamond
            // wallet can cover the current cost.
            firstAidState = isAlive.CombineLatest(canSpend, (alive, buyable) =>
            {
                return alive ? HeroFirstAidState.HeroAlive : (buyable ? HeroFirstAidState.Available : HeroFirstAidState.NotEnoughDiamonds);
            })
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
            // The command can execute only in the Available state.
            firstAidCommand = firstAidState.Select(state => state == HeroFirstAidState.Available)
                .ToReactiveCommand()
                .AddTo(Disposables);
            firstAidCommand.Subscribe(_ =>
            {
                // Spend can still return false, and only a successful spend revives the hero and
                // notifies first-aid observers.
                bool success = context.DiamondWallet.Spend(firstAidCost.Value);
                if (success)
                {
                    Revive();

                    if (firstAidSubject != null)
                    {
                        firstAidSubject.OnNext(Unit.Default);
                    }
                }
            })
            .AddTo(Disposables);
        }

        respawnDisposable = new SerialDisposable().AddTo(Disposables);
        // At load, a dead hero whose saved respawn time has already run out is revived
        // immediately; otherwise the countdown resumes from the saved remainder.
        if (!isAlive.Value)
        {
            if (respawnCooldown.Value <= TimeSpan.Zero)
            {
                Revive();
            }
            else
            {
                ScheduleRespawn(respawnCooldown.Value);
            }
        }

        // Skips the current value so that loading a dead hero does not restart the full respawn
        // wait. Only later changes in alive state schedule or cancel a respawn.
        isAlive.SkipLatestValueOnSubscribe()
            .Subscribe(alive =>
            {
                if (!alive)
                {
                    // The base respawn time is one hour, reduced by the all-hero and this-hero
                    // respawn-time talent percentages.
                    var time = TimeSpan.FromHours(1)
                        .SubstractTalentsAsPercent<Talents.DecreaseAllHeroRespawnTime>(context.GlobalTalentOwner, 1)
                        .SubstractTalentsAsPercent<Talents.DecreaseHeroRespawnTime>(context.GlobalTalentOwner, 1, x => x.HeroId == ItemType.Id);

                    ScheduleRespawn(time);
                }
                else
                {
                    // Revival by any means, including first aid, resets the countdown.
                    respawnTimer.Reset();
                }
            })
            .AddTo(Disposables);
        // Mirrors the countdown into the saved respawn_cooldown so the remaining time is stored.
        respawnTimer.TimeRemaining.SubscribeToProperty(respawnCooldown).AddTo(Disposables);

        //
        // attack cooldown
        //
        attackCooldown = context.TalentServices.AttackSpeedIncrease
            .AddTalents<Talents.IncreaseHeroAttackSpeed>(context.GlobalTalentOwner, x => x.HeroId == ItemType.Id)
            .Select(x =>
            {
                var aspd = (100 + x) * 0.01; // aspd == 1.1 means 110% == 10% faster
                // The base cooldown is divided by the speed factor; for example, a 2 s cooldown
                // with +10% gives about 1.82 s.
                return new TimeSpan((long)(ItemType.AttackCooldown.Ticks / aspd));
            })
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);

        // talents
        if (ItemType.Id == "hero_takuto")
        {
            // hero_takuto's damage feeds a tap-damage talent, and its attacks are the player's
            // taps from the ITapAttacker game service.
            talentContainer.Talents.Add(new Talents.TapDamage(damage));
            // Defer delays the service lookup until someone subscribes, so the lookup happens at
            // subscription time rather than during construction.
            attack = Observable.Defer(() =>
            {
                var tapAttacker = (ITapAttacker)context.GameServices.GetService(typeof(ITapAttacker));
                return tapAttacker.ObserveAttack().AsUnitObservable();
            });
            attackTrigger = attack;
        }
        else
        {
            // Other heroes attack on the timed trigger from Attacker. Their attack stream fires
            // only when Attack() is called and reaches attackSubject.
            var attacker = new Attacker(this).AddTo(Disposables);

            attackSubject = new Subject<Unit>();
            attack = attackSubject;
            attackTrigger = attacker.AttackTrigger();
        }

        // Regenerator reads isAlive, Health and Context, so it is created after all of them exist.
        new Regenerator(this).AddTo(Disposables);
    }

    /// <summary>
    /// Cancels any pending revive, restarts the timer with the new duration, then revives once the
    /// running timer reaches zero. The IsRunning check ignores values emitted while the timer is
    /// stopped or reset.
    /// </summary>
    void ScheduleRespawn(TimeSpan dueTime)
    {
        respawnDisposable.Disposable = null;
        respawnTimer.Start(dueTime);
        respawnDisposable.Disposable = respawnTimer.TimeRemaining
            .Where(_ => respawnTimer.IsRunning)
            .TakeOne(x => x <= TimeSpan.Zero)
            .Subscribe(_ => Revive());
    }

    void Revive()
    {
        respawnDisposable.Disposable = null;
        // Revival sets health to 1000, half of MAX_HEALTH, after first cancelling any scheduled
        // respawn.
        health.Current.Value = new BigInteger(1000);
    }

    /// <summary>
    /// Builds one level-up option: its state, a command that can execute only when Available, and
    /// the purchase handler. Everything it creates goes into the returned CompositeDisposable,
    /// which the caller adds to Disposables.
    /// </summary>
    IDisposable CreateLevelUpCommand(IReadOnlyReactiveProperty<Gold> cost, int levelUpCount, out ReadOnlyReactiveProperty<HeroLevelUpState> state, out ReactiveCommand command)
    {
        var disposable = new CompositeDisposable();
        var spendable = context.GoldWallet.CanSpendReactive(cost).AddTo(disposable);
        state = levelContainer.Level.CombineLatest(spendable, (level, spendable_) =>
        {
            // Max level takes precedence over gold: at level 2000 the state is MaxLevel whatever
            // the wallet holds.
            return (level >= MAX_LEVEL) ? HeroLevelUpState.MaxLevel : (spendable_ ? HeroLevelUpState.Available : HeroLevelUpState.NotEnoughGold);
        })
        .ToReadOnlyReactivePropertySafe()
        .AddTo(disposable);

        command = state.Select(st => st == HeroLevelUpState.Available)
            .ToReactiveCommand()
            .AddTo(disposable);
        command.Subscribe(_ =>
        {
            // The cost is read at execution time, so it is the cost for the current level. A
            // failed spend leaves the level unchanged and publishes nothing.
            bool success = context.GoldWallet.Spend(cost.Value);
            if (success)
            {
                levelContainer.Level.Value += levelUpCount;

                // The event carries how many levels were bought, for example 10 for the by-ten
                // command.
                MessageBroker.Default.Publish(new HeroLevelUpEvent(levelUpCount));
            }
        })
        .AddTo(disposable);

        return disposable;
    }
}
