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

        this.max.Pairwise((oldMax, newMax) => (double)ScottGarland.BigInteger.ToInt32(newMax * accuracy / oldMax) / (double)accuracy)
            .Subscribe(x =>
            {
                this.current.Value = this.current.Value.Multiply(x);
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
