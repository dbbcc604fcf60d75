/*
 * Defines the configurable skill types as nested classes, each an ISkillType tagged with its
 * serialized name and its nested Converter. Converter.Convert casts the input to a
 * Dictionary<string, object> and reads fixed keys through converters from
 * MyValueConverterProvider.Default. ConvertBack writes the same keys with the raw field values.
 * CreateInstance builds the runtime skill from the Skills namespace: it looks up dependencies (a
 * skill context interface or IGameTicker) from the service provider and wraps config values in
 * constant properties. A missing key throws KeyNotFoundException, and non-dictionary input throws
 * InvalidCastException.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ScottGarland;

public static class SkillTypes
{
    /// <summary>
    /// Selected by the name nop. Convert and ConvertBack both ignore settings, so any input
    /// round-trips to an empty dictionary.
    /// </summary>
    [ConvertibleSkillType("nop", typeof(Nop.Converter))]
    public class Nop : ISkillType
    {
        public Nop()
        {
        }

        /// <summary>
        /// Ignores services, since the runtime skill takes no dependencies.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            return new global::Skills.Nop();
        }


        public class Converter : IValueConverter<object, Nop>
        {
            /// <summary>
            /// Input is ignored, so any value, even null, yields a new Nop.
            /// </summary>
            public Nop Convert(object value)
            {
                return new Nop();
            }

            public object ConvertBack(Nop value)
            {
                // Writes an empty dictionary because there are no settings to keep.
                return new Dictionary<string, object>();
            }
        }
    }


    /// <summary>
    /// The only type here whose CreateInstance passes an endless attack cooldown sequence. Its
    /// damage is a BigInteger, while the other types use double or int.
    /// </summary>
    [ConvertibleSkillType("glare_bloom", typeof(GlareBloom.Converter))]
    public class GlareBloom : ISkillType
    {
        /// <summary>
        /// Holds the configured values as given, with no check on negative durations or damage.
        /// </summary>
        public GlareBloom(TimeSpan duration, BigInteger damage, TimeSpan attackCooldown)
        {
            this.duration = duration;
            this.damage = damage;
            this.attackCooldown = attackCooldown;
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public BigInteger Damage
        {
            get
            {
                return damage;
            }
        }

        public TimeSpan AttackCooldown
        {
            get
            {
                return attackCooldown;
            }
        }

        /// <summary>
        /// Each call creates fresh constant properties and a fresh cooldown iterator, so calling it
        /// twice gives each runtime skill its own values.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            // The GetService result is cast, so a registered service of another type throws
            // InvalidCastException, while a missing one (null) passes a null context on.
            var skillContext = (global::Skills.Contexts.IGlareBloom)services.GetService(typeof(global::Skills.Contexts.IGlareBloom));
            // Duration and damage become constant properties, and the attack cooldown goes in as
            // an endless sequence.
            return new global::Skills.GlareBloom(
                duration.ToConstantProperty(),
                damage.ToConstantProperty(),
                GetAttackCooldown(),
                skillContext);
        }

        /// <summary>
        /// Endless iterator that yields attackCooldown on every step. Consumers must take values
        /// one at a time, because materializing it with ToList or Count never returns.
        /// </summary>
        private IEnumerable<TimeSpan> GetAttackCooldown()
        {
            while (true)
            {
                // Repeats the same value forever. For example, an attack_cooldown of 2 s gives 2
                // s, 2 s, 2 s and so on.
                yield return attackCooldown;
            }
        }


        public class Converter : IValueConverter<object, GlareBloom>
        {
            public GlareBloom Convert(object value)
            {
                // Keys are read by exact name, and a missing one throws KeyNotFoundException
                // before any object is built.
                var dict = (Dictionary<string, object>)value;
                var duration =
                    MyValueConverterProvider.Default
                        .GetConverter<object, TimeSpan>()
                        .Convert(dict ["duration"]);
                var damage =
                    MyValueConverterProvider.Default
                        .GetConverter<object, BigInteger>()
                        .Convert(dict ["damage"]);
                var attackCooldown =
                    MyValueConverterProvider.Default
                        .GetConverter<object, TimeSpan>()
                        .Convert(dict ["attack_cooldown"]);
                // Arguments follow the constructor order duration, damage, attackCooldown,
                // matching the keys read above.
                return new GlareBloom(duration, damage, attackCooldown);
            }

            public object ConvertBack(GlareBloom value)
            {
                // Values are stored as their field types, TimeSpan and BigInteger included, and
                // are not passed back through the converters Convert used.
                var dict = new Dictionary<string, object>();
                dict.Add("duration", value.duration);
                dict.Add("damage", value.damage);
                dict.Add("attack_cooldown", value.attackCooldown);
                return dict;
            }
        }


        /// <summary>
        /// The nested Converter reads these private fields directly, which C# allows for nested
        /// types.
        /// </summary>
        private TimeSpan duration;
        private BigInteger damage;
        private TimeSpan attackCooldown;
    }


    [ConvertibleSkillType("deadly_chop", typeof(DeadlyChop.Converter))]
    public class DeadlyChop : ISkillType
    {
        public DeadlyChop(TimeSpan duration, double chance)
        {
            this.duration = duration;
            this.chance = chance;
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public double Chance
        {
            get
            {
                return chance;
            }
        }

        /// <summary>
        /// Each call resolves the ticker again, so each runtime skill gets whatever the provider
        /// returns at that time.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            // The ticker is passed alongside the whole provider, so the runtime skill gets both a
            // ticker and access to further services.
            var tick = (IGameTicker)services.GetService(typeof(IGameTicker));
            return new global::Skills.DeadlyChop(tick,
                duration.ToConstantProperty(),
                chance.ToConstantProperty(), services);
        }


        public class Converter : IValueConverter<object, DeadlyChop>
        {
            public DeadlyChop Convert(object value)
            {
                // Same key-by-key pattern as GlareBloom.Converter: a cast, then one converter
                // lookup per key.
                var dict = (Dictionary<string, object>)value;
                var duration =
                    MyValueConverterProvider.Default
                        .GetConverter<object, TimeSpan>()
                        .Convert(dict ["duration"]);
                // chance is read as a double and passed on unchecked, with no range enforced here.
                var chance =
                    MyValueConverterProvider.Default
                        .GetConverter<object, double>()
                        .Convert(dict ["chance"]);
                return new DeadlyChop(duration, chance);
            }

            public object ConvertBack(DeadlyChop value)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("duration", value.duration);
                dict.Add("chance", value.chance);
                return dict;
            }
        }


        private TimeSpan duration;
        private double chance;
    }


    [ConvertibleSkillType("song_of_spirits", typeof(SongOfSpirits.Converter))]
    public class SongOfSpirits : ISkillType
    {
        public SongOfSpirits(TimeSpan duration, double increase)
        {
            this.duration = duration;
            this.increase = increase;
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public double Increase
        {
            get
            {
                return increase;
            }
        }

        public ISkill CreateInstance(IServiceProvider services)
        {
            // Built the same way as DeadlyChop: a ticker from the provider, duration and increase
            // as constant properties, plus the provider itself.
            var tick = (IGameTicker)services.GetService(typeof(IGameTicker));
            return new global::Skills.SongOfSpirits(tick,
                duration.ToConstantProperty(),
                increase.ToConstantProperty(), services);
        }


        public class Converter : IValueConverter<object, SongOfSpirits>
        {
            /// <summary>
            /// Reads duration and increase with the same converters as RagingPower, so the two
            /// types accept the same dictionary shape.
            /// </summary>
            public SongOfSpirits Convert(object value)
            {
                var dict = (Dictionary<string, object>)value;
                var duration =
                    MyValueConverterProvider.Default
                        .GetConverter<object, TimeSpan>()
                        .Convert(dict ["duration"]);
                var increase =
                    MyValueConverterProvider.Default
                        .GetConverter<object, double>()
                        .Convert(dict ["increase"]);
                return new SongOfSpirits(duration, increase);
            }

            public object ConvertBack(SongOfSpirits value)
            {
                // Writes back the same two keys Convert reads, so a dictionary from here has the
                // shape Convert expects.
                var dict = new Dictionary<string, object>();
                dict.Add("duration", value.duration);
                dict.Add("increase", value.increase);
                return dict;
            }
        }


        /// <summary>
        /// Read directly by Converter.ConvertBack as well as by CreateInstance.
        /// </summary>
        private TimeSpan duration;
        private double increase;
    }


    [ConvertibleSkillType("cure_etoile", typeof(CureEtoile.Converter))]
    public class CureEtoile : ISkillType
    {
        public CureEtoile(double healAmount)
        {
            this.healAmount = healAmount;
        }

        public double HealAmount
        {
            get
            {
                return healAmount;
            }
        }

        /// <summary>
        /// No ticker is looked up here; only the heal amount and the provider are passed.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            // healAmount is wrapped as a constant property, so the runtime skill sees a fixed
            // value.
            return new global::Skills.CureEtoile(healAmount.ToConstantProperty(), services);
        }


        public class Converter : IValueConverter<object, CureEtoile>
        {
            public CureEtoile Convert(object value)
            {
                var dict = (Dictionary<string, object>)value;
                // Reads the key heal_amount, which differs from the property name HealAmount.
                var healAmount =
                    MyValueConverterProvider.Default
                        .GetConverter<object, double>()
                        .Convert(dict ["heal_amount"]);
                return new CureEtoile(healAmount);
            }

            public object ConvertBack(CureEtoile value)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("heal_amount", value.healAmount);
                return dict;
            }
        }


        /// <summary>
        /// The only setting of this type, read by CreateInstance and ConvertBack.
        /// </summary>
        private double healAmount;
    }


    [ConvertibleSkillType("raging_power", typeof(RagingPower.Converter))]
    public class RagingPower : ISkillType
    {
        public RagingPower(TimeSpan duration, double increase)
        {
            this.duration = duration;
            this.increase = increase;
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public double Increase
        {
            get
            {
                return increase;
            }
        }

        public ISkill CreateInstance(IServiceProvider services)
        {
            // Same dependency pattern as SongOfSpirits and DeadlyChop.
            var tick = (IGameTicker)services.GetService(typeof(IGameTicker));
            return new global::Skills.RagingPower(tick,
                duration.ToConstantProperty(),
                increase.ToConstantProperty(), services);
        }


        public class Converter : IValueConverter<object, RagingPower>
        {
            /// <summary>
            /// Differs from SongOfSpirits.Converter only in the type it builds.
            /// </summary>
            public RagingPower Convert(object value)
            {
                var dict = (Dictionary<string, object>)value;
                var duration =
                    MyValueConverterProvider.Default
                        .GetConverter<object, TimeSpan>()
                        .Convert(dict ["duration"]);
                var increase =
                    MyValueConverterProvider.Default
                        .GetConverter<object, double>()
                        .Convert(dict ["increase"]);
                return new RagingPower(duration, increase);
            }

            public object ConvertBack(RagingPower value)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("duration", value.duration);
                dict.Add("increase", value.increase);
                return dict;
            }
        }


        private TimeSpan duration;
        private double increase;
    }


    [ConvertibleSkillType("gold_steel", typeof(GoldSteel.Converter))]
    public class GoldSteel : ISkillType
    {
        public GoldSteel(TimeSpan duration, double amount)
        {
            this.duration = duration;
            this.amount = amount;
        }

        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
        }

        public double Amount
        {
            get
            {
                return amount;
            }
        }

        public ISkill CreateInstance(IServiceProvider services)
        {
            // Resolves IGoldSteel from the provider. Unlike the ticker-based types, the provider
            // itself is not passed on.
            var skillContext = (global::Skills.Contexts.IGoldSteel)services.GetService(typeof(global::Skills.Contexts.IGoldSteel));
            return new global::Skills.GoldSteel(
                duration.ToConstantProperty(),
                amount.ToConstantProperty(),
                skillContext);
        }


        public class Converter : IValueConverter<object, GoldSteel>
        {
            /// <summary>
            /// Keys duration and amount are both required.
            /// </summary>
            public GoldSteel Convert(object value)
            {
                var dict = (Dictionary<string, object>)value;
                var duration =
                    MyValueConverterProvider.Default
                        .GetConverter<object, TimeSpan>()
                        .Convert(dict ["duration"]);
                // amount is a double here, unlike the int amount of DropDiamonds.
                var amount =
                    MyValueConverterProvider.Default
                        .GetConverter<object, double>()
                        .Convert(dict ["amount"]);
                return new GoldSteel(duration, amount);
            }

            public object ConvertBack(GoldSteel value)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("duration", value.duration);
                dict.Add("amount", value.amount);
                return dict;
            }
        }


        private TimeSpan duration;
        private double amount;
    }


    [ConvertibleSkillType("gold_rush", typeof(GoldRush.Converter))]
    public class GoldRush : ISkillType
    {
        public GoldRush()
        {
        }

        /// <summary>
        /// All behaviour comes from the resolved IGoldRush context; the type carries no settings.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            var skillContext = (global::Skills.Contexts.IGoldRush)services.GetService(typeof(global::Skills.Contexts.IGoldRush));
            return new global::Skills.GoldRush(skillContext);
        }


        public class Converter : IValueConverter<object, GoldRush>
        {
            /// <summary>
            /// Input is ignored, as in Nop.
            /// </summary>
            public GoldRush Convert(object value)
            {
                return new GoldRush();
            }

            public object ConvertBack(GoldRush value)
            {
                // Empty dictionary, since GoldRush has no fields to save.
                return new Dictionary<string, object>();
            }
        }
    }


    [ConvertibleSkillType("skill_refresh", typeof(SkillRefresh.Converter))]
    public class SkillRefresh : ISkillType
    {
        public SkillRefresh()
        {
        }

        /// <summary>
        /// The only dependency is the ISkillRefresh context, and the type has no settings.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            var skillContext = (global::Skills.Contexts.ISkillRefresh)services.GetService(typeof(global::Skills.Contexts.ISkillRefresh));
            return new global::Skills.SkillRefresh(skillContext);
        }


        public class Converter : IValueConverter<object, SkillRefresh>
        {
            /// <summary>
            /// Input is ignored, so any value yields a new SkillRefresh.
            /// </summary>
            public SkillRefresh Convert(object value)
            {
                return new SkillRefresh();
            }

            public object ConvertBack(SkillRefresh value)
            {
                // Empty dictionary; there is nothing to save.
                return new Dictionary<string, object>();
            }
        }
    }


    /// <summary>
    /// Serialized as free_diamonds. Data must use this attribute name, not the class name.
    /// </summary>
    [ConvertibleSkillType("free_diamonds", typeof(DropDiamonds.Converter))]
    public class DropDiamonds : ISkillType
    {
        public DropDiamonds(int amount, string from)
        {
            this.amount = amount;
            this.from = from;
        }

        /// <summary>
        /// amount and from are passed as plain values, not as constant properties like the other
        /// types.
        /// </summary>
        public ISkill CreateInstance(IServiceProvider services)
        {
            var skillContext = (global::Skills.Contexts.IDropDiamonds)services.GetService(typeof(global::Skills.Contexts.IDropDiamonds));
            return new global::Skills.DropDiamonds(amount, from, skillContext);
        }


        public class Converter : IValueConverter<object, DropDiamonds>
        {
            /// <summary>
            /// Keys amount and from are both required. amount goes through the int converter and
            /// from through the string converter.
            /// </summary>
            public DropDiamonds Convert(object value)
            {
                var dict = (Dictionary<string, object>)value;
                var amount =
                    MyValueConverterProvider.Default
                        .GetConverter<object, int>()
                        .Convert(dict ["amount"]);
                var from =
                    MyValueConverterProvider.Default
                        .GetConverter<object, string>()
                        .Convert(dict ["from"]);
                return new DropDiamonds(amount, from);
            }

            public object ConvertBack(DropDiamonds value)
            {
                // Same keys that Convert reads: amount and from.
                var dict = new Dictionary<string, object>();
                dict.Add("amount", value.amount);
                dict.Add("from", value.from);
                return dict;
            }
        }


        /// <summary>
        /// There are no public getters; these fields are read only by CreateInstance and the nested
        /// Converter.
        /// </summary>
        private int amount;
        private string from;
    }
}
