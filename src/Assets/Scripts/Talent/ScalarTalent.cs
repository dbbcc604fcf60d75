/*
 * Sums numeric bonuses from a talent owner's talents and applies them to int, double, BigInteger
 * and TimeSpan values, either once or as UniRx read-only reactive properties that recompute when
 * their inputs change. Two small arithmetic interfaces supply the operations. One gives zero, add
 * and subtract for summing, and the other scales a value by a double for percentage effects; each
 * implementing class has one stateless shared instance. SumTalents is the core: it walks the
 * owner's talents, keeps those of the requested talent type that pass a predicate, and folds their
 * values. The percentage methods read their percent talents as double sums, multiply the target
 * value by a combined factor and then by a power of 0.01, and the typed wrappers at the end only
 * pick the matching shared instance and forward to the generic versions.
 */
using System;
using ScottGarland;
using UniRx;

public static class ScalarTalent
{
    /// <summary>
    /// Supplies the additive operations SumTalents needs for a value type, so one generic fold can
    /// serve int, double and BigInteger alike.
    /// </summary>
    public interface IScalarArithmetic<T>
    {
        /// <summary>
        /// Zero seeds every sum and is also the result when no talent matches, so it has to be the
        /// identity for Add; the reactive sums use it as their initial value too.
        /// </summary>
        T Zero();
        T Add(T lhs, T rhs);
        /// <summary>
        /// Only the reactive SubstractTalents overloads call this; percentage reductions go through
        /// IMultiplicandArithmetic instead and never subtract directly.
        /// </summary>
        T Substract(T lhs, T rhs);
    }

    /// <summary>
    /// Scales a value by a double factor. Every percentage method calls Multiply twice, first with
    /// the combined percent factor and then with 0.01, 0.0001 or 0.000001, so an implementation
    /// that rounds or truncates does so after each of the two calls.
    /// </summary>
    public interface IMultiplicandArithmetic<T>
    {
        T Multiply(T lhs, double rhs);
    }

    public static class ScalarArithmetics
    {
        /// <summary>
        /// Int arithmetic uses plain int addition and subtraction; in the default unchecked context
        /// a sum past the int range wraps around instead of throwing.
        /// </summary>
        public class Int : IScalarArithmetic<int>
        {
            /// <summary>
            /// Shared instance used by the typed wrappers; the class holds no fields, so one
            /// instance serves every caller.
            /// </summary>
            public static readonly Int Default = new Int();

            public int Zero()
            {
                return 0;
            }

            public int Add(int lhs, int rhs)
            {
                return lhs + rhs;
            }

            public int Substract(int lhs, int rhs)
            {
                return lhs - rhs;
            }
        }

        /// <summary>
        /// Double arithmetic with IEEE rounding, so adding many fractional talent values can differ
        /// slightly from the exact decimal total.
        /// </summary>
        public class Double : IScalarArithmetic<double>
        {
            public static readonly Double Default = new Double();

            public double Zero()
            {
                return 0;
            }

            public double Add(double lhs, double rhs)
            {
                return lhs + rhs;
            }

            public double Substract(double lhs, double rhs)
            {
                return lhs - rhs;
            }
        }

        /// <summary>
        /// BigInteger arithmetic through the ScottGarland type's operators; Zero returns that
        /// library's zero constant, not a converted literal.
        /// </summary>
        public class BigInt : IScalarArithmetic<BigInteger>
        {
            public static readonly BigInt Default = new BigInt();

            public BigInteger Zero()
            {
                return BigIntegerConstants.Zero;
            }

            public BigInteger Add(BigInteger lhs, BigInteger rhs)
            {
                return lhs + rhs;
            }

            public BigInteger Substract(BigInteger lhs, BigInteger rhs)
            {
                return lhs - rhs;
            }
        }
    }

    public static class MultiplicandArithmetics
    {
        /// <summary>
        /// Truncating int scaling: the product is computed in double and cast back, which drops the
        /// fraction toward zero, e.g. 7 × 1.15 = 8.05 becomes 8 and -7 × 1.15 becomes -8.
        /// </summary>
        public class Int : IMultiplicandArithmetic<int>
        {
            public static readonly Int Default = new Int();

            public int Multiply(int lhs, double rhs)
            {
                return (int)(lhs * rhs);
            }
        }

        /// <summary>
        /// Plain double product; the only rounding is the IEEE rounding of each multiplication.
        /// </summary>
        public class Double : IMultiplicandArithmetic<double>
        {
            public static readonly Double Default = new Double();

