/*
 * Holds one weapon id string per name; the fields are static but not readonly, so they can be
 * reassigned at run time.
 */
namespace TapMonster
{
	public static class DefaultWeapons
	{
		public static string Takuto = "weapon_takuto_0";
		public static string Mary = "weapon_mary_0";
		public static string Josef = "weapon_josef_0";
		public static string Phynn = "weapon_phynn_0";
		public static string Sylvia = "weapon_sylvia_0";
		public static string Ken = "weapon_ken_0";
		public static string Yaito = "weapon_yaito_0";
	}
}
