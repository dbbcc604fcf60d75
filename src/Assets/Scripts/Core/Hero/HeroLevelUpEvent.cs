/// <summary>
/// Wraps a level-up count in a value type; a default instance carries zero.
/// </summary>
public struct HeroLevelUpEvent
{
    public int LevelUpCount;

    public HeroLevelUpEvent(int levelUpCount)
    {
        LevelUpCount = levelUpCount;
    }
}
