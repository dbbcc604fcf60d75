/*
 * Makes sure each of seven default weapons is in the inventory, attached to its matching hero. All
 * the work happens in the constructor, so building the object is its whole effect. Weapons already
 * present by id are left alone, so running it against a loaded inventory adds only the missing
 * ones.
 */
using UniRx;
using UniRx.Diagnostics;

namespace TapMonster {
	public class WeaponInitializer {
		// fields

		static readonly Logger logger = new Logger("WeaponInitializer");

		IIdedObjectProvider<WeaponType> weaponTypeProvider;
		WeaponInventory weaponInventory;
		WeaponCreationContext weaponCreationContext;

		// constructors

		public WeaponInitializer(IIdedObjectProvider<WeaponType> weaponTypeProvider, WeaponInventory weaponInventory, WeaponCreationContext weaponCreationContext) {
			this.weaponTypeProvider = weaponTypeProvider;
			this.weaponInventory = weaponInventory;
			this.weaponCreationContext = weaponCreationContext;

			AddDefaultWeapon(DefaultWeapons.Takuto, "hero_takuto");
			AddDefaultWeapon(DefaultWeapons.Mary, "hero_mary");
			AddDefaultWeapon(DefaultWeapons.Josef, "hero_josef");
			AddDefaultWeapon(DefaultWeapons.Phynn, "hero_phynn");
			AddDefaultWeapon(DefaultWeapons.Sylvia, "hero_sylvia");
			AddDefaultWeapon(DefaultWeapons.Ken, "hero_ken");
			AddDefaultWeapon(DefaultWeapons.Yaito, "hero_yaito");
		}

		// methods

		void AddDefaultWeapon(string weaponId, string heroId) {
			// A default weapon that is already owned is skipped even if it has since been detached
			// or moved, so its owner is not reset here.
			if (weaponInventory.ItemsForIds.ContainsKey(weaponId)) return;

			logger.LogFormatLazy("add default weapon, weaponId={0}, heroId={1}", weaponId, heroId);

			var weaponType = weaponTypeProvider.Get(weaponId);
			var weapon = new WeaponModel(weaponType, weaponCreationContext);
			weapon.OwnerId.Value = heroId;
			weaponInventory.MutableItems.Add(weapon);
		}
	}
}