            public double Multiply(double lhs, double rhs)
            {
                return lhs * rhs;
            }
        }

        /// <summary>
        /// Delegates to the BigInteger type's own Multiply overload that takes a double, so any
        /// rounding of the fractional part is decided there.
        /// </summary>
        public class BigInt : IMultiplicandArithmetic<BigInteger>
        {
            public static readonly BigInt Default = new BigInt();

            public BigInteger Multiply(BigInteger lhs, double rhs)
            {
                return lhs.Multiply(rhs);
            }
        }


        /// <summary>
        /// Scales a TimeSpan through its tick count. The double product is cast to long, so a
        /// fraction of a tick is dropped toward zero, e.g. 3 ticks × 0.5 = 1.5 gives 1 tick.
        /// </summary>
        public class Time : IMultiplicandArithmetic<TimeSpan>
        {
            public static readonly Time Default = new Time();

            public TimeSpan Multiply(TimeSpan lhs, double rhs)
            {
                return new TimeSpan((long) (lhs.Ticks * rhs));
            }
        }
    }

    /// <summary>
    /// Holds one cached always-true predicate per talent type, so the overloads without a filter
    /// reuse a single delegate per T instead of creating a new lambda on each call.
    /// </summary>
    static class Stubs<T>
    {
        public static readonly Func<T, bool> AlwaysTrue = (_) => true;
    }

    /// <summary>
    /// Unfiltered form: every talent of type T counts toward the sum.
    /// </summary>
    public static TV SumTalents<T, TA, TV>(this ITalentOwner source, TA arithmetic)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        return source.SumTalents<T, TA, TV>(arithmetic, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Folds talent values in the order source.Talents yields them. Talents of other types are
    /// skipped before predicate runs, so predicate only ever sees T instances, and duplicate
    /// talents each add their value. With values 5 and 3 accepted and a talent worth 10 rejected by
    /// predicate, the result is 8.
    /// </summary>
    public static TV SumTalents<T, TA, TV>(this ITalentOwner source, TA arithmetic, Func<T, bool> predicate)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        // Starting from Zero means an owner with no talents, or none of type T that pass
        // predicate, yields Zero, e.g. 0 for int, rather than failing.
        var sum = arithmetic.Zero();

        foreach (var talent in source.Talents)
        {
            // The is-test guards the explicit cast below, so talents of other types never reach
            // the cast.
            if (talent is T)
            {
                var scalarTalent = (T) talent;
                if (predicate(scalarTalent))
                {
                    // Each accepted talent's Value is read at this moment; later changes to it do
                    // not alter the total already returned.
                    sum = arithmetic.Add(sum, scalarTalent.Value);
                }
            }
        }

        return sum;
    }

