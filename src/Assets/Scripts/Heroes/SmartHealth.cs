/*
 * IHealth that rescales Current in proportion whenever Max changes, so the health fraction is kept
 * when the maximum rises or falls.
 */
using System;
using UniRx;

public class SmartHealth : DisposableBase, IHealth
{
    private IReactiveProperty<ScottGarland.BigInteger> current;
    private IReadOnlyReactiveProperty<ScottGarland.BigInteger> max;

    public SmartHealth(IReactiveProperty<ScottGarland.BigInteger> current, IReadOnlyReactiveProperty<ScottGarland.BigInteger> max, int accuracy = 1000)
    {
        this.current = current;
        this.max = max;

        // Pairwise pairs each new Max with the previous one, so the first value only seeds it. The
        // ratio is fixed point in units of accuracy: max going from 200 to 300 gives 1500, so
        // current 100 becomes 100*1500/1000 = 150. An old max of 0 maps to accuracy, which leaves
        // Current unchanged.
        this.max.Pairwise((oldMax, newMax) => oldMax == 0 ? (ScottGarland.BigInteger)accuracy : newMax * accuracy / oldMax)
            .Subscribe(x =>
            {
                this.current.Value = this.current.Value * x / accuracy;
            })
            .AddTo(Disposables);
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
