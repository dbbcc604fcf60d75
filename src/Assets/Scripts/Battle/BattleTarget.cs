/*
 * Tracks which of two enemies is being fought and exposes its spawn info, health and alive state
 * as reactive values. A target-type property selects the normal or the special enemy. Each derived
 * property uses Switch to resubscribe to the newly selected enemy's streams. When the alive flag
 * changes from true to false, that change is shared as the death stream and published as an
 * EnemyDeathEvent. The class also computes each hero's damage against the current enemy, adjusted
 * by boss and attribute talents.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UniRx;
using ScottGarland;
using static Talents;

public class BattleTarget : DisposableBase {
    private ReactiveDictionary<string, object> source;
    private EnemyModel normalEnemy;
    private EnemyModel specialEnemy;
    private EnemyTypeContainer enemyTypeContainer;
    private IReactiveProperty<BattleTargetType> targetType;
    private ReadOnlyReactiveProperty<EnemyModel> currentEnemy;
    private SpawnInfoProperty spawnInfo;
    private IHealth health;
    private ReadOnlyReactiveProperty<float> normalizedHP;
    private ReadOnlyReactiveProperty<bool> isAlive;
    private IObservable<Unit> death;

    public BattleTarget(
        Dictionary<string, object> source,
        EnemyModel normalEnemy,
        EnemyModel specialEnemy,
        EnemyTypeContainer enemyTypeContainer
    ) {
        this.source = source.ToReactiveDictionary();
        this.normalEnemy = normalEnemy;
        this.specialEnemy = specialEnemy;
        this.enemyTypeContainer = enemyTypeContainer;
        targetType = new ReactiveProperty<BattleTargetType>(BattleTargetType.Normal).AddTo(Disposables);

        // Setting any target type other than Normal or TapSprint throws inside the selector.
        currentEnemy = targetType
            .Select(x => {
                switch(x) {
                    case BattleTargetType.Normal: return this.normalEnemy;
                    case BattleTargetType.TapSprint: return this.specialEnemy;
                    default: throw new InvalidOperationException();
                }
            })
            .ToReadOnlyReactivePropertySafe().AddTo(Disposables);

        // These are built after currentEnemy because their constructors read parent.currentEnemy,
        // which would still be null if they were created earlier.
        spawnInfo = new SpawnInfoProperty(this).AddTo(Disposables);
        health = global::Health.Create(new HPProperty(this), new MaxHPProperty(this));

        isAlive = currentEnemy.Select(x => x.IsAlive).Switch()
            .ToReadOnlyReactivePropertySafe().AddTo(Disposables);

        // Share lets the broker subscription below and every caller of ObserveDeath use a single
        // subscription to isAlive.
        death = isAlive.ObserveTrueToFalse().Share();
        // The event carries the enemy that is selected at the moment the alive flag turns false.
        death.Subscribe(_ => MessageBroker.Default.Publish(new EnemyDeathEvent(currentEnemy.Value))).AddTo(Disposables);
    }

    public IDictionary<string, object> Source { get { return source; } }
    public EnemyModel NormalEnemy { get { return normalEnemy; } }
    public EnemyModel SpecialEnemy { get { return specialEnemy; } }
    public IReactiveProperty<BattleTargetType> TargetType { get { return targetType; } }
    public IReadOnlyReactiveProperty<EnemySpawnInfo> SpawnInfo { get { return spawnInfo; } }
    public IReadOnlyReactiveProperty<bool> IsAlive { get { return isAlive; } }
    public IReadOnlyReactiveProperty<EnemyModel> CurrentEnemy { get { return currentEnemy; } }
    public IHealth Health { get { return health; } }

    public IObservable<Unit> ObserveDeath() {
        return death;
    }

    public ReadOnlyReactiveProperty<BigInteger> GetDamageToCurrentEnemy(
        string heroId,
        IObservable<BigInteger> damage,
        ITalentOwner talentOwner
    ) {
        // Null enemies and null spawn info are filtered out, so the result stays at its initial
        // zero until a spawned enemy is selected.
        var spawnInfos = currentEnemy.Where(enemy => enemy != null)
            .Select(enemy => enemy.SpawnInfo).Switch().Where(info => info != null);

        // An enemy counts as a boss when its spawn tag starts with "boss".
        var isBoss = spawnInfos.Select(info => info.Tag.StartsWith("boss"));

        // This stream fires only for boss talents or for attribute talents of this hero. StartWith
        // lets CombineLatest emit before any talent changes.
        var changed = talentOwner.ObserveChanges(t => {
            if(t is IncreaseDamageVsBoss) return true;
            if(t is IncreaseHeroDamageVsAttribute && (t as IncreaseHeroDamageVsAttribute).HeroId == heroId) return true;
            return false;
        }).StartWith(Unit.Default);

        return damage
            .CombineLatest(spawnInfos, isBoss, targetType, changed,
            (dmg, info, boss, type, _) => {
                // Damage against the special enemy in TapSprint mode counts as zero. The boss
                // check comes before the attribute check, so attribute talents never add to damage
                // against a boss.
                if(type == BattleTargetType.TapSprint) return (BigInteger)0;
                if(boss) return dmg.AddTalentsAsPercent<IncreaseDamageVsBoss>(talentOwner);

                // For other enemies, the attribute is looked up by spawn id, and only this hero's
                // talents for that attribute add their percentage.
                var enemyType = enemyTypeContainer.Get(info.Id);

                return dmg.AddTalentsAsPercent<IncreaseHeroDamageVsAttribute>(
                            talentOwner,
                            t => (t.HeroId == heroId && t.Attribute == enemyType.Attribute)
                );
            }).ToReadOnlyReactivePropertySafe((BigInteger)0);
    }

    /// <summary>
    /// Forwards the selected enemy's spawn info and switches to the new enemy's stream whenever the
    /// target type changes.
    /// </summary>
    private class SpawnInfoProperty : DisposableBase, IReadOnlyReactiveProperty<EnemySpawnInfo> {
        private IReadOnlyReactiveProperty<EnemySpawnInfo> inner;

        public SpawnInfoProperty(BattleTarget parent) {
            inner = parent.currentEnemy.Select(x => x.SpawnInfo)
                .Switch()
                .ToReadOnlyReactivePropertySafe()
                .AddTo(Disposables);
        }

        public EnemySpawnInfo Value { get { return inner.Value; } }
        public bool HasValue { get { return inner.HasValue; } }

        public IDisposable Subscribe(IObserver<EnemySpawnInfo> observer) {
            return inner.Subscribe(observer);
        }
    }

    /// <summary>
    /// Reads and writes go straight to the currently selected enemy's health, while subscribers get
    /// the switched stream. A write therefore changes whichever enemy is selected at that moment.
    /// </summary>
    private class HPProperty : DisposableBase, IReadOnlyReactiveProperty<BigInteger>, IReactiveProperty<BigInteger> {
        private BattleTarget parent;
        private IReadOnlyReactiveProperty<BigInteger> inner;

        public HPProperty(BattleTarget parent) {
            this.parent = parent;

            inner = parent.currentEnemy.Select(x => x.Health.Current).Switch()
                .ToReadOnlyReactivePropertySafe()
                .AddTo(Disposables);
        }

        public BigInteger Value {
            get { return parent.currentEnemy.Value.Health.Current.Value; }
            set { parent.currentEnemy.Value.Health.Current.Value = value; }
        }

        public bool HasValue { get { return inner.HasValue; } }

        public IDisposable Subscribe(IObserver<BigInteger> observer) {
            return inner.Subscribe(observer);
        }
    }

    /// <summary>
    /// Works like HPProperty but is read-only and reports the selected enemy's maximum health.
    /// </summary>
    private class MaxHPProperty : DisposableBase, IReadOnlyReactiveProperty<BigInteger> {
        private BattleTarget parent;
        private IReadOnlyReactiveProperty<BigInteger> inner;

        public MaxHPProperty(BattleTarget parent) {
            this.parent = parent;

            inner = parent.currentEnemy.Select(x => x.Health.Max).Switch()
                .ToReadOnlyReactivePropertySafe()
                .AddTo(Disposables);
        }

        public BigInteger Value {
            get { return parent.currentEnemy.Value.Health.Max.Value; }
        }

        public bool HasValue { get { return inner.HasValue; } }

        public IDisposable Subscribe(IObserver<BigInteger> observer) {
            return inner.Subscribe(observer);
        }
    }
}
