/*
 * Keeps the player's owned heroes and derives each hero type's purchase cost and state from gold,
 * unlock conditions and talents. It also handles buying, free grants and resets. Purchases go
 * through HeroState, so ownership, unlock and cost are checked together before gold is spent and a
 * NewHeroEvent is published. Two private reactive properties keep the party's total level and DPS
 * current as heroes join, leave, level up or die, and both end with the inventory's Disposables.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class HeroInventory : Inventory<HeroModel, HeroType>, ITalentOwner
{
	private HeroCreationContext context;
	private ITalentOwner combinedTalentOwner;
	private IReadOnlyReactiveProperty<int> partyLevel;
	private IReadOnlyReactiveProperty<BigInteger> partyDps;

	public HeroInventory(Dictionary<string, object> source, IIdedObjectProvider<HeroType> heroTypeProvider, HeroCreationContext context, Func<List<object>> defaultHeroes)
		: base(source, heroTypeProvider, new HeroModel.Converter(heroTypeProvider, context), defaultHeroes)
	{
		this.context = context;
		// Merges the talents of all current heroes into one owner, which Talents exposes.
		this.combinedTalentOwner = this.Items.CombineIntoTalentOwner();
		this.partyLevel = new PartyLevelProperty(this).AddTo(this.Disposables);
		this.partyDps = new PartyDpsProperty(this).AddTo(this.Disposables);
	}

	public IReadOnlyReactiveCollection<ITalent> Talents => this.combinedTalentOwner.Talents;

	public IReadOnlyReactiveProperty<int> PartyLevel => this.partyLevel;

	public IReadOnlyReactiveProperty<BigInteger> PartyDps => this.partyDps;

	/// <summary>
	/// 指定されたヒーローのコストを取得します。
	/// </summary>
	public ReadOnlyReactiveProperty<Gold> HeroCost(HeroType heroType)
	{
		// Starts from the initial cost as a constant and reduces it through
		// SubstractTalentsAsPercent using DecreaseAllHeroCost talents from the global talent
		// owner. The result is then wrapped as Gold.
		return heroType.InitialCost
			.ToConstantProperty()
			.SubstractTalentsAsPercent<Talents.DecreaseAllHeroCost>(this.context.GlobalTalentOwner, 1)
			.Select(x => new Gold(x))
			.ToReadOnlyReactivePropertySafe();
	}

	/// <summary>
	/// 指定されたヒーローのステートを取得します。
	/// </summary>
	public ReadOnlyReactiveProperty<HeroState> HeroState(HeroType heroType)
	{
		ReadOnlyReactiveProperty<Gold> cost;
		return this.HeroState(heroType, out cost);
	}

	/// <summary>
	/// 指定されたヒーローのステートとコストを取得します。
	/// </summary>
	public ReadOnlyReactiveProperty<HeroState> HeroState(HeroType heroType, out ReadOnlyReactiveProperty<Gold> cost)
	{
		cost = this.HeroCost(heroType);

		var containsKey = this.ItemsForIds.ContainsKeyAsReactiveProperty(heroType.Id);
		var unlocked = heroType.UnlockCondition.IsSatisfiedReactive(this.context.GameServices);
		var canBuy = this.context.GoldWallet.CanSpendReactive(cost);

		// Checks run in order, so ownership beats the lock state and the lock state beats money:
		// an owned hero reports Owned even if it is still locked or unaffordable.
		return Observable.CombineLatest(containsKey, unlocked, canBuy, (owned, unlocked_, hasMoney) =>
		{
			if (owned) return global::HeroState.Owned;
			if (unlocked_ == false) return global::HeroState.Locked;
			if (hasMoney == false) return global::HeroState.NotEnoughMoneyToBuy;
			return global::HeroState.CanBuy;
		}).ToReadOnlyReactivePropertySafe();
	}

	public bool NewHero(HeroType heroType)
	{
		ReadOnlyReactiveProperty<Gold> cost;

		// The state property is disposed right after its value is read, while cost stays available
		// so that Spend uses the same talent-adjusted amount.
		using (var state = this.HeroState(heroType, out cost))
		{
			if (state.Value != global::HeroState.CanBuy)
			{
				return false;
			}
		}

		this.context.GoldWallet.Spend(cost.Value);
		var newHero = new HeroModel(heroType, this.context);
		this.MutableItems.Add(newHero);

		MessageBroker.Default.Publish(new NewHeroEvent(newHero));

		return true;
	}

	public void GetFreeHero(HeroType heroType)
	{
		using (var state = this.HeroState(heroType))
		{
			// No gold is spent, so a lack of money does not block a free hero; owned or locked
			// types are skipped silently.
			if (state.Value != global::HeroState.CanBuy && state.Value != global::HeroState.NotEnoughMoneyToBuy)
			{
				return;
			}
		}
		var newHero = new HeroModel(heroType, this.context);
		this.MutableItems.Add(newHero);

		MessageBroker.Default.Publish(new NewHeroEvent(newHero));
	}

	public void ResetHeroes()
	{
		// Iterates a copy because heroes are removed from MutableItems inside the loop.
		foreach (var hero in this.Items.ToArray())
		{
			if (hero.ItemType.Id == "hero_takuto")
			{
				continue;
			}
			hero.Dispose();
			this.MutableItems.Remove(hero);
		}

		// hero_takuto is kept and reset in place: its level goes to 1, any active skill instance
		// is disposed and cleared, its cooldown is reset and its health is set to 1000.
		var baseHero = this.ItemsForIds["hero_takuto"];
		baseHero.Level.Value = 1;
		if (baseHero.HeroPower.Slot.SkillInstance.Value != null)
		{
			baseHero.HeroPower.Slot.SkillInstance.Value.Dispose();
			baseHero.HeroPower.Slot.SkillInstance.Value = null;
		}
		baseHero.HeroPower.Slot.ResetCooldown();
		baseHero.Health.Current.Value = 1000;
	}

	/// <summary>
	/// Sum of the levels of all heroes in the inventory, recomputed each time trigger fires.
	/// </summary>
	private class PartyLevelProperty : DisposableBase, IReadOnlyReactiveProperty<int>
	{
		private ReadOnlyReactiveProperty<int> inner;

		public PartyLevelProperty(HeroInventory parent)
		{
			var disposables = new CompositeDisposable();

			var trigger = new Subject<Unit>().AddTo(disposables);
			var dict = new Dictionary<string, IReadOnlyReactiveProperty<int>>();
			parent.Items
				.ForEachReactive(hero =>
				{
					// Keyed by type id, so Dictionary.Add throws if two heroes share one id.
					dict.Add(hero.ItemType.Id, hero.Level);
					trigger.OnNext(Unit.Default);
					var levelSubscription = hero.Level.Subscribe(_ => trigger.OnNext(Unit.Default));
					var removal = Disposable.Create(() =>
					{
						dict.Remove(hero.ItemType.Id);
						trigger.OnNext(Unit.Default);
					});
					// Disposing this when a hero is removed stops its level tracking and drops it
					// from the sum.
					return StableCompositeDisposable.Create(levelSubscription, removal);
				})
				.AddTo(disposables);

			// Levels 3, 5 and 1 give 9; with no heroes, the seed gives 0.
			this.inner = trigger
				.Select(_ => dict.Values.Select(property => property.Value).Aggregate(0, (x, y) => x + y))
				.ToReadOnlyReactivePropertySafe()
				.AddTo(disposables);

			// Fires once more after inner exists, so Value reflects the heroes already present.
			trigger.OnNext(Unit.Default);

			StableCompositeDisposableReverse.Create(disposables)
				.AddTo(this.Disposables);
		}
		public int Value => this.inner.Value;
		public bool HasValue => this.inner.HasValue;
		public IDisposable Subscribe(IObserver<int> observer) => this.inner.Subscribe(observer);
	}

	/// <summary>
	/// Sum of the DPS of living heroes other than hero_takuto, recomputed each time trigger fires.
	/// </summary>
	private class PartyDpsProperty : DisposableBase, IReadOnlyReactiveProperty<BigInteger>
	{
		private ReadOnlyReactiveProperty<BigInteger> inner;

		public PartyDpsProperty(HeroInventory parent)
		{
			var disposables = new CompositeDisposable();

			var trigger = new Subject<Unit>().AddTo(disposables);
			var dict = new Dictionary<string, IReadOnlyReactiveProperty<BigInteger>>();
			parent.Items
				.ForEachReactive(hero =>
				{
					if (hero.ItemType.Id == "hero_takuto")
					{
						return Disposable.Empty;
					}
					var dpsSubscription = hero.IsAlive
						.Select(alive => alive ? hero.Dps : Observable.Return<BigInteger>(null))
						.Switch()
						.Subscribe(dps =>
						{
							if (dps != null)
							{
								if (!dict.ContainsKey(hero.ItemType.Id))
								{
									// Stores the Dps property itself, so the sum reads each hero's
									// current value whenever trigger fires.
									dict.Add(hero.ItemType.Id, hero.Dps);
								}
								trigger.OnNext(Unit.Default);
							}
							else
							{
								dict.Remove(hero.ItemType.Id);
								trigger.OnNext(Unit.Default);
							}
						});

					var removal = Disposable.Create(() =>
					{
						dict.Remove(hero.ItemType.Id);
						trigger.OnNext(Unit.Default);
					});
					return StableCompositeDisposable.Create(dpsSubscription, removal);
				})
				.AddTo(disposables);

			this.inner = trigger
				.Select(_ => dict.Values.Select(property => property.Value).Aggregate(BigIntegerConstants.Zero, (x, y) => x + y))
				.ToReadOnlyReactivePropertySafe()
				.AddTo(disposables);

			trigger.OnNext(Unit.Default);

			StableCompositeDisposableReverse.Create(disposables)
				.AddTo(this.Disposables);
		}
		public BigInteger Value => this.inner.Value;
		public bool HasValue => this.inner.HasValue;
		public IDisposable Subscribe(IObserver<BigInteger> observer) => this.inner.Subscribe(observer);
	}
}
