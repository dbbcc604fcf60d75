/*
 * Turns held eggs into rewards. Each hatch draws a baby monster id by weighted random choice over
 * the egg type's babies and consumes one egg. It then appends a reward to the caller's list: a
 * monster, or 1 mana when that monster is already owned or already among the list's monster
 * rewards. The generator's seed lives under "seed" in the source dictionary, so the draw sequence
 * travels with the saved data. Each successful hatch is published to ObserveHatch subscribers. The
 * subject is created on first subscription, so hatches before that publish nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class EggHatchery : DisposableBase
{
	private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("EggHatchery");

	private XorshiftRandom random;

	private EggInventory eggInventory;

	private MonsterInventory monsterInventory;

	private ManaWallet manaWallet;

	private IHeroAliveness heroAliveness;

	private IIdedObjectProvider<MonsterType> monsterTypeProvider;

	private IObservable<TimeSpan> ticks;

	private Subject<EggHatchEvent> hatch;

	public EggHatchery(Dictionary<string, object> source, EggInventory eggInventory, MonsterInventory monsterInventory, ManaWallet manaWallet, IHeroAliveness heroAliveness, IIdedObjectProvider<MonsterType> monsterTypeProvider, UserModel user, IObservable<TimeSpan> ticks)
	{
		var rsource = source.ToReactiveDictionary();
		var seed = rsource.ValueAsReactiveProperty("seed", 0).
			SelectReactiveProperty<object, uint>(MyValueConverterProvider.Default);
		this.random = new XorshiftRandom(seed, () => (uint)user.CreationTime.Value.Value.Ticks, 10);
		this.eggInventory = eggInventory;
		this.monsterInventory = monsterInventory;
		this.manaWallet = manaWallet;
		this.heroAliveness = heroAliveness;
		this.monsterTypeProvider = monsterTypeProvider;
		this.ticks = ticks;
	}

	public IObservable<EggHatchEvent> ObserveHatch()
	{
		return this.hatch ?? (this.hatch = new Subject<EggHatchEvent>().AddTo(this.Disposables));
	}

	public bool HatchEgg(EggType eggType, List<IReward> resultRewards)
	{
		var optionalBaby = this.GetRandomBaby(eggType);
		if (optionalBaby == null) {
			logger.Warning("baby is null");
			return false;
		}

		EggModel egg;
		// The baby is drawn before the inventory lookup, so the seed advances even when no egg of
		// this type is held, which returns false.
		return this.eggInventory.ItemsForIds.TryGetValue(eggType.Id, out egg) && HatchEggCore(egg, optionalBaby.Value.MonsterId, resultRewards);
	}

	public bool HatchEgg(EggModel egg, List<IReward> resultRewards)
	{
		var optionalBaby = this.GetRandomBaby(egg.ItemType);
		if (optionalBaby == null) {
			logger.Warning("baby is null");
			return false;
		}
		return HatchEggCore(egg, optionalBaby.Value.MonsterId, resultRewards);
	}

	public List<IReward> HatchAllEggs()
	{
		var result = new List<IReward>();
		// Snapshot, because DecrementEgg removes a model from Items once its count reaches zero.
		// The inner loop repeats until the count runs out, when HatchEggCore returns false. The
		// shared result list lets later hatches see earlier monsters as duplicates.
		foreach (var egg in this.eggInventory.Items.ToArray()) {
			while (this.HatchEgg(egg, result)) {
			}
		}
		return result;
	}

	private bool HatchEggCore(EggModel egg, string babyId, List<IReward> resultRewards)
	{
		if (!this.eggInventory.DecrementEgg(egg)) {
			return false;
		}

		// A baby already in the inventory, or already rewarded earlier in this batch, becomes mana
		// instead, so one batch never yields two monsters with the same id.
		if (this.monsterInventory.ItemsForIds.ContainsKey(babyId) ||
			resultRewards.Any(r => {
				var m = r as Rewards.Monster;
				return m != null && m.MonsterType.Id == babyId;
			})
		) {
			resultRewards.Add(new Rewards.Mana(new Mana(1), this.manaWallet, "EGG"));
			if (this.hatch != null) {
				this.hatch.OnNext(new EggHatchEvent(egg.ItemType.Id, babyId, 1));
			}
		} else {
			var monsterType = this.monsterTypeProvider.Get(babyId);
			var context = new MonsterCreationContext
			{
				Ticks = this.ticks,
				ManaWallet = this.manaWallet,
				HeroAliveness = this.heroAliveness,
			};
			resultRewards.Add(new Rewards.Monster(this.monsterInventory, monsterType, context, egg.ItemType));
			if (this.hatch != null) {
				this.hatch.OnNext(new EggHatchEvent(egg.ItemType.Id, babyId, null));
			}
		}
		return true;
	}

	private EggBaby? GetRandomBaby(EggType eggType)
	{
		var babies = eggType.Babies;
		// Weighted pick example: weights 3 and 1 give sum 4. Draw 2: 2-3=-1 picks the first baby.
		// Draw 3: 3-3=0, then 0-1=-1 picks the second.
		var sum = babies.Select(x => x.Weight).Sum();
		var previousSeed = this.random.Seed.Value;
		var optionalResult = this.random.Next(sum);
		if (optionalResult == null) {
			return null;
		}
		var rand = optionalResult.Value;

		logger.LogFormatLazy("seed {0} -> {1}", previousSeed, this.random.Seed.Value);

		foreach (var baby in eggType.Babies) {
			rand -= baby.Weight;

			if (rand < 0) {
				return baby;
			}
		}
		// Reached when the draw is not below the sum of weights, for instance when the egg type
		// has no babies.
		return null;
	}
}
