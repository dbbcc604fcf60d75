/*
 * Maps each HeroJobType to the id string of its hero. Any value not listed throws
 * InvalidOperationException.
 */
using System;

public static class HeroJobTypeExtensions
{
    public static string ToHeroId(this HeroJobType jobType)
    {
        switch (jobType)
        {
            case HeroJobType.Main:
                return "hero_takuto";
            case HeroJobType.Monk:
                return "hero_ken";
            case HeroJobType.Archer:
                return "hero_phynn";
            case HeroJobType.Mage:
                return "hero_mary";
            case HeroJobType.Thief:
                return "hero_yaito";
            case HeroJobType.Healer:
                return "hero_sylvia";
            case HeroJobType.Axeman:
                return "hero_josef";
            default:
                throw new InvalidOperationException();
        }
    }
}
