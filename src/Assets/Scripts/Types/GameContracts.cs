/*
 * Contracts shared across the game, many of them exposing live UniRx properties or streams: skills
 * and their running instances, health, hero status, rewards, tap attacks, video, a fetchable clock
 * and the game ticker. The two classes are plain holders with settable properties.
 */
using UniRx;
using ScottGarland;

public interface ISkill
{
    IReadOnlyReactiveProperty<bool> CanActivate { get; }
    /// <summary>
    /// Activate takes its own services, so the provider used to create a skill need not be the one
    /// used to activate it.
    /// </summary>
    ISkillInstance Activate(IServiceProvider services);
}

public interface ISkillType
{
    ISkill CreateInstance(IServiceProvider services);
}

public interface ISkillInstance : IDisposable
{
    IReadOnlyReactiveProperty<TimeSpan> TimeRemaining { get; }
    IReadOnlyReactiveProperty<object> Result { get; }
}

public interface ISkillSlotActivateContext : IServiceProvider, IObserver<Unit>
{
}

public interface IPerkConsumeContext : IObserver<Unit>
{
    string Receipt { get; }
}

public interface IReceiptProvider
{
}

public interface IHealth
{
    /// <summary>
    /// Only Current can be set through this interface; Max can only be observed.
    /// </summary>
    IReactiveProperty<BigInteger> Current { get; }
    IReadOnlyReactiveProperty<BigInteger> Max { get; }
}

public interface IHeroAliveness
{
    IReadOnlyReactiveProperty<bool> IsAlive(string heroId);
}

public interface IHeroSelector
{
    IReadOnlyReactiveProperty<string> HeroId { get; }
}

public interface IReward
{
    void Apply();
}

public interface IFairyGift : IReward
{
}

public class MonsterEggPair
{
    public string MonsterSpriteName { get; set; }
    public string EggSpriteName { get; set; }
    public bool Mana { get; set; }
}

public class TapAttackEvent
{
    public bool IsCriticalHit { get; set; }
    public BigInteger Damage { get; set; }
}

public interface ITapAttacker
{
    IReadOnlyReactiveProperty<BigInteger> Damage { get; }
    IObservable<TapAttackEvent> ObserveAttack();
}

public interface IAutoAttacker
{
}

public interface ITutorialButton
{
    IObservable<Unit> ObserveClick();
}

public interface IVideo
{
    bool IsValid { get; }
    IObservable<bool> PlayAsync();
}

public interface IClock
{
    /// <summary>The current time; null until fetched.</summary>
    IReadOnlyReactiveProperty<DateTimeOffset?> CurrentTime { get; }
    void Fetch();
    void Revoke();
}

/// <summary>Server, Local, Offline in that order: the DebugMenu indexes them.</summary>
public enum ClockType { Server, Local, Offline }

/// <summary>
/// The game ticker is a stream of TimeSpan deltas, the shape that TickTimer and TickerScheduler
/// take.
/// </summary>
public interface IGameTicker : IObservable<TimeSpan>
{
}

public interface ISavable
{
    void Save();
}
