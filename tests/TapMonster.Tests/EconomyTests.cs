/*
 * Unit tests of the economy types, built without a game. A BigInteger wallet reports each change
 * as an event, and diamond arithmetic keeps purchased and free amounts apart. Talents are summed
 * per type and applied as percentages, formulas are built from JSON dictionaries, and a level is
 * clamped and mirrored into a reactive dictionary.
 */
using System.Collections.Generic;
using ScottGarland;
using UniRx;

public class EconomyTests
{
    [Fact]
    public void WalletSpendsOnlyWhatItHolds()
    {
        var wallet = new BigIntegerWallet(new BigInteger(100));
        var changes = new List<WalletAmountChangedEvent<BigInteger>>();
        // The subscription comes before any call, so every change event lands in the list in
        // order.
        wallet.ObserveAmountChanged().Subscribe(changes.Add);

        Assert.True(wallet.CanSpend(new BigInteger(100)));
        // A refused spend raises no event; only Spend and then Add are expected below.
        Assert.False(wallet.Spend(new BigInteger(101)));
        Assert.True(wallet.Spend(new BigInteger(30), "hero"));
        wallet.Add(new BigInteger(5));

        // 100 − 30 + 5 = 75; the spend event carries the delta −30 and the tag passed to Spend.
        Assert.Equal(new BigInteger(75), wallet.Amount);
        Assert.Equal(new[] { WalletAmountChangedEventType.Spend, WalletAmountChangedEventType.Add }, changes.ConvertAll(e => e.EventType));
        Assert.Equal(new BigInteger(-30), changes[0].DeltaAmount);
        Assert.Equal("hero", changes[0].Tag);
    }

    [Fact]
    public void DiamondsArePaidPurchasedFirstThenFree()
    {
        var arithmetic = new Diamond.Arithmetic();
        var held = arithmetic.Add(Diamond.CreatePurchasedDiamonds(5), Diamond.CreateFreeDiamonds(10));

        // Paying 8 takes the 5 purchased first, then 3 of the 10 free, leaving 0 purchased and 7
        // free; 7 free still compares below 8 purchased.
        var left = arithmetic.Substract(held, Diamond.CreateFreeDiamonds(8));

        Assert.Equal(0, left.PurchasedAmount);
        Assert.Equal(7, left.FreeAmount);
        Assert.True(arithmetic.Compare(left, Diamond.CreatePurchasedDiamonds(8)) < 0);
    }

    [Fact]
    public void TalentsAddUpAsPercentAndFollowChanges()
    {
        var owner = new TalentContainer();
        var bonus = new ReactiveProperty<double>(50);
        owner.Talents.Add(new Talents.IncreaseTapDamage(bonus));
        owner.Talents.Add(new Talents.IncreaseTapDamage(new ReactiveProperty<double>(50)));
        owner.Talents.Add(new Talents.CriticalChance(new ReactiveProperty<double>(7)));
        // Taken before the bonus changes, to show the sum updates without being asked again.
        var sum = owner.SumTalentsOfDoubleAsReactiveProperty<Talents.IncreaseTapDamage>();

        Assert.Equal(100, owner.SumTalentsOfDouble<Talents.IncreaseTapDamage>());
        // The two tap talents sum to 50 + 50 = 100%, so 100 becomes 200; the CriticalChance talent
        // is of another type and is left out.
        Assert.Equal(new BigInteger(200), new BigInteger(100).AddTalentsAsPercent<Talents.IncreaseTapDamage, ScalarTalent.MultiplicandArithmetics.BigInt, BigInteger>(ScalarTalent.MultiplicandArithmetics.BigInt.Default, owner));
        bonus.Value = 10;
        Assert.Equal(60, sum.Value);
        // With the bonus at 10 the tap talents sum to 60%, and each listed type multiplies in
        // turn: 300000 × 1.60 = 480000, then × 1.07 = 513600.
        Assert.Equal(513600, 300000.AddTalentsAsPercent<Talents.IncreaseTapDamage, Talents.CriticalChance>(owner));
        // 3000 × 1.60 × 1.07 = 5136; IncreaseTapDamageBySkill has no talents and changes nothing.
        Assert.Equal(5136, 3000.AddTalentsAsPercent<Talents.IncreaseTapDamage, Talents.CriticalChance, Talents.IncreaseTapDamageBySkill>(owner));
    }

    /// <summary>
    /// A lookup for ILevelOwner returns this object and any other type gets null; the level formula
    /// reads level 3 from it.
    /// </summary>
    class LevelOwner : ILevelOwner, IServiceProvider
    {
        public IReadOnlyReactiveProperty<int> Level { get; } = new ReactiveProperty<int>(3);
        public object GetService(Type type) { return type == typeof(ILevelOwner) ? this : null; }
    }

    [Fact]
    public void FormulasAreReadFromTheirJsonShape()
    {
        var formula = FormulaConverter.Default.Convert(MiniJSON.Json.Deserialize("{\"class\":\"linear_of_level\",\"slope\":2.5,\"intercept\":1}"));
        var constant = FormulaConverter.Default.Convert(MiniJSON.Json.Deserialize("{\"class\":\"constant\",\"value\":4}"));

        // 2.5 × level 3 + 1 = 8.5; the constant formula needs no owner, so null is passed.
        Assert.Equal(8.5, formula.CreateInstance(new LevelOwner()).Value);
        Assert.Equal(4, constant.CreateInstance(null).Value);
        Assert.Throws<InvalidOperationException>(() => FormulaConverter.Default.Convert(MiniJSON.Json.Deserialize("{\"class\":\"unknown\"}")));
    }

    [Fact]
    public void LevelStaysWithinItsRangeAndIsWrittenBack()
    {
        var source = new Dictionary<string, object> { { "level", 5L } }.ToReactiveDictionary();
        var level = new LevelContainer(source, "level", 1, 10, 1);

        // Values outside 1..10 are clamped, and the clamped value is written back under the key;
        // Convert.ToInt32 reads it whatever integer type is stored.
        level.Level.Value = 50;
        Assert.Equal(10, level.Level.Value);
        Assert.Equal(10, Convert.ToInt32(source["level"]));
        level.Level.Value = -3;
        Assert.Equal(1, level.Level.Value);
    }
}
