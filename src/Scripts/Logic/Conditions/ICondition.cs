using UniRx;

public interface ICondition
{
    IObservable<Unit> ObserveSatisfy(IServiceProvider services);
}

public interface IIncrementalCondition<T>
{
    T Goal { get; }
    IReadOnlyReactiveProperty<T> GetProgress(IServiceProvider services);
}

public static class ConditionExtensions
{
    public static ReadOnlyReactiveProperty<bool> IsSatisfiedReactive(this ICondition condition, IServiceProvider services)
    {
        return condition.ObserveSatisfy(services).Select(_ => true).ToReadOnlyReactivePropertySafe(false);
    }
}

public interface IDynamicConvertibleAttribute
{
    string ClassName { get; }
    Type ConverterType { get; }
}
