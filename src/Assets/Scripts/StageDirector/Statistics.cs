/*
 * Loads player statistics from a key/value dictionary into reactive properties and exposes each
 * one as a writable IReactiveProperty. Each statistic has a fixed key and a default used when the
 * key is absent. Counts and maxima are ints, gold and DPS are BigInteger, and the two "first"
 * markers are bools. All conversion from the stored object goes through
 * MyValueConverterProvider.Default. The class only holds state; updating a statistic means setting
 * Value on the property returned by its getter. No arithmetic, bounds or validation are applied to
 * any of these values.
 */
using System.Collections.Generic;
using UniRx;
using ScottGarland;
using Common.MyValueConverters;
using Common.Utilities;
using Common;
using Thing.Normal2D.Talent.SimpleCalcurators;
using UnityGameMasterpiece.Thing.Normal2D.Talent;
using Thing.Normal2D.Talent.UnityGameMasterpiece;
using Thing.Normal2D.Talent;
public class Statistics : DisposableBase {
    private IReactiveProperty<int> enemyKillCount;
    private IReactiveProperty<int> bossKillCount;
    private IReactiveProperty<BigInteger> totalGold;
    private IReactiveProperty<int> maxRound;
    private IReactiveProperty<int> tapCount;
    private IReactiveProperty<int> maxMonsterCount;
    private IReactiveProperty<BigInteger> maxDps;
    private IReactiveProperty<int> prestigeCount;
    private IReactiveProperty<int> fairyGiftCount;
    private IReactiveProperty<int> totalHeroLevelUp;
    private IReactiveProperty<int> totalMonsterLevelUp;
    private IReactiveProperty<bool> firstEgg;
    private IReactiveProperty<bool> firstSkill;

    /// <summary>
    /// Each statistic is looked up under its own snake_case key in a reactive copy of source.
    /// </summary>
    public Statistics(Dictionary<string, object> source) {
        ReactiveDictionary<string, object> dict = source.ToReactiveDictionary();
        enemyKillCount = dict.ValueAsReactiveProperty("enemy_kill_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        bossKillCount = dict.ValueAsReactiveProperty("boss_kill_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        // The default is the string "0", which the converter turns into a BigInteger, as it does
        // for max_dps.
        totalGold = dict.ValueAsReactiveProperty("total_gold", "0").SelectReactiveProperty<object, BigInteger>(MyValueConverterProvider.Default);
        maxRound = dict.ValueAsReactiveProperty("max_round", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        tapCount = dict.ValueAsReactiveProperty("tap_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        maxMonsterCount = dict.ValueAsReactiveProperty("max_monster_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        maxDps = dict.ValueAsReactiveProperty("max_dps", "0").SelectReactiveProperty<object, BigInteger>(MyValueConverterProvider.Default);
        prestigeCount = dict.ValueAsReactiveProperty("prestige_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        fairyGiftCount = dict.ValueAsReactiveProperty("fairy_gift_count", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        totalHeroLevelUp = dict.ValueAsReactiveProperty("total_hero_level_up", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        totalMonsterLevelUp = dict.ValueAsReactiveProperty("total_monster_level_up", 0).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        // The default here is the integer 0 rather than false, so the converter must turn it into
        // a bool.
        firstEgg = dict.ValueAsReactiveProperty("first_egg", 0).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
        firstSkill = dict.ValueAsReactiveProperty("first_skill", false).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
    }

    /// <summary>
    /// Getters return the writable property itself, so callers can both observe changes and assign
    /// new values.
    /// </summary>
    public IReactiveProperty<int> EnemyKillCount {
        get { return enemyKillCount; }
    }

    public IReactiveProperty<int> BossKillCount {
        get { return bossKillCount; }
    }

    /// <summary>
    /// Total gold is BigInteger because gold amounts in this game can exceed the range of int.
    /// </summary>
    public IReactiveProperty<BigInteger> TotalGold {
        get { return totalGold; }
    }

    public IReactiveProperty<int> MaxRound {
        get { return maxRound; }
    }

    public IReactiveProperty<int> TapCount {
        get { return tapCount; }
    }

    public IReactiveProperty<int> MaxMonsterCount {
        get { return maxMonsterCount; }
    }

    public IReactiveProperty<BigInteger> MaxDps {
        get { return maxDps; }
    }

    public IReactiveProperty<int> PrestigeCount {
        get { return prestigeCount; }
    }

    public IReactiveProperty<int> FairyGiftCount {
        get { return fairyGiftCount; }
    }

    public IReactiveProperty<int> TotalHeroLevelUp {
        get { return totalHeroLevelUp; }
    }

    public IReactiveProperty<int> TotalMonsterLevelUp {
        get { return totalMonsterLevelUp; }
    }

    /// <summary>
    /// Same object as the firstEgg field; assigning Value through it replaces the stored flag.
    /// </summary>
    public IReactiveProperty<bool> FirstEgg {
        get { return firstEgg; }
    }

    public IReactiveProperty<bool> FirstSkill {
        get { return firstSkill; }
    }
}