    public static ReadOnlyReactiveProperty<TV> SumTalentsAsReactiveProperty<T, TA, TV>(this ITalentOwner source, TA arithmetic)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        return source.SumTalentsAsReactiveProperty<T, TA, TV>(arithmetic, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Builds a live sum. ObserveChanges receives a filter that accepts only T talents passing
    /// predicate, and each value from the resulting trigger makes SumTalents recount the whole
    /// talent list instead of adjusting the previous total. The predicate therefore runs both in
    /// this filter and again during every recount, so it should give the same answer for the same
    /// talent in both places.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> SumTalentsAsReactiveProperty<T, TA, TV>(this ITalentOwner source, TA arithmetic, Func<T, bool> predicate)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        var trigger = source.ObserveChanges(talent =>
        {
            // Talents of other types return false before predicate is called, matching the check
            // order in SumTalents.
            if (talent is T)
            {
                var scalarTalent = (T) talent;
                return predicate(scalarTalent);
            }
            return false;
        });
        // The trigger's payload is discarded; only the fact that something changed matters,
        // because the total is rebuilt from the current talents. arithmetic.Zero() is passed as
        // the property's initial value.
        return trigger
            .Select(_ => source.SumTalents<T, TA, TV>(arithmetic, predicate))
            .ToReadOnlyReactivePropertySafe(arithmetic.Zero());
    }

    /// <summary>
    /// Adds the unfiltered sum of T talents to source once; nothing is observed afterwards, e.g. 10
    /// with talents worth 2 and 3 gives 15.
    /// </summary>
    public static TV AddTalents<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        var talent = talentOwner.SumTalents<T, TA, TV>(arithmetic);
        return arithmetic.Add(source, talent);
    }

    public static ReadOnlyReactiveProperty<TV> AddTalents<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        return source.AddTalents<T, TA, TV>(arithmetic, talentOwner, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Each call creates its own live talent sum, so each returned property is tied to a separate
    /// sum rather than to one sum shared between callers.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> AddTalents<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        var talent = talentOwner.SumTalentsAsReactiveProperty<T, TA, TV>(arithmetic, predicate);
        // UniRx CombineLatest emits once both the source and the live sum have produced a value,
        // then again whenever either emits, so the result follows both. source.Value is read once
        // here and becomes the initial value.
        return source
            .CombineLatest(talent, (src, x) => arithmetic.Add(src, x))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    public static ReadOnlyReactiveProperty<TV> SubstractTalents<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        return source.SubstractTalents<T, TA, TV>(arithmetic, talentOwner, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Same wiring as the reactive AddTalents but subtracts the live sum, e.g. source 100 with
    /// talents totalling 30 gives 70; with talents totalling 130 the result is -30, since nothing
    /// here clamps it.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> SubstractTalents<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<TV>
        where TA : IScalarArithmetic<TV>
    {
        var talent = talentOwner.SumTalentsAsReactiveProperty<T, TA, TV>(arithmetic, predicate);
        return source
            .CombineLatest(talent, (src, x) => arithmetic.Substract(src, x))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    public static TV AddTalentsAsPercent<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        return source.AddTalentsAsPercent<T, TA, TV>(arithmetic, talentOwner, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Treats the filtered sum as a percentage bonus on top of source.
    /// </summary>
    public static TV AddTalentsAsPercent<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent = talentOwner.SumTalentsOfDouble<T>(predicate);
        // Source is first multiplied by the whole-number factor (100 + percent), then by 0.01. For
        // Int arithmetic each step truncates, e.g. 7 with 15 percent gives 805, then 8.05
        // truncated to 8. With no matching talents percent is 0, so the factor pair is 100 and
        // 0.01.
        return arithmetic.Multiply(arithmetic.Multiply(source, (100 + percent)), 0.01);
    }

    /// <summary>
    /// Two bonus groups stack multiplicatively, not additively: the factor is (100 + p1)(100 + p2),
    /// scaled by 0.0001. With source 200, p1 10 and p2 20 the product is 200 × 110 × 120 =
    /// 2,640,000, then 264, whereas adding the percents would give 260. Neither group is filtered.
    /// </summary>
    public static TV AddTalentsAsPercent<T1, T2, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent1 = talentOwner.SumTalentsOfDouble<T1>();
        var percent2 = talentOwner.SumTalentsOfDouble<T2>();
        // Both factors are multiplied in double before touching source, so the per-step truncation
        // of Int arithmetic happens only twice, not once per group.
        return arithmetic.Multiply(arithmetic.Multiply(source, (100 + percent1) * (100 + percent2)), 0.0001);
    }

    /// <summary>
    /// Three-group version of the stacked bonus; the scale 0.0001 × 0.01 is one 0.01 per group,
    /// e.g. 100.0 with 10 percent in each group gives about 133.1.
    /// </summary>
    public static TV AddTalentsAsPercent<T1, T2, T3, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent1 = talentOwner.SumTalentsOfDouble<T1>();
        var percent2 = talentOwner.SumTalentsOfDouble<T2>();
        var percent3 = talentOwner.SumTalentsOfDouble<T3>();
        return arithmetic.Multiply(arithmetic.Multiply(source, (100 + percent1) * (100 + percent2) * (100 + percent3)), 0.0001 * 0.01);
    }

    /// <summary>
    /// Reactive unfiltered form; the always-true stub keeps the percentage logic in the filtered
    /// overload only.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> AddTalentsAsPercent<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        return source.AddTalentsAsPercent<T, TA, TV>(arithmetic, talentOwner, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Recomputes source × (100 + x) × 0.01 whenever the source or the live percent sum emits; the
    /// first output waits for both, and source.Value at call time is the initial value.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> AddTalentsAsPercent<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T>(predicate);
        return source.CombineLatest(percent, (src, x) => arithmetic.Multiply(arithmetic.Multiply(src, (100 + x)), 0.01))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    /// <summary>
    /// The two live percent sums are separate properties combined with the source in one
    /// CombineLatest, so a change in any of the three recomputes the stacked factor (100 + x1)(100
    /// + x2) × 0.0001.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> AddTalentsAsPercent<T1, T2, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent1 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T1>();
        var percent2 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T2>();
        return source.CombineLatest(percent1, percent2, (src, x1, x2) => arithmetic.Multiply(arithmetic.Multiply(src, (100 + x1) * (100 + x2)), 0.0001))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    /// <summary>
    /// Three-source version of the stacked live bonus; each group gets its own live sum, and the
    /// 0.0001 × 0.01 scale matches three 0.01 steps.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> AddTalentsAsPercent<T1, T2, T3, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent1 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T1>();
        var percent2 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T2>();
        var percent3 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T3>();
        return source.CombineLatest(percent1, percent2, percent3, (src, x1, x2, x3) => arithmetic.Multiply(arithmetic.Multiply(src, (100 + x1) * (100 + x2) * (100 + x3)), 0.0001 * 0.01))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    /// <summary>
    /// Unfiltered percentage reduction with a floor on the share that remains.
    /// </summary>
    public static TV SubstractTalentsAsPercent<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        return source.SubstractTalentsAsPercent<T, TA, TV>(arithmetic, talentOwner, minPercent, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Applies the filtered sum as a reduction: the remaining share is 100 - percent, raised to
    /// minPercent if lower, then source is scaled by it and by 0.01.
    /// </summary>
    public static TV SubstractTalentsAsPercent<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent = talentOwner.SumTalentsOfDouble<T>(predicate);
        // With source 200, percent 30 and minPercent 10 the factor is 70 and the result 140; with
        // percent 95 the floor lifts the factor to 10 and the result is 20. A negative percent sum
        // raises the factor above 100.
        return arithmetic.Multiply(arithmetic.Multiply(source, Math.Max(100 - percent, minPercent)), 0.01);
    }

    /// <summary>
    /// Two reduction groups are summed, not multiplied, before the floor, unlike the stacked bonus
    /// overloads: with p1 30 and p2 50 the remaining share is 20, or minPercent if that is larger,
    /// e.g. 25.
    /// </summary>
    public static TV SubstractTalentsAsPercent<T1, T2, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent1 = talentOwner.SumTalentsOfDouble<T1>();
        var percent2 = talentOwner.SumTalentsOfDouble<T2>();
        return arithmetic.Multiply(arithmetic.Multiply(source, Math.Max(100 - percent1 - percent2, minPercent)), 0.01);
    }

    public static ReadOnlyReactiveProperty<TV> SubstractTalentsAsPercent<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        return source.SubstractTalentsAsPercent<T, TA, TV>(arithmetic, talentOwner, minPercent, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Live version of the floored reduction; minPercent is captured once and applied again on
    /// every recomputation.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> SubstractTalentsAsPercent<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T>(predicate);
        return source.CombineLatest(percent, (src, x) => arithmetic.Multiply(arithmetic.Multiply(src, Math.Max(100 - x, minPercent)), 0.01))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    /// <summary>
    /// Both live sums are subtracted from 100 together and floored by the captured minPercent each
    /// time any of the three sources emits.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> SubstractTalentsAsPercent<T1, T2, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent1 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T1>();
        var percent2 = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T2>();
        return source.CombineLatest(percent1, percent2, (src, x1, x2) => arithmetic.Multiply(arithmetic.Multiply(src, Math.Max(100 - x1 - x2, minPercent)), 0.01))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }

    public static TV MultiplyTalentsAsPercent<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        return source.MultiplyTalentsAsPercent<T, TA, TV>(arithmetic, talentOwner, Stubs<T>.AlwaysTrue);
    }

    /// <summary>
    /// Uses the filtered sum directly as the share of source to keep, with no 100 offset: 50
    /// percent of 80 is 80 × 50 × 0.01 = 40.
    /// </summary>
    public static TV MultiplyTalentsAsPercent<T, TA, TV>(this TV source, TA arithmetic, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent = talentOwner.SumTalentsOfDouble<T>(predicate);
        // With no matching talents the sum is 0, so the result is zero rather than source, and no
        // floor applies.
        return arithmetic.Multiply(arithmetic.Multiply(source, percent), 0.01);
    }

    public static ReadOnlyReactiveProperty<TV> MultiplyTalentsAsPercent<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        return source.MultiplyTalentsAsPercent<T, TA, TV>(arithmetic, talentOwner, Stubs<T>.AlwaysTrue);
    }
    
    /// <summary>
    /// Live form of the direct percentage; while no matching talent exists the property holds zero.
    /// </summary>
    public static ReadOnlyReactiveProperty<TV> MultiplyTalentsAsPercent<T, TA, TV>(this IReadOnlyReactiveProperty<TV> source, TA arithmetic, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
        where TA : IMultiplicandArithmetic<TV>
    {
        var percent = talentOwner.SumTalentsOfDoubleAsReactiveProperty<T>(predicate);
        return source.CombineLatest(percent, (src, x) => arithmetic.Multiply(arithmetic.Multiply(src, x), 0.01))
            .ToReadOnlyReactivePropertySafe(source.Value);
    }
    #region 以下派生関数
    /// <summary>
    /// Fixes the arithmetic to the shared ScalarArithmetics.Int instance, so int talent sums use
    /// plain int addition.
    /// </summary>
    public static int SumTalentsOfInt<T>(this ITalentOwner source)
        where T : IScalarTalent<int>
    {
        return source.SumTalents<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default);
    }
    public static int SumTalentsOfInt<T>(this ITalentOwner source, Func<T, bool> predicate)
        where T : IScalarTalent<int>
    {
        return source.SumTalents<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default, predicate);
    }
    /// <summary>
    /// Live int sum, starting at 0 and recounted on each relevant talent change.
    /// </summary>
    public static ReadOnlyReactiveProperty<int> SumTalentsOfIntAsReactiveProperty<T>(this ITalentOwner source)
        where T : IScalarTalent<int>
    {
        return source.SumTalentsAsReactiveProperty<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default);
    }
    public static ReadOnlyReactiveProperty<int> SumTalentsOfIntAsReactiveProperty<T>(this ITalentOwner source, Func<T, bool> predicate)
        where T : IScalarTalent<int>
    {
        return source.SumTalentsAsReactiveProperty<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default, predicate);
    }

    /// <summary>
    /// Double sums feed every percentage method in this class, which read their percent talents
    /// through these overloads or their reactive counterparts.
    /// </summary>
    public static double SumTalentsOfDouble<T>(this ITalentOwner source)
        where T : IScalarTalent<double>
    {
        return source.SumTalents<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default);
    }

    public static double SumTalentsOfDouble<T>(this ITalentOwner source, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SumTalents<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default, predicate);
    }

    /// <summary>
    /// Reactive double sum used by the live percentage methods; it starts at 0.
    /// </summary>
    public static ReadOnlyReactiveProperty<double> SumTalentsOfDoubleAsReactiveProperty<T>(this ITalentOwner source)
        where T : IScalarTalent<double>
    {
        return source.SumTalentsAsReactiveProperty<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default);
    }

    public static ReadOnlyReactiveProperty<double> SumTalentsOfDoubleAsReactiveProperty<T>(this ITalentOwner source, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SumTalentsAsReactiveProperty<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default, predicate);
    }

    /// <summary>
    /// BigInteger sum that starts from the library's zero constant.
    /// </summary>
    public static BigInteger SumTalentsOfBigInt<T>(this ITalentOwner source)
        where T : IScalarTalent<BigInteger>
    {
        return source.SumTalents<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default);
    }

    public static BigInteger SumTalentsOfBigInt<T>(this ITalentOwner source, Func<T, bool> predicate)
        where T : IScalarTalent<BigInteger>
    {
        return source.SumTalents<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default, predicate);
    }

    public static ReadOnlyReactiveProperty<BigInteger> SumTalentsOfBigIntAsReactiveProperty<T>(this ITalentOwner source)
        where T : IScalarTalent<BigInteger>
    {
        return source.SumTalentsAsReactiveProperty<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default);
    }

    public static ReadOnlyReactiveProperty<BigInteger> SumTalentsOfBigIntAsReactiveProperty<T>(this ITalentOwner source, Func<T, bool> predicate)
        where T : IScalarTalent<BigInteger>
    {
        return source.SumTalentsAsReactiveProperty<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default, predicate);
    }

    /// <summary>
    /// One-shot addition on a plain double; the talent sum is taken at call time and never updated.
    /// </summary>
    public static double AddTalents<T>(this double source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalents<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default, talentOwner);
    }

    public static int AddTalents<T>(this int source, ITalentOwner talentOwner)
        where T : IScalarTalent<int>
    {
        return source.AddTalents<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default, talentOwner);
    }

    /// <summary>
    /// One-shot BigInteger addition of the unfiltered talent sum.
    /// </summary>
    public static BigInteger AddTalents<T>(this BigInteger source, ITalentOwner talentOwner)
        where T : IScalarTalent<BigInteger>
    {
        return source.AddTalents<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default, talentOwner);
    }

    /// <summary>
    /// Live double addition; see the generic version for when its first value appears.
    /// </summary>
    public static ReadOnlyReactiveProperty<double> AddTalents<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalents<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default, talentOwner);
    }
    public static ReadOnlyReactiveProperty<double> AddTalents<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalents<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Live int addition, with the same wrap-around rule as the int sum.
    /// </summary>
    public static ReadOnlyReactiveProperty<int> AddTalents<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner)
        where T : IScalarTalent<int>
    {
        return source.AddTalents<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default, talentOwner);
    }
    public static ReadOnlyReactiveProperty<int> AddTalents<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<int>
    {
        return source.AddTalents<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default, talentOwner, predicate);
    }

    public static ReadOnlyReactiveProperty<BigInteger> AddTalents<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner)
        where T : IScalarTalent<BigInteger>
    {
        return source.AddTalents<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default, talentOwner);
    }
    public static ReadOnlyReactiveProperty<BigInteger> AddTalents<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<BigInteger>
    {
        return source.AddTalents<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Live double subtraction of the unfiltered sum.
    /// </summary>
    public static ReadOnlyReactiveProperty<double> SubstractTalents<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalents<T, ScalarArithmetics.Double, double>(ScalarArithmetics.Double.Default, talentOwner);
    }

    /// <summary>
    /// Live int subtraction; the result goes negative when the talents outweigh the source.
    /// </summary>
    public static ReadOnlyReactiveProperty<int> SubstractTalents<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner)
        where T : IScalarTalent<int>
    {
        return source.SubstractTalents<T, ScalarArithmetics.Int, int>(ScalarArithmetics.Int.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<BigInteger> SubstractTalents<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner)
        where T : IScalarTalent<BigInteger>
    {
        return source.SubstractTalents<T, ScalarArithmetics.BigInt, BigInteger>(ScalarArithmetics.BigInt.Default, talentOwner);
    }

    /// <summary>
    /// Single-group int bonus through the truncating int path, e.g. 3 with 12.5 percent gives 337.5
    /// truncated to 337, then 3.37 truncated to 3.
    /// </summary>
    public static int AddTalentsAsPercent<T>(this int source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner);
    }

    public static int AddTalentsAsPercent<T>(this int source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, predicate);
    }

    public static int AddTalentsAsPercent<T1, T2>(this int source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        // Converts source to BigInteger and calls the BigInteger overload, so the stacked product
        // source × (100 + p1)(100 + p2) is held as BigInteger instead of going through the
        // truncating int path; BigInteger.ToInt32 converts the final value back.
        return BigInteger.ToInt32(((BigInteger)source).AddTalentsAsPercent<T1, T2>(talentOwner));
    }
    
    public static int AddTalentsAsPercent<T1, T2, T3>(this int source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        // The three-group int bonus takes the same BigInteger route before converting back with
        // ToInt32.
        return BigInteger.ToInt32(((BigInteger)source).AddTalentsAsPercent<T1, T2, T3>(talentOwner));
    }

    /// <summary>
    /// Live single-group int bonus stays on the int path, so it truncates like the one-shot
    /// version.
    /// </summary>
    public static ReadOnlyReactiveProperty<int> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<int> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Unlike the one-shot two-group int overload, this live version multiplies through
    /// MultiplicandArithmetics.Int directly, so source × (100 + x1)(100 + x2) is cast to int after
    /// the first multiplication.
    /// </summary>
    public static ReadOnlyReactiveProperty<int> AddTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner);
    }

    /// <summary>
    /// Double bonus with no intermediate truncation, e.g. 50.0 with 10 percent gives about 55.0.
    /// </summary>
    public static double AddTalentsAsPercent<T>(this double source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }

    public static double AddTalentsAsPercent<T>(this double source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Two stacked double bonuses, computed with the 0.0001 scale of the generic version.
    /// </summary>
    public static double AddTalentsAsPercent<T1, T2>(this double source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }
    
    public static double AddTalentsAsPercent<T1, T2, T3>(this double source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, T3, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }

    /// <summary>
    /// Live double bonus, recomputed when either the source or the percent sum changes.
    /// </summary>
    public static ReadOnlyReactiveProperty<double> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<double> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, predicate);
    }

    public static ReadOnlyReactiveProperty<double> AddTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }
    
    public static ReadOnlyReactiveProperty<double> AddTalentsAsPercent<T1, T2, T3>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, T3, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }

    /// <summary>
    /// BigInteger bonuses rely on the library's Multiply by double for both scaling steps.
    /// </summary>
    public static BigInteger AddTalentsAsPercent<T>(this BigInteger source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }

    public static BigInteger AddTalentsAsPercent<T>(this BigInteger source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Target of the one-shot two-group int overload, which converts its input to BigInteger first.
    /// </summary>
    public static BigInteger AddTalentsAsPercent<T1, T2>(this BigInteger source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }
    
    /// <summary>
    /// Target of the one-shot three-group int overload.
    /// </summary>
    public static BigInteger AddTalentsAsPercent<T1, T2, T3>(this BigInteger source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, T3, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }

    /// <summary>
    /// Live BigInteger bonus with the same two-step scaling.
    /// </summary>
    public static ReadOnlyReactiveProperty<BigInteger> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<BigInteger> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, predicate);
    }

    public static ReadOnlyReactiveProperty<BigInteger> AddTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }
    
    public static ReadOnlyReactiveProperty<BigInteger> AddTalentsAsPercent<T1, T2, T3>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, T3, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }
    
    /// <summary>
    /// TimeSpan bonuses scale ticks, e.g. 10 seconds with 50 percent becomes 15 seconds; any
    /// fractional tick is dropped.
    /// </summary>
    public static TimeSpan AddTalentsAsPercent<T>(this TimeSpan source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }
    
    public static TimeSpan AddTalentsAsPercent<T>(this TimeSpan source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, predicate);
    }
    
    /// <summary>
    /// Two stacked TimeSpan bonuses; the multiplicative rule of the generic version applies to
    /// durations too.
    /// </summary>
    public static TimeSpan AddTalentsAsPercent<T1, T2>(this TimeSpan source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }
    
    public static TimeSpan AddTalentsAsPercent<T1, T2, T3>(this TimeSpan source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, T3, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }
    
    /// <summary>
    /// Live TimeSpan bonus, recomputed when the duration property or the percent sum changes.
    /// </summary>
    public static ReadOnlyReactiveProperty<TimeSpan> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }
    
    public static ReadOnlyReactiveProperty<TimeSpan> AddTalentsAsPercent<T>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, predicate);
    }
    
    public static ReadOnlyReactiveProperty<TimeSpan> AddTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }
    
    public static ReadOnlyReactiveProperty<TimeSpan> AddTalentsAsPercent<T1, T2, T3>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
        where T3 : IScalarTalent<double>
    {
        return source.AddTalentsAsPercent<T1, T2, T3, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }

    /// <summary>
    /// minPercent bounds the remaining share, e.g. with minPercent 10 a source of 500 drops at most
    /// to 50 however large the reduction sum is.
    /// </summary>
    public static int SubstractTalentsAsPercent<T>(this int source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// This overload takes predicate before minPercent and passes them on in the generic method's
    /// order, so callers must follow this parameter order here.
    /// </summary>
    public static int SubstractTalentsAsPercent<T>(this int source, ITalentOwner talentOwner, Func<T, bool> predicate, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, minPercent, predicate);
    }

    /// <summary>
    /// Two-group int reduction on the truncating int path; the two sums are added before the floor.
    /// </summary>
    public static int SubstractTalentsAsPercent<T1, T2>(this int source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, minPercent);
    }

    public static ReadOnlyReactiveProperty<int> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// Here predicate follows minPercent, the same order as the generic reactive version.
    /// </summary>
    public static ReadOnlyReactiveProperty<int> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, minPercent, predicate);
    }

    public static ReadOnlyReactiveProperty<int> SubstractTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// Double reduction, e.g. 80.0 with 25 percent off and a floor of 10 gives about 60.0.
    /// </summary>
    public static double SubstractTalentsAsPercent<T>(this double source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, minPercent);
    }

    public static double SubstractTalentsAsPercent<T>(this double source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, minPercent, predicate);
    }

    public static double SubstractTalentsAsPercent<T1, T2>(this double source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// Live double reduction with the floor captured once at creation.
    /// </summary>
    public static ReadOnlyReactiveProperty<double> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, minPercent);
    }

    public static ReadOnlyReactiveProperty<double> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, minPercent, predicate);
    }

    public static ReadOnlyReactiveProperty<double> SubstractTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// BigInteger reduction using the library's Multiply by double for both steps.
    /// </summary>
    public static BigInteger SubstractTalentsAsPercent<T>(this BigInteger source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, minPercent);
    }

    public static BigInteger SubstractTalentsAsPercent<T>(this BigInteger source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, minPercent, predicate);
    }

    public static BigInteger SubstractTalentsAsPercent<T1, T2>(this BigInteger source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// Live BigInteger reduction.
    /// </summary>
    public static ReadOnlyReactiveProperty<BigInteger> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, minPercent);
    }

    public static ReadOnlyReactiveProperty<BigInteger> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, minPercent, predicate);
    }

    public static ReadOnlyReactiveProperty<BigInteger> SubstractTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// TimeSpan reduction, e.g. 60 seconds with 40 percent off and a floor of 20 gives 36 seconds;
    /// with a floor of 0, a reduction of 100 percent or more yields a zero duration.
    /// </summary>
    public static TimeSpan SubstractTalentsAsPercent<T>(this TimeSpan source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, minPercent);
    }
    
    public static TimeSpan SubstractTalentsAsPercent<T>(this TimeSpan source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, minPercent, predicate);
    }
    
    public static TimeSpan SubstractTalentsAsPercent<T1, T2>(this TimeSpan source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, minPercent);
    }
    
    /// <summary>
    /// Live TimeSpan reduction, recomputed on changes to the duration or the reduction sum.
    /// </summary>
    public static ReadOnlyReactiveProperty<TimeSpan> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner, double minPercent)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, minPercent);
    }
    
    public static ReadOnlyReactiveProperty<TimeSpan> SubstractTalentsAsPercent<T>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner, double minPercent, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, minPercent, predicate);
    }
    
    public static ReadOnlyReactiveProperty<TimeSpan> SubstractTalentsAsPercent<T1, T2>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner, double minPercent)
        where T1 : IScalarTalent<double>
        where T2 : IScalarTalent<double>
    {
        return source.SubstractTalentsAsPercent<T1, T2, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, minPercent);
    }

    /// <summary>
    /// Int direct percentage truncates after each step, e.g. 7 at 50 percent gives 350, then 3.5
    /// truncated to 3.
    /// </summary>
    public static int MultiplyTalentsAsPercent<T>(this int source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner);
    }

    public static int MultiplyTalentsAsPercent<T>(this int source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, predicate);
    }

    public static ReadOnlyReactiveProperty<int> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<int> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<int> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Int, int>(MultiplicandArithmetics.Int.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Double direct percentage; with no matching talents the result is 0.0.
    /// </summary>
    public static double MultiplyTalentsAsPercent<T>(this double source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }

    public static double MultiplyTalentsAsPercent<T>(this double source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, predicate);
    }

    public static ReadOnlyReactiveProperty<double> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<double> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<double> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Double, double>(MultiplicandArithmetics.Double.Default, talentOwner, predicate);
    }

    /// <summary>
    /// BigInteger direct percentage via the library's Multiply by double.
    /// </summary>
    public static BigInteger MultiplyTalentsAsPercent<T>(this BigInteger source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }

    public static BigInteger MultiplyTalentsAsPercent<T>(this BigInteger source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, predicate);
    }

    public static ReadOnlyReactiveProperty<BigInteger> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<BigInteger> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<BigInteger> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.BigInt, BigInteger>(MultiplicandArithmetics.BigInt.Default, talentOwner, predicate);
    }

    /// <summary>
    /// TimeSpan direct percentage, e.g. 20 seconds at 25 percent gives 5 seconds; with no matching
    /// talents the duration becomes zero.
    /// </summary>
    public static TimeSpan MultiplyTalentsAsPercent<T>(this TimeSpan source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }

    public static TimeSpan MultiplyTalentsAsPercent<T>(this TimeSpan source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, predicate);
    }

    /// <summary>
    /// Live TimeSpan direct percentage, holding a zero duration while no matching talent exists.
    /// </summary>
    public static ReadOnlyReactiveProperty<TimeSpan> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner);
    }

    public static ReadOnlyReactiveProperty<TimeSpan> MultiplyTalentsAsPercent<T>(this IReadOnlyReactiveProperty<TimeSpan> source, ITalentOwner talentOwner, Func<T, bool> predicate)
        where T : IScalarTalent<double>
    {
        return source.MultiplyTalentsAsPercent<T, MultiplicandArithmetics.Time, TimeSpan>(MultiplicandArithmetics.Time.Default, talentOwner, predicate);
    }
    #endregion
}
