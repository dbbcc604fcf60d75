/*
 * Holds the player's stage position (round, wave and boss state) as reactive properties read from
 * a key/value dictionary, and derives gold and enemy HP from it. Round and wave are kept in
 * RangeProperty objects, and their changes are pushed back into the dictionary-backed properties.
 * RoundInfoProperty joins both into one settable RoundInfo, and the public Round and Wave views
 * are derived from it. HP comes from a CSV table indexed by round, and every gold amount is
 * derived from that HP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using ScottGarland;
using Common.MyValueConverters;
using Common.Utilities;
using Common;
using Thing.Normal2D.Talent.SimpleCalcurators;
using UnityGameMasterpiece.Thing.Normal2D.Talent;
using Thing.Normal2D.Talent.UnityGameMasterpiece;
public class StageProgress : DisposableBase {
    /// <summary>
    /// Upper bound given to the round RangeProperty; the lower bound is 0.
    /// </summary>
    private const int MAX_ROUND = 2000;
    private const int MAX_WAVE = 10;
    private StageProgress.RoundInfoProperty roundInfo;
    private IReadOnlyReactiveProperty<int> readOnlyRound;
    private IReadOnlyReactiveProperty<int> readOnlyWave;
    private IReactiveProperty<bool> boss;
    private IReactiveProperty<bool> bossCanceled;
    private ReadOnlyReactiveProperty<bool> isBoss;
    private ReadOnlyReactiveProperty<BigInteger> baseGold;

    /// <summary>
    /// Reads the keys "round", "wave" and "boss", which default to 1, 1 and false when absent, and
    /// converts them with MyValueConverterProvider.Default.
    /// </summary>
    public StageProgress(Dictionary<string, object> source) {
        ReactiveDictionary<string, object> dict = source.ToReactiveDictionary();
        IReactiveProperty<int> round = dict.ValueAsReactiveProperty("round", 1).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        IReactiveProperty<int> wave = dict.ValueAsReactiveProperty("wave", 1).SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
        boss = dict.ValueAsReactiveProperty("boss", false).SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);
        // bossCanceled is not read from the dictionary; it starts with the loaded boss value.
        bossCanceled = new ReactiveProperty<bool>(boss.Value).AddTo(Disposables);

        RangeProperty<int> roundRange = new RangeProperty<int>(round.Value, 0, MAX_ROUND).AddTo(Disposables);
        // Changes to roundRange are pushed into round, which is the dictionary-backed property.
        roundRange.SubscribeToProperty<int>(round).AddTo(Disposables);
        RangeProperty<int> waveRange = new RangeProperty<int>(wave.Value, 0, MAX_WAVE).AddTo(Disposables);
        waveRange.SubscribeToProperty<int>(wave).AddTo(Disposables);

        roundInfo = new StageProgress.RoundInfoProperty(roundRange, waveRange);
        // Round and Wave are taken from the combined stream, seeded with the current range values.
        readOnlyRound = roundInfo.Select(info => info.Round).ToReadOnlyReactivePropertySafe(roundRange.Value).AddTo(Disposables);
        readOnlyWave = roundInfo.Select(info => info.Wave).ToReadOnlyReactivePropertySafe(waveRange.Value).AddTo(Disposables);
        // True only while boss is true and bossCanceled is false; DistinctUntilChanged suppresses
        // repeated equal values.
        isBoss = Observable.CombineLatestAllTrue(boss, bossCanceled.Select(x => !x))
            .DistinctUntilChanged()
            .ToReadOnlyReactivePropertySafe()
            .AddTo(Disposables);
        // Recomputed on each round change, which reads the HP table again through GetBaseGold.
        baseGold = roundRange.Select(r => GetBaseGold(r)).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
    }

    public IReactiveProperty<RoundInfo> RoundInfo {
        get { return roundInfo; }
    }

    public IReadOnlyReactiveProperty<int> Round {
        get { return readOnlyRound; }
    }

    public IReadOnlyReactiveProperty<int> Wave {
        get { return readOnlyWave; }
    }

    public IReactiveProperty<bool> Boss {
        get { return boss; }
    }

    public IReactiveProperty<bool> BossCanceled {
        get { return bossCanceled; }
    }

    public IReadOnlyReactiveProperty<bool> IsBoss {
        get { return isBoss; }
    }

    public IReadOnlyReactiveProperty<BigInteger> BaseGold {
        get { return baseGold; }
    }

    /// <summary>
    /// Skips the header line and takes data row round-1, column index 1. For example, round 3 reads
    /// the fourth line of the file. A round below 1 or beyond the last row makes ElementAt throw.
    /// The text is normalized by ExpNotationHelper before it is parsed as a BigInteger.
    /// </summary>
    public static BigInteger GetZakoHP(int round) {
        int index = round - 1;
        string line = StreamingAssetsReader.ReadLines("zako_hp.csv").Skip(1).ElementAt(index);
        string hp = line.Split(new char[] { ',' })[1];
        hp = ExpNotationHelper.Normalize(hp);
        return new BigInteger(hp);
    }

    /// <summary>
    /// The factor grows by 0.0009 per round up to round 150 and is then fixed. Round 10 gives 0.04
    /// + 0.009 = 0.049 times HP; round 150 and later give 0.175. The result is raised to at least
    /// 1.
    /// </summary>
    public static BigInteger GetBaseGold(int round) {
        BigInteger gold = GetZakoHP(round).Multiply(0.04 + 0.0009 * Math.Min(round, 150));
        if (gold < (BigInteger)1) {
            gold = (BigInteger)1;
        }
        return gold;
    }

    /// <summary>
    /// Eight times the base gold for the given round, then increased by the party and otomo
    /// boss-gold talents as percentages.
    /// </summary>
    public static BigInteger GetBossGold(int round, ITalentOwner talentOwner) {
        BigInteger gold = GetBaseGold(round);
        gold *= (BigInteger)8;
        gold = ScalarTalent.AddTalentsAsPercent<Talents.IncreaseBossGoldParty, Talents.IncreaseBossGoldOtomo>(gold, talentOwner);
        return gold;
    }

    /// <summary>
    /// Uses the cached baseGold of the current round rather than recomputing it.
    /// </summary>
    public BigInteger GetZakoGold(ITalentOwner talentOwner) {
        return ScalarTalent.AddTalentsAsPercent<Talents.IncreaseZakoGoldParty, Talents.IncreaseZakoGoldOtomo>(baseGold.Value, talentOwner);
    }

    /// <summary>
    /// Ten times the current base gold, then increased by the treasure-gold talents.
    /// </summary>
    public BigInteger GetTreasureGold(ITalentOwner talentOwner) {
        BigInteger gold = baseGold.Value;
        gold *= (BigInteger)10;
        gold = ScalarTalent.AddTalentsAsPercent<Talents.IncreaseTreasureGoldParty, Talents.IncreaseTreasureGoldOtomo>(gold, talentOwner);
        return gold;
    }

    public BigInteger GetCurrentZakoHP() {
        return GetZakoHP(readOnlyRound.Value);
    }

    /// <summary>
    /// The multiplier cycles every five rounds. Round 1 gives 2, round 2 gives 4, round 3 gives 6
    /// and round 4 gives 7. Round 5, or any multiple of 5, hits the default case and gives 10.
    /// Round 7 has a remainder of 2, so its boss has 4 times the zako HP.
    /// </summary>
    public BigInteger GetCurrentBossHP() {
        int multiplier;
        switch (readOnlyRound.Value % 5) {
        case 1:
            multiplier = 2;
            break;
        case 2:
            multiplier = 4;
            break;
        case 3:
            multiplier = 6;
            break;
        case 4:
            multiplier = 7;
            break;
        default:
            multiplier = 10;
            break;
        }
        return GetCurrentZakoHP() * (BigInteger)multiplier;
    }

    /// <summary>
    /// Writing roundInfo sets round and wave together, and the boss flags are cleared afterwards.
    /// </summary>
    public void ResetProgress() {
        roundInfo.Value = new RoundInfo(1, 1);
        boss.Value = false;
        bossCanceled.Value = false;
    }

    /// <summary>
    /// Presents two separate int properties as a single RoundInfo property. Share makes all
    /// subscribers use one CombineLatest subscription.
    /// </summary>
    private class RoundInfoProperty : IReactiveProperty<RoundInfo>, IObservable<RoundInfo>, IReadOnlyReactiveProperty<RoundInfo> {
        private IReactiveProperty<int> round;
        private IReactiveProperty<int> wave;
        private IObservable<RoundInfo> observable;

        public RoundInfoProperty(IReactiveProperty<int> round, IReactiveProperty<int> wave) {
            this.round = round;
            this.wave = wave;
            observable = Observable.CombineLatest(round, wave, (int r, int w) => new RoundInfo(r, w)).Share();
        }

        public RoundInfo Value {
            get { return new RoundInfo(round.Value, wave.Value); }
            // Round is written before wave, so subscribers first see the new round paired with the
            // old wave, then the final pair.
            set {
                round.Value = value.Round;
                wave.Value = value.Wave;
            }
        }

        public bool HasValue {
            get { return round.HasValue && wave.HasValue; }
        }

        public IDisposable Subscribe(IObserver<RoundInfo> observer) {
            return observable.Subscribe(observer);
        }
    }
}
