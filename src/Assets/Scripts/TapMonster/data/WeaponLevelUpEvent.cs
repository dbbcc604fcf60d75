/*
 * Message carrying how many levels a weapon gained; WeaponModel publishes it with 1.
 */
namespace TapMonster {
	public struct WeaponLevelUpEvent {
		// fields

		public int LevelUpCount;

		// constructors

		public WeaponLevelUpEvent(int levelUpCount) {
			LevelUpCount = levelUpCount;
		}
	}
}
