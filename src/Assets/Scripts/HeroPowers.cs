/*
 * Builds seven hero powers, each a disposable IHeroPower that wraps a skill object in a SkillSlot,
 * and exposes them only through public static factory methods that hide the private implementation
 * classes. Each constructor stores the hero and then runs Initialize. Initialize reads the grade
 * magnitudes, the cooldown and, for most powers, a duration from hero.ItemType.UserInfo. It turns
 * these into reactive properties adjusted by global talents, passes them to a skill from the
 * Skills namespace, and wraps that skill in a SkillSlot driven by hero.Context.Ticks. Derived
 * properties, slots and subscriptions are added to the inherited Disposables collection, so they
 * live exactly as long as the power object, and activating a slot publishes a
 * HeroPowerActivateEvent on MessageBroker.Default.
 */
using UniRx;
using System;
using System.Collections;
using System.Collections.Generic;
using ScottGarland;

public static class HeroPowers
{
    private const double MIN_COOLDOWN_DECREASE = 1;
    /// <summary>
    /// Passed as the extra argument to every SubstractTalentsAsPercent call on a cooldown in this
    /// class, so changing it changes cooldown reduction for all seven powers at once.
    /// </summary>
    private const double MIN_COOLDOWN_DECREASE_SQRT = 10;
    /// <summary>
    /// Power that gives Skills.Enryuzan a damage property equal to the live tap damage times a
    /// grade-dependent integer scale. Unlike most powers here it reads no duration from UserInfo.
    /// </summary>
    private class Enryuzan_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        /// <summary>
        /// Null until Initialize creates the SkillSlot. The constructor runs Initialize, so Slot is
        /// set once construction returns.
        /// </summary>
        private SkillSlot slot = null;
        /// <summary>
        /// Grade-driven text built in Initialize from DescriptionForGrade and kept alive through
        /// Disposables.
        /// </summary>
        private IReadOnlyReactiveProperty<string> description;
        public Enryuzan_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            // Must be assigned before Initialize runs, because every helper that Initialize calls
            // reads hero.
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        public string Name
        {
            get
            {
                return "天地炎龍斬";
            }
        }

        /// <summary>
        /// Public, so it can also be called for a grade other than the current one. The number it
        /// shows includes the talent bonuses in force at the moment of the call.
        /// </summary>
        public string DescriptionForGrade(int grade)
        {
            return "タップの" + ScaleForGrade(grade) + "倍のダメージを与える";
        }

