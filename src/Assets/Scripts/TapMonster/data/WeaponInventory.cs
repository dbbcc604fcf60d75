/*
 * Holds the player's weapons as an inventory of weapon models built from saved data, starting from
 * an empty list when none is given. It exposes the talents of all weapons as one combined set,
 * plus a flag that is true while any weapon's level-up command can execute.
 */
using UniRx;
using System.Collections.Generic;
using MiniJSON;
using System;
using System.Linq;

namespace TapMonster {
	public class WeaponInventory : Inventory<WeaponModel, WeaponType>, ITalentOwner {
		// properties

		public IReadOnlyReactiveCollection<ITalent> Talents { get { return combinedTalentOwner.Talents; } }
		public IReadOnlyReactiveProperty<bool> CanAnyWeaponLevelUp { get { return canAnyWeaponLevelUp; } }

		// fields

		ITalentOwner combinedTalentOwner;
		ReadOnlyReactiveProperty<bool> canAnyWeaponLevelUp;

		// constructors

		public WeaponInventory(Dictionary<string, object> source, IIdedObjectProvider<WeaponType> weaponTypeProvider, WeaponCreationContext context)
			: base(source, weaponTypeProvider, new WeaponModel.Converter(weaponTypeProvider, context), () => new List<object>())
		{
			combinedTalentOwner = Items.CombineIntoTalentOwner();
			canAnyWeaponLevelUp = Items.ObserveAnyTrue(x => x.LevelUpCommand.CanExecute).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
		}

		// methods

		public IEnumerable<WeaponModel> WeaponsAttachedWithHero(string heroId) {
			// The filter is lazy and runs again on each enumeration, so results reflect the owners
			// at that moment.
			return Items.Where(x => x.OwnerId.Value == heroId);
		}
	}
}
