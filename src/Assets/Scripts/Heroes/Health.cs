/*
 * Extension helpers over IHealth, which pairs a writable Current with a read-only Max. Create
 * wraps two existing properties, IsAlive and NormalizedAsObsrevable derive reactive views of them,
 * and AddToCurrent and RestoreToFull write Current. AddToCurrent clamps each change so Current
 * ends between zero and the ceiling it is given.
 */
using System;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;

public static class Health
{
    static readonly Logger logger = new Logger("Health");

    public static IHealth Create(IReactiveProperty<ScottGarland.BigInteger> current, IReadOnlyReactiveProperty<ScottGarland.BigInteger> max)
    {
        return new Operators.Create(current, max);
    }

    public static ReadOnlyReactiveProperty<bool> IsAlive(this IHealth source)
    {
        // True while Current is positive; DistinctUntilChanged means subscribers see only the
        // alive/dead transitions, not every change of Current.
        return source.Current.Select(x => x > 0).DistinctUntilChanged().ToReadOnlyReactivePropertySafe();
    }

    public static IObservable<double> NormalizedAsObsrevable(this IHealth source, int accuracy = 1000)
    {
        // Computes the Current/Max fraction with integer math scaled by accuracy, then clamps it
        // to [0, 1]: current 250, max 1000 and accuracy 1000 give 250*1000/1000 = 250, then
        // 250/1000 = 0.25, so the resolution is 1/accuracy.
        return source.Current.CombineLatest(source.Max, (x, y) =>
            {
                if (y == 0)
                {
                    return 0d;
                }

                try
                {
                    var rate = (double)ScottGarland.BigInteger.ToInt32(x * accuracy / y) / accuracy;
                    if (rate < 0) rate = 0;
                    else if (rate > 1) rate = 1;

                    return rate;
                } catch (OverflowException)
                {
                    logger.WarningFormatLazy("overflow, x={0}, y={1}", x, y);
                    return 0d;
                }
            });
    }

    public static void AddToCurrent(this IHealth source, ScottGarland.BigInteger value)
    {
        // Uses the present Max value as the ceiling.
        AddToCurrent(source, value, source.Max.Value);
    }

    public static void AddToCurrent(this IHealth source, ScottGarland.BigInteger value, ScottGarland.BigInteger max)
    {
        // The sign is taken before clamping so a change whose sign flips during clamping can be
        // discarded below.
        var sign = value.CompareTo((ScottGarland.BigInteger)0);
        // Drops to zero or below are trimmed so Current lands on exactly 0: current 30 and value
        // -50 give a sum of -20, so value becomes -50 - (-20) = -30. Rises to max or above are
        // trimmed to max: current 90, max 100 and value 25 give 25 - (115 - 100) = 10.
        if (source.Current.Value + value <= 0)
        {
            value -= source.Current.Value + value;
        }
        else if (source.Current.Value + value >= max)
        {
            value -= source.Current.Value + value - max;
        }

        // Applies only a nonzero change that kept its original sign: healing while Current is
        // already above max (current 120, max 100, value 10 gives -20) and damage at zero (current
        // 0, value -5 gives 0) are both skipped.
        if (sign > 0 && value > 0)
        {
            source.Current.Value += value;
        }
        else if (sign < 0 && value < 0)
        {
            source.Current.Value += value;
        }
    }

    public static void RestoreToFull(this IHealth source)
    {
        source.Current.Value = source.Max.Value;
    }

    static class Operators
    {
        /// <summary>
        /// Plain holder that returns the two properties it was given, with no clamping or
        /// subscriptions of its own.
        /// </summary>
        public class Create : IHealth
        {
            private IReactiveProperty<ScottGarland.BigInteger> current;
            private IReadOnlyReactiveProperty<ScottGarland.BigInteger> max;

            public Create(IReactiveProperty<ScottGarland.BigInteger> current, IReadOnlyReactiveProperty<ScottGarland.BigInteger> max)
            {
                this.current = current;
                this.max = max;
            }

            public IReactiveProperty<ScottGarland.BigInteger> Current
            {
                get { return this.current; }
            }

            public IReadOnlyReactiveProperty<ScottGarland.BigInteger> Max
            {
                get { return this.max; }
            }
        }
    }
}
