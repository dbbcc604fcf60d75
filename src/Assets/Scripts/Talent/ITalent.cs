/*
 * Talent contracts: a talent only reports that it changed, and scalar ones add a value. Owners
 * hold a live collection, and talent types build instances from services.
 */
using UniRx;

public interface ITalent
{
    IObservable<Unit> ObserveChanges();
}

public interface IScalarTalent<T> : ITalent
{
    T Value { get; }
}

public interface ITalentOwner
{
    IReadOnlyReactiveCollection<ITalent> Talents { get; }
}

/// <summary>Every talent in the game.</summary>
public interface IGlobalTalentOwner : ITalentOwner
{
}

public interface ITalentType
{
    ITalent CreateInstance(IServiceProvider services);
}

public interface ILevelOwner
{
    IReadOnlyReactiveProperty<int> Level { get; }
}
