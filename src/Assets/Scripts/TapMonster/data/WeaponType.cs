/*
 * Immutable description of one kind of weapon, read from a config dictionary by the nested
 * converter and used by weapon models and the gacha. Conversion works one way only, and
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using UniRx;
using MiniJSON;

namespace TapMonster {
	public class WeaponType : IIdedObject {
		// properties

		public string Id { get { return id; } }
		public string Name { get { return name; } }
		public string HeroId { get { return heroId; } }
		public int Rarity { get { return rarity; } }
		public int MaxLevel { get { return maxLevel; } }
		public double CostA { get { return costA; } }
		public double CostB { get { return costB; } }
		public ITalentType PartyAbility { get { return partyAbility; } }
		public ITalentType WeaponAbility { get { return weaponAbility; } }
		public int GachaWeight { get { return gachaWeight; } }
		public Dictionary<string, object> UserInfo { get { return userInfo; } }

		// fields

		string id;
		string name;
		string heroId;
		int rarity;
		int maxLevel;
		double costA;
		double costB;
		ITalentType partyAbility;
		ITalentType weaponAbility;
		int gachaWeight;
		Dictionary<string, object> userInfo;

		// constructors

		public WeaponType(string id, string name, string heroId, int rarity, int maxLevel, double costA, double costB, ITalentType partyAbility, ITalentType weaponAbility, int gachaWeight, Dictionary<string, object> userInfo) {
			this.id = id;
			this.name = name;
			this.heroId = heroId;
			this.rarity = rarity;
			this.maxLevel = maxLevel;
			this.costA = costA;
			this.costB = costB;
			this.partyAbility = partyAbility;
			this.weaponAbility = weaponAbility;
			this.gachaWeight = gachaWeight;
			this.userInfo = userInfo;
		}

		// classes

		public class Converter : IValueConverter<object, WeaponType> {
			// methods

			public WeaponType Convert(object value) {
				var converter = new TalentTypeConverter();

				var source = (Dictionary<string, object>)value;
				var id = source.GetString("id");
				var name = source.GetString("name");
				var heroId = source.GetString("hero_id");
				// Rarity, max level and both cost terms are required; when a key is missing,
				// reading Value throws.
				var rarity = source.GetInt("rarity").Value;
				var maxLevel = source.GetInt("max_level").Value;
				// basecost1 and basecost2 become CostA and CostB in the level-up cost formula in
				// WeaponModel.
				var costA = source.GetDouble("basecost1").Value;
				var costB = source.GetDouble("basecost2").Value;
				// Both ability entries must exist, or the dictionary indexer throws
				// KeyNotFoundException.
				var partyAbility = converter.Convert(source["party_ability"]);
				var weaponAbility = converter.Convert(source["weapon_ability"]);
				// A missing gacha weight becomes 0, which keeps the type out of every gacha draw.
				var gachaWeight = source.GetInt("gacha_weight") ?? 0;
				// A missing user_info key yields a new empty dictionary.
				var userInfo = (Dictionary<string, object>)source.GetValueOrDefaultLazy("user_info", () => new Dictionary<string, object>());

				return new WeaponType(id, name, heroId, rarity, maxLevel, costA, costB, partyAbility, weaponAbility, gachaWeight, userInfo);
			}

			public object ConvertBack(WeaponType value) {
				throw new NotSupportedException();
			}
		}
	}
}
