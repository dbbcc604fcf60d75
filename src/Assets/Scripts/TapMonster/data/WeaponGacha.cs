/*
 * Runs a paid weapon draw. A play costs 100 free diamonds and picks a weapon type by weighted
 * chance. The result is added to the inventory as a new weapon, or turned into runes by rarity if
 * a weapon with that id is already owned. PlayState follows the diamond wallet, so callers can see
 * whether a play is affordable. The random generator's seed is read from the source under "seed",
 * with a fallback derived from the user's creation time, and each successful play ends with a
 * save.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;

namespace TapMonster {
	public class WeaponGacha : IDisposable {
		// properties

		public const int PLAY_COST = 100;

		public IReadOnlyReactiveProperty<WeaponGachaPlayState> PlayState { get { return playState; } }

		// fields

		static readonly Logger logger = new Logger("WeaponGacha");

		WeaponInventory weaponInventory;
		WeaponCreationContext weaponCreationContext;
		IIdedObjectProvider<WeaponType> weaponTypeProvider;
		DiamondWallet diamondWallet;
		RuneWallet runeWallet;
		ISavable savable;
		XorshiftRandom random;
		Diamond playCost;
		ReadOnlyReactiveProperty<WeaponGachaPlayState> playState;

		bool isDisposed;

		// constructors

		public WeaponGacha(
			Dictionary<string, object> source,
			WeaponInventory weaponInventory,
			WeaponCreationContext weaponCreationContext,
			IIdedObjectProvider<WeaponType> weaponTypeProvider,
			DiamondWallet diamondWallet,
			RuneWallet runeWallet,
			ISavable savable,
			UserModel user
		) {
			var sourceDictionary = source.ToReactiveDictionary();
			var sourceSeed = sourceDictionary.ValueAsReactiveProperty("seed", 0).SelectReactiveProperty<object, uint>(MyValueConverterProvider.Default);

			this.weaponInventory = weaponInventory;
			this.weaponCreationContext = weaponCreationContext;
			this.weaponTypeProvider = weaponTypeProvider;
			this.diamondWallet = diamondWallet;
			this.runeWallet = runeWallet;
			this.savable = savable;
			random = new XorshiftRandom(sourceSeed, () => (uint)user.CreationTime.Value.Value.Ticks + 200U, 10);

			playCost = Diamond.CreateFreeDiamonds(PLAY_COST);
			playState = diamondWallet.CanSpendReactive(new ConstantProperty<Diamond>(playCost)).Select(x => x ? WeaponGachaPlayState.Available : WeaponGachaPlayState.NotEnoughDiamonds).ToReadOnlyReactiveProperty();
		}

		// methods
		
		public bool Play(out WeaponType weaponType, out int runes) {
			// Both failure paths return false with a null weapon type and 0 runes; the
			// affordability state is checked first, and the wallet's Spend can still refuse.
			if (playState.Value != WeaponGachaPlayState.Available) {
				weaponType = null;
				runes = 0;
				return false;
			}

			var isSpent = diamondWallet.Spend(playCost);
			if (!isSpent) {
				weaponType = null;
				runes = 0;
				return false;
			}

			weaponType = GetRandomWeaponType();

			var isDuplicated = weaponInventory.ItemsForIds.ContainsKey(weaponType.Id);
			if (isDuplicated) {
				runes = GetRunesForWeapon(weaponType.Rarity);
				runeWallet.Add(new Rune(runes));
			} else {
				runes = 0;
				weaponInventory.MutableItems.Add(new WeaponModel(weaponType, weaponCreationContext));
			}

			savable.Save();
			return true;
		}

		public void Dispose() {
			if (isDisposed) return;
			isDisposed = true;

			playState.Dispose();
		}

		/// <summary>
		/// A duplicate gives runes by rarity: 1 gives 0, 2 gives 5, 3 gives 25 and 4 gives 100. Any
		/// other rarity throws, and by then the diamonds are already spent.
		/// </summary>
		static int GetRunesForWeapon(int rarity) {
			switch (rarity) {
				case 1: return 0;
				case 2: return 5;
				case 3: return 25;
				case 4: return PLAY_COST;
				default: throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// This is a weighted pick. With weights 3, 1 and 6 the sum is 10, and a draw of 4 goes
		/// 4-3=1, 1-1=0, 0-6=-6, so the third type wins. A type with weight 0 is never returned,
		/// and null comes back only if the draw is not below the sum.
		/// </summary>
		WeaponType GetRandomWeaponType() {
			var weaponTypes = weaponTypeProvider.AllObjects().ToArray();
			var weightSum = weaponTypes.Select(x => x.GachaWeight).Sum();
			var seed = random.Seed.Value;
			var weight = random.Next(weightSum).Value;
			logger.LogFormatLazy("seed {0} -> {1}", seed, random.Seed.Value);

			foreach (var weaponType in weaponTypes) {
				weight -= weaponType.GachaWeight;
				if (weight < 0) {
					return weaponType;
				}
			}
			return null;
		}
	}
}
