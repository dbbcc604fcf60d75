/*
 * Exposes an int level stored under a key of a reactive dictionary as a bounded property. The
 * stored entry, converted to int, seeds a RangeProperty limited to minLevel..maxLevel. That range
 * property then pushes its changes back to the stored entry, and it is what Level returns.
 */
using UniRx;

public class LevelContainer : DisposableBase
{
    private IReactiveProperty<int> level;
    private RangeProperty<int> rangeLevel;

    public LevelContainer(IReactiveDictionary<string, object> source, string key, int minLevel, int maxLevel, int defaultLevel)
    {
        this.level = source.ValueAsReactiveProperty(key, defaultLevel).SelectReactiveProperty<object,int>(MyValueConverterProvider.Default);
        this.rangeLevel = new RangeProperty<int>(this.level.Value, minLevel, maxLevel).AddTo(Disposables);

        this.rangeLevel.SubscribeToProperty(this.level).AddTo(Disposables);
    }

    public IReactiveProperty<int> Level
    {
        get { return this.rangeLevel; }
    }

    public int MinLevel
    {
        get { return this.rangeLevel.MinValue; }
    }

    public int MaxLevel
    {
        get { return this.rangeLevel.MaxValue; }
    }
}
