/*
 * Maps seven hero id strings to ViewHeroId values and back again. The two switches mirror each
 * other, so each listed id round-trips unchanged.
 */
using UnityEngine;

public static class ViewHeroIdHelper
{
	public static ViewHeroId FromHeroId (string heroId)
	{
		switch (heroId) {
		case "hero_takuto":
			return ViewHeroId.Main;
		case "hero_mary":
			return ViewHeroId.Mage;
		case "hero_josef":
			return ViewHeroId.Axeman;
		case "hero_phynn":
			return ViewHeroId.Archer;
		case "hero_sylvia":
			return ViewHeroId.Healer;
		case "hero_ken":
			return ViewHeroId.Monk;
		case "hero_yaito":
			return ViewHeroId.Thief;
		// Unknown, null or differently cased ids fall to None, because the string switch compares
		// exactly.
		default:
			return ViewHeroId.None;
		}
	}

	public static string ToHeroId (this ViewHeroId heroId)
	{
		switch (heroId) {
		case ViewHeroId.Main:
			return "hero_takuto";
		case ViewHeroId.Mage:
			return "hero_mary";
		case ViewHeroId.Axeman:
			return "hero_josef";
		case ViewHeroId.Archer:
			return "hero_phynn";
		case ViewHeroId.Healer:
			return "hero_sylvia";
		case ViewHeroId.Monk:
			return "hero_ken";
		case ViewHeroId.Thief:
			return "hero_yaito";
		// None or any unlisted value returns null, so callers must handle a missing id.
		default:
			return null;
		}
	}
}