        /// <summary>
        /// Takes the grade's entry from the hero_power_magnitudes list, with grade used directly as
        /// the index, so a grade past the end of the list throws ArgumentOutOfRangeException. The
        /// entry is then raised by the IncreaseEnryuzanDamage talents as a percentage.
        /// Convert.ToInt32 accepts whichever boxed numeric type the list holds, and rounds a double
        /// to the nearest integer.
        /// </summary>
        private int ScaleForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            int scale = System.Convert.ToInt32(magnitudes[grade]);
            return ScalarTalent.
                AddTalentsAsPercent<Talents.IncreaseEnryuzanDamage>(scale, hero.Context.GlobalTalentOwner);
        }


        /// <summary>
        /// Order matters here: the damage and cooldown properties must exist before the skill and
        /// slot are built, and the slot must exist before its ActivateCommand can be subscribed to.
        /// </summary>
        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            // TimeSpan.Parse expects text such as "0:01:30", which gives 90 seconds. A value that
            // is not a string fails the cast before any subscription is made.
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);
            var tapAttacker = (ITapAttacker)hero.Context.GameServices.GetService(typeof(ITapAttacker));
            // The selector ignores the talent sum (the _ argument). The sum stream only acts as a
            // trigger, so a talent change reruns ScaleForGrade, which reads the talents itself.
            // Grade changes trigger the same recomputation.
            IObservable<int> scaleObservable = hero.Grade.CombineLatest(
                hero.Context.GlobalTalentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseEnryuzanDamage>().AddTo(Disposables),
                (x, _) => ScaleForGrade(x));
            // The multiplication is done in BigInteger, so large tap damage cannot overflow. For
            // example, tap damage 1,000 with scale 500 gives 500,000. The result updates whenever
            // either the tap damage or the scale changes.
            var attackDamage = tapAttacker.
                Damage.
                CombineLatest(scaleObservable, (x, y) => x * (BigInteger)y).
                ToReadOnlyReactivePropertySafe().
                AddTo(Disposables);
            Skills.Contexts.IEnryuzan context = (Skills.Contexts.IEnryuzan)
                hero.Context.GameServices.GetService(typeof(Skills.Contexts.IEnryuzan));
            var skill = new Skills.Enryuzan(attackDamage, TimeSpan.FromMilliseconds(1750), context);
            // Starts from the constant UserInfo cooldown and applies two reductions in order:
            // first the Enryuzan-specific talent, then the generic DecreaseHeroPowerCooldown
            // talent. The predicate limits the second reduction to talents whose HeroId equals
            // this hero's item id, so talents aimed at other heroes are skipped.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseEnryuzanCooldown>(
                        hero.Context.GlobalTalentOwner,
                        MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                        hero.Context.GlobalTalentOwner,
                        MIN_COOLDOWN_DECREASE_SQRT,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);
            // The slot advances on hero.Context.Ticks and starts with initialCooldownRemaining
            // already pending, so a power can be recreated partway through its cooldown.
            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            // Publishes an event carrying the hero each time the slot's ActivateCommand fires.
            // This subscription needs slot to exist, so it must follow the slot's creation.
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);
            // Recomputed each time Grade emits, with each value produced by DescriptionForGrade.
            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    /// <summary>
    /// The returned object owns all its subscriptions through Disposables, so disposing it releases
    /// the slot and every derived property.
    /// </summary>
    public static IHeroPower Enryuzan(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new Enryuzan_(hero, initialCooldownRemaining);
    }





    /// <summary>
    /// Power whose skill receives three inputs: a talent-extended duration, a talent-boosted tap
    /// damage, and an endless sequence of intervals between attacks derived from the grade's
    /// per-second attack count.
    /// </summary>
    private class GlareBloom_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        private SkillSlot slot = null;
        private IReadOnlyReactiveProperty<string> description;
        public GlareBloom_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public string Name
        {
            get
            {
                return "グレアブルーム";
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Shows the raw attack count for the grade, with no talent adjustment.
        /// </summary>
        public string DescriptionForGrade(int grade)
        {
            return "1秒間に" + AttackCountForGrade(grade) + "回のタップダメージ";
        }


        /// <summary>
        /// A plain lookup with no talent adjustment: the grade's magnitude is the number of attacks
        /// per second. An out-of-range grade throws ArgumentOutOfRangeException.
        /// </summary>
        private int AttackCountForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            return System.Convert.ToInt32(magnitudes[grade]);
        }



        /// <summary>
        /// An infinite iterator. Each step reads attackCount.Value afresh, so a grade change alters
        /// later intervals without rebuilding the skill. A count of 4 yields 250 ms gaps. A count
        /// of 0 makes 1.0/0 infinite, and TimeSpan.FromSeconds throws OverflowException when that
        /// step is pulled. The consumer decides when to stop pulling, because the sequence never
        /// ends on its own.
        /// </summary>
        private static IEnumerable<TimeSpan> GlareBloomCooldown(IReadOnlyReactiveProperty<int> attackCount)
        {
            while (true)
            {
                yield return TimeSpan.FromSeconds(1.0 / attackCount.Value);
            }
        }

        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            var duration = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_duration"]);
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);
            var tapAttacker = (ITapAttacker)hero.Context.GameServices.GetService(typeof(ITapAttacker));

            // Held as a read-only property so the iterator can read its current Value
            // synchronously at every step.
            var attackCount = hero.Grade.Select(grade => AttackCountForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);

            // Duration is raised rather than lowered. The GlareBloom-specific talent applies
            // first, then the generic IncreaseHeroPowerDuration talent, restricted to talents
            // whose HeroId matches this hero.
            var durationProperty = duration.ToConstantProperty().
                AddTalentsAsPercent<Talents.IncreaseGlareBloomDuration>(hero.Context.GlobalTalentOwner).
                AddTalentsAsPercent<Talents.IncreaseHeroPowerDuration>(
                        hero.Context.GlobalTalentOwner,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // Damage does not depend on grade. It is the live tap damage raised by the GlareBloom
            // damage talent percentage, and it updates whenever tap damage changes.
            IReadOnlyReactiveProperty<BigInteger> attackDamageProperty =
                tapAttacker.
                Damage.
                AddTalentsAsPercent<Talents.IncreaseGlareBloomDamage>(hero.Context.GlobalTalentOwner).
                AddTo(Disposables);

            Skills.Contexts.IGlareBloom context = (Skills.Contexts.IGlareBloom)
                hero.Context.GameServices.GetService(typeof(Skills.Contexts.IGlareBloom));

            // GlareBloomCooldown runs lazily, so no interval is computed until the skill
            // enumerates the sequence.
            var skill = new Skills.GlareBloom(durationProperty, attackDamageProperty, GlareBloomCooldown(attackCount), context);

            // Same two-step reduction as the other powers: the GlareBloom-specific talent first,
            // then the hero-wide talent filtered to this hero's id.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseGlareBloomCooldown>(
                        hero.Context.GlobalTalentOwner,
                        MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                        hero.Context.GlobalTalentOwner,
                        MIN_COOLDOWN_DECREASE_SQRT,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            // Published on the shared MessageBroker.Default each time the slot activates.
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);

            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    public static IHeroPower GlareBloom(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new GlareBloom_(hero, initialCooldownRemaining);
    }



    /// <summary>
    /// Power whose skill is driven by Ticks and receives a duration and a critical-chance property
    /// capped at 100. It gets the whole GameServices provider rather than a single context
    /// interface.
    /// </summary>
    private class DeadlyChop_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        private SkillSlot slot = null;
        private IReadOnlyReactiveProperty<string> description;
        public DeadlyChop_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public string Name
        {
            get
            {
                return "デッドリーチョップ";
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        public string DescriptionForGrade(int grade)
        {
            // Math.Round uses banker's rounding by default, so 12.5 shows as 12 and 13.5 shows as
            // 14.
            return "クリティカル率+" + (int)Math.Round(CriticalChanceForGrade(grade)) + "%";
        }


        /// <summary>
        /// Adds the talents as a flat amount rather than a percentage, then caps the result at 100.
        /// For example, a magnitude of 30 raised to 112.5 by talents returns 100. The code applies
        /// no lower bound.
        /// </summary>
        private double CriticalChanceForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            double criticalChance = System.Convert.ToDouble(magnitudes[grade]);
            criticalChance = ScalarTalent.AddTalents<Talents.IncreaseDeadlyChopChance>(criticalChance,
                hero.Context.GlobalTalentOwner);
            if (criticalChance > 100)
            {
                criticalChance = 100;
            }
            return criticalChance;
        }



        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            var duration = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_duration"]);
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);

            var durationProperty = duration.ToConstantProperty().
                AddTalentsAsPercent<Talents.IncreaseDeadlyChopDuration>(hero.Context.GlobalTalentOwner).
                AddTalentsAsPercent<Talents.IncreaseHeroPowerDuration>(
                        hero.Context.GlobalTalentOwner,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // As with Enryuzan, the talent sum only triggers recomputation. CriticalChanceForGrade
            // reads the talents and applies the 100 cap itself, so every emitted value is capped.
            var critChanceProperty =
                    hero.Grade.CombineLatest(
                        hero.Context.GlobalTalentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseDeadlyChopChance>().AddTo(Disposables),
                        (grade, _) => CriticalChanceForGrade(grade)).ToReadOnlyReactivePropertySafe().
                        AddTo(Disposables);

            // The full service provider is handed to the skill instead of a single looked-up
            // context.
            var context = hero.Context.GameServices;

            var skill = new Skills.DeadlyChop(hero.Context.Ticks, durationProperty, critChanceProperty,
                context);

            // Cooldown is reduced first by the DeadlyChop talent, then by the hero-wide talent
            // restricted to this hero's id.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseDeadlyChopCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT,
                    x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // Uses the same Ticks source as the skill itself, so the cooldown and the effect
            // advance on one clock.
            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);

            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    public static IHeroPower DeadlyChop(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new DeadlyChop_(hero, initialCooldownRemaining);
    }




    /// <summary>
    /// Power whose Ticks-driven skill receives a talent-extended duration and a party attack-speed
    /// increase in percent.
    /// </summary>
    private class SongOfSpirits_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        private SkillSlot slot = null;
        private IReadOnlyReactiveProperty<string> description;
        public SongOfSpirits_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public string Name
        {
            get
            {
                return "精霊の詩";
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        public string DescriptionForGrade(int grade)
        {
            // The value is rounded with banker's rounding, as in DeadlyChop.
            return "パーティの攻撃速度+" + (int)Math.Round(IncreaseForGrade(grade)) + "%";
        }


        /// <summary>
        /// Uses the same flat AddTalents as DeadlyChop but with no cap, so large talents can push
        /// the increase above 100.
        /// </summary>
        private double IncreaseForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            double scale = System.Convert.ToDouble(magnitudes[grade]);
            return ScalarTalent.AddTalents<Talents.IncreaseSongOfSpiritsIncrease>(scale,
                hero.Context.GlobalTalentOwner);
        }


        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            var duration = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_duration"]);
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);

            var durationProperty = duration.ToConstantProperty().
                AddTalentsAsPercent<Talents.IncreaseSongOfSpiritsDuration>(hero.Context.GlobalTalentOwner).
                AddTalentsAsPercent<Talents.IncreaseHeroPowerDuration>(
                        hero.Context.GlobalTalentOwner,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // The talent sum only triggers recomputation. IncreaseForGrade reads the talents, and
            // the value updates on a grade change or a talent change.
            var increaseProperty =
                    hero.Grade.CombineLatest(
                        hero.Context.GlobalTalentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseSongOfSpiritsIncrease>().AddTo(Disposables),
                        (grade, _) => IncreaseForGrade(grade)).ToReadOnlyReactivePropertySafe().
                        AddTo(Disposables);

            var context = hero.Context.GameServices;

            var skill = new Skills.SongOfSpirits(hero.Context.Ticks, durationProperty, increaseProperty,
                context);

            // The SongOfSpirits-specific reduction applies first, then the hero-wide one limited
            // to this hero's id.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseSongOfSpiritsCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT,
                    x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // The slot shares hero.Context.Ticks with the skill.
            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);

            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    public static IHeroPower SongOfSpirits(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new SongOfSpirits_(hero, initialCooldownRemaining);
    }


    /// <summary>
    /// The only power in this class whose skill receives neither a duration nor Ticks. It gets just
    /// the heal amount property and the service provider.
    /// </summary>
    private class CureEtoile_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        private SkillSlot slot = null;
        private IReadOnlyReactiveProperty<string> description;
        public CureEtoile_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public string Name
        {
            get
            {
                return "キュアエトワール";
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        public string DescriptionForGrade(int grade)
        {
            // Shows the heal percentage, rounded with banker's rounding.
            return "パーティのHP" + (int)Math.Round(HealAmountForGrade(grade)) + "%回復";
        }


        /// <summary>
        /// Unlike DeadlyChop and SongOfSpirits, the talent raises the magnitude as a percentage
        /// rather than by a flat amount. The result is not capped.
        /// </summary>
        private double HealAmountForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            double amount = System.Convert.ToDouble(magnitudes[grade]);
            return ScalarTalent.AddTalentsAsPercent<Talents.IncreaseCureEtoileHeal>(amount,
                hero.Context.GlobalTalentOwner);
        }


        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            // There is no duration to read, because the skill's constructor takes none.
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);

            // The talent sum only triggers recomputation. HealAmountForGrade itself reads the
            // talents, so a grade change or a talent change re-emits the heal amount.
            var healAmountProperty =
                    hero.Grade.CombineLatest(
                        hero.Context.GlobalTalentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseCureEtoileHeal>().AddTo(Disposables),
                        (grade, _) => HealAmountForGrade(grade)).ToReadOnlyReactivePropertySafe().
                        AddTo(Disposables);

            var context = hero.Context.GameServices;
            var skill = new Skills.CureEtoile(healAmountProperty, context);

            // The CureEtoile-specific reduction applies first, then the hero-wide one filtered to
            // this hero's id.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseCureEtoileCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT,
                    x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);

            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    public static IHeroPower CureEtoile(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new CureEtoile_(hero, initialCooldownRemaining);
    }



    /// <summary>
    /// Power whose Ticks-driven skill receives a talent-extended duration and a percentage increase
    /// to the main character's tap damage.
    /// </summary>
    private class RagingPower_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        private SkillSlot slot = null;
        private IReadOnlyReactiveProperty<string> description;
        public RagingPower_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public string Name
        {
            get
            {
                return "レージングパワー";
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        public string DescriptionForGrade(int grade)
        {
            // The description shows the rounded percentage that includes the current talents.
            return "主人公のタップダメージ+" + (int)Math.Round(IncreaseForGrade(grade)) + "%";
        }


        /// <summary>
        /// The talent raises the magnitude as a percentage, with no cap.
        /// </summary>
        private double IncreaseForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            double scale = System.Convert.ToDouble(magnitudes[grade]);
            return ScalarTalent.AddTalentsAsPercent<Talents.IncreaseRagingPowerIncrease>(scale,
                hero.Context.GlobalTalentOwner);
        }



        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            var duration = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_duration"]);
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);

            // The RagingPower-specific duration talent applies first, then the generic one limited
            // to this hero.
            var durationProperty = duration.ToConstantProperty().
                AddTalentsAsPercent<Talents.IncreaseRagingPowerDuration>(hero.Context.GlobalTalentOwner).
                AddTalentsAsPercent<Talents.IncreaseHeroPowerDuration>(
                        hero.Context.GlobalTalentOwner,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // The talent sum only triggers recomputation. IncreaseForGrade reads the talents
            // itself, so the value tracks both grade and talent changes.
            var increaseProperty =
                    hero.Grade.CombineLatest(
                        hero.Context.GlobalTalentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseRagingPowerIncrease>().AddTo(Disposables),
                        (grade, _) => IncreaseForGrade(grade)).ToReadOnlyReactivePropertySafe().
                        AddTo(Disposables);

            var context = hero.Context.GameServices;

            var skill = new Skills.RagingPower(hero.Context.Ticks, durationProperty, increaseProperty,
                context);

            // The cooldown reductions follow the same order as every other power: the specific
            // talent first, then the hero-wide talent.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseRagingPowerCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT,
                    x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);

            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    public static IHeroPower RagingPower(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new RagingPower_(hero, initialCooldownRemaining);
    }


    /// <summary>
    /// Power whose skill receives a talent-extended duration and a fraction of dropped gold to
    /// grant on taps. It looks up its own IGoldSteel context from the services.
    /// </summary>
    private class GoldSteel_ : DisposableBase, IHeroPower
    {
        private HeroModel hero;
        private SkillSlot slot = null;
        private IReadOnlyReactiveProperty<string> description;
        public GoldSteel_(HeroModel hero, TimeSpan initialCooldownRemaining)
        {
            this.hero = hero;
            Initialize(initialCooldownRemaining);
        }

        public SkillSlot Slot
        {
            get
            {
                return slot;
            }
        }

        public string Name
        {
            get
            {
                return "ゴールドスティール";
            }
        }

        public IReadOnlyReactiveProperty<string> Description
        {
            get
            {
                return description;
            }
        }

        public string DescriptionForGrade(int grade)
        {
            // Shows the value as a percent, while the skill receives the same number divided by
            // 100.
            return "タップでドロップゴールドの" + (int)Math.Round(GoldForGrade(grade)) + "%獲得";
        }


        /// <summary>
        /// The talent raises the magnitude as a percentage, with no cap, so the percent can exceed
        /// 100.
        /// </summary>
        private double GoldForGrade(int grade)
        {
            var magnitudes = (List<object>)hero.ItemType.UserInfo["hero_power_magnitudes"];
            double scale = System.Convert.ToDouble(magnitudes[grade]);
            return ScalarTalent.AddTalentsAsPercent<Talents.IncreaseGoldSteelGold>(scale,
                hero.Context.GlobalTalentOwner);
        }



        private void Initialize(TimeSpan initialCooldownRemaining)
        {
            var duration = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_duration"]);
            var cooldown = TimeSpan.Parse((string)hero.ItemType.UserInfo["hero_power_cooldown"]);

            var durationProperty = duration.ToConstantProperty().
                AddTalentsAsPercent<Talents.IncreaseGoldSteelDuration>(hero.Context.GlobalTalentOwner).
                AddTalentsAsPercent<Talents.IncreaseHeroPowerDuration>(
                        hero.Context.GlobalTalentOwner,
                        x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            // Unlike the description, the value sent to the skill is a fraction: a GoldForGrade
            // result of 50 becomes 0.5. The talent sum only triggers recomputation.
            var goldProperty =
                    hero.Grade.CombineLatest(
                        hero.Context.GlobalTalentOwner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseGoldSteelGold>().AddTo(Disposables),
                        (grade, _) => GoldForGrade(grade) * 0.01).ToReadOnlyReactivePropertySafe().
                        AddTo(Disposables);

            // Looked up by interface type and cast. The skill receives this context rather than
            // the whole provider.
            Skills.Contexts.IGoldSteel context = (Skills.Contexts.IGoldSteel)
                hero.Context.GameServices.GetService(typeof(Skills.Contexts.IGoldSteel));

            var skill = new Skills.GoldSteel(durationProperty, goldProperty,
                context);

            // The GoldSteel-specific reduction applies first, then the hero-wide talent restricted
            // to this hero's id.
            var cooldownProperty = cooldown.ToConstantProperty().
                SubstractTalentsAsPercent<Talents.DecreaseGoldSteelCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT).
                SubstractTalentsAsPercent<Talents.DecreaseHeroPowerCooldown>(
                    hero.Context.GlobalTalentOwner,
                    MIN_COOLDOWN_DECREASE_SQRT,
                    x => x.HeroId == hero.ItemType.Id).
                AddTo(Disposables);

            slot = new SkillSlot(hero.Context.Ticks, skill, cooldownProperty, initialCooldownRemaining).AddTo(Disposables);
            slot.ActivateCommand.Subscribe(_ =>
            {
                MessageBroker.Default.Publish(new HeroPowerActivateEvent(hero));
            }).AddTo(Disposables);

            // Like every other power here, the description is recomputed only when Grade emits.
            description = hero.Grade.Select(grade => DescriptionForGrade(grade)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
        }
    }

    public static IHeroPower GoldSteel(HeroModel hero, TimeSpan initialCooldownRemaining)
    {
        return new GoldSteel_(hero, initialCooldownRemaining);
    }
}
