using UniRx;

public interface ICustomHeroNameProvider
{
    /// <summary>The name the player gave the hero, or null for the master name.</summary>
    IReadOnlyReactiveProperty<string> GetName(HeroModel hero);
}
