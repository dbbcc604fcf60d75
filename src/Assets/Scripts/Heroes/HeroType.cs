/*
 * Immutable description of a hero kind, built from a parsed dictionary by the nested Converter,
 * which also computes cost and damage per second. DPS is read on demand from a comma-separated
 * table in streaming assets whose name is stored in userInfo["table"]. The talent variants take
 * the base figures and apply percentage adjustments summed from an ITalentOwner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class HeroType : IIdedObject
{
    private string id;
    private string name;
    private TimeSpan attackCooldown;
    private ICondition unlockCondition;
    private ScottGarland.BigInteger initialCost;
    private Dictionary<string, object> userInfo;

    public HeroType(string id, string name, TimeSpan attackCooldown, ScottGarland.BigInteger initialCost, ICondition unlockCondition, Dictionary<string, object> userInfo)
    {
        this.id = id;
        this.name = name;
        this.attackCooldown = attackCooldown;
        this.unlockCondition = unlockCondition;
        this.initialCost = initialCost;
        this.userInfo = userInfo;
    }

    public string Id
    {
        get { return this.id; }
    }

    public string Name
    {
        get { return this.name; }
    }

    public TimeSpan AttackCooldown
    {
        get { return this.attackCooldown; }
    }

    public ScottGarland.BigInteger InitialCost
    {
        get { return this.initialCost; }
    }

    public ICondition UnlockCondition
    {
        get { return this.unlockCondition; }
    }

    public Dictionary<string, object> UserInfo
    {
        get { return userInfo; }
    }

    /// <summary>
    /// returns InitialCost with talents.
    /// </summary>
    /// <param name="talentOwner"></param>
    /// <returns></returns>
    public ScottGarland.BigInteger GetInitialCostWithTalents(ITalentOwner talentOwner)
    {
        // Sum of the owner's DecreaseAllHeroCost talents, used as a percentage reduction.
        var decreasePercent = ScalarTalent.SumTalentsOfDouble<Talents.DecreaseAllHeroCost>(talentOwner);
        // The reduction becomes a multiplier with a floor of 1%: 30 gives (100 - 30) * 0.01 = 0.7,
        // while 150 gives max(1, -50) * 0.01 = 0.01, so the cost never drops to zero.
        var multiplier = Math.Max(1d, 100 - decreasePercent) * 0.01;

        return this.InitialCost.Multiply(multiplier);
    }

    public ScottGarland.BigInteger GetInitialDps()
    {
        // Level 1 maps to the first data row after the header.
        return DpsListForLevels(new[] { 1 })[0];
    }

    public ScottGarland.BigInteger GetInitialDpsWithTalents(ITalentOwner talentOwner)
    {
        return DpsListForLevelsWithTalents(new[] { 1 }, talentOwner)[0];
    }

    /// <summary>
    /// returns Dps for each level specified.
    /// `levels' must NOT be empty.
    /// </summary>
    /// <param name="levels"></param>
    /// <returns></returns>
    public List<ScottGarland.BigInteger> DpsListForLevels(int[] levels)
    {
        var result = new List<ScottGarland.BigInteger>();

        // Throws KeyNotFoundException when userInfo has no "table" entry; Converter can produce
        // such a hero because it falls back to an empty dictionary.
        var table = (string)this.userInfo["table"];
        // The table is read once from front to back, comparing each data row index i with the next
        // wanted level minus one, so levels must be ascending and distinct. For example {1, 3}
        // picks rows 0 and 2, but {3, 1} or {2, 2} match only one row, and levels past the last
        // row add nothing, so the result can be shorter than levels.
        using (var e = levels.Cast<int>().GetEnumerator())
        {
            if (e.MoveNext())
            {
                var i = 0;
                // Skip(1) drops the header line, and reading stops as soon as the last requested
                // level has been found.
                foreach (var line in StreamingAssetsReader.ReadLines(table).Skip(1))
                {
                    if (e.Current - 1 == i)
                    {
                        var fields = line.Split(',');
                        // The fifth column holds the DPS text; it goes through
                        // ExpNotationHelper.Normalize before being parsed as a BigInteger.
                        var dps = new ScottGarland.BigInteger(ExpNotationHelper.Normalize(fields[4]));
                        result.Add(dps);

                        if (!e.MoveNext()) break;
                    }

                    ++i;
                }
            }
        }

        return result;
    }

    public List<ScottGarland.BigInteger> DpsListForLevelsWithTalents(int[] levels, ITalentOwner talentOwner)
    {
        var ary = this.DpsListForLevels(levels);
        for (int i = 0; i < ary.Count; ++i)
        {
            // Each value first gets the party-wide and otomo-wide damage talents, then only those
            // IncreaseHeroDamage talents whose HeroId matches this hero.
            ary[i] = ary[i].AddTalentsAsPercent<Talents.IncreaseAllDamageParty, Talents.IncreaseAllDamageOtomo>(talentOwner)
                .AddTalentsAsPercent<Talents.IncreaseHeroDamage>(talentOwner, x => x.HeroId == this.Id);
        }

        return ary;
    }

    public class Converter : IValueConverter<object, HeroType>
    {
        public HeroType Convert(object value)
        {
            // Expects a string-keyed dictionary; a missing id, name, attack_cooldown or
            // initial_cost entry throws KeyNotFoundException.
            var source = (Dictionary<string, object>)value;

            var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(source["id"]);
            var name = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(source["name"]);
            var cooldown = MyValueConverterProvider.Default.GetConverter<object, TimeSpan>().Convert(source["attack_cooldown"]);
            var initialCost = MyValueConverterProvider.Default.GetConverter<object, ScottGarland.BigInteger>().Convert(source["initial_cost"]);
            // A hero with no unlock_condition entry uses the always-true condition.
            var unlockCondition = source.ContainsKey("unlock_condition")
                ? MyValueConverterProvider.Default.GetConverter<object, ICondition>().Convert(source["unlock_condition"])
                : Conditions.AlwaysTrue.Default;

            // user_info is optional and defaults to a new empty dictionary.
            var userInfo = (Dictionary<string, object>)source.GetValueOrDefaultLazy("user_info", () =>new Dictionary<string,object>());

            return new HeroType(id, name, cooldown, initialCost, unlockCondition, userInfo);
        }

        public object ConvertBack(HeroType value)
        {
            // One-way converter: ConvertBack always throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
