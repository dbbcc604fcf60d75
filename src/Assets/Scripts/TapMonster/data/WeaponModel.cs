/*
 * Holds the live state of one owned weapon on top of its saved dictionary, with the level under
 * "level" and the owning hero id under "owner". Level-up cost follows the level. The level-up
 * state combines the level cap with whether the rune wallet can cover that cost, and the level-up
 * command is enabled only in the Available state. The party ability talent is always present. The
 * weapon ability talent is present only while the weapon has an owner and that hero is alive. The
 * attach command sets the owner and is enabled only while the weapon is unattached.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine.Events;

namespace TapMonster {
	public class WeaponModel : InventoryItem<WeaponType>, IServiceProvider, ILevelOwner, ITalentOwner {
		// properties

		IReadOnlyReactiveProperty<int> ILevelOwner.Level { get { return levelContainer.Level; } }
		public IReactiveProperty<int> Level { get { return levelContainer.Level; } }
		public IReadOnlyReactiveProperty<Rune> LevelUpCost { get { return levelUpCost; } }
		public IReactiveProperty<string> OwnerId { get { return ownerId; } }
		public ITalent PartyAbility { get { return partyAbility; } }
		public ITalent WeaponAbility { get { return weaponAbility; } }
		public IReadOnlyReactiveCollection<ITalent> Talents { get { return talentContainer.Talents; } }
		public IReadOnlyReactiveProperty<WeaponLevelUpState> LevelUpState { get { return levelUpState; } }
		public IReactiveCommand<Unit> LevelUpCommand { get { return levelUpCommand; } }
		public IReadOnlyReactiveProperty<WeaponAttachState> AttachState { get { return attachState; } }
		public IReactiveCommand<string> AttachCommand { get { return attachCommand; } }

		// fields
		
		WeaponCreationContext context;
		LevelContainer levelContainer;
		IReactiveProperty<string> ownerId;
		IReadOnlyReactiveProperty<Rune> levelUpCost;
		HeroSelector heroSelector;
		ITalent partyAbility;
		ITalent weaponAbility;
		TalentContainer talentContainer;
		ReadOnlyReactiveProperty<WeaponLevelUpState> levelUpState;
		ReactiveCommand levelUpCommand;
		ReadOnlyReactiveProperty<WeaponAttachState> attachState;
		ReactiveCommand<string> attachCommand;

		// constructors

		public WeaponModel(WeaponType weaponType, WeaponCreationContext context) : this(weaponType, context, CreateDefaultSource(weaponType.Id)) { }

		public WeaponModel(WeaponType weaponType, WeaponCreationContext context, Dictionary<string, object> source) : base(weaponType, source) {
			// All three context members are checked before Initialize runs; the rune wallet and
			// hero aliveness are subscribed to there directly.
			if (context.Ticks == null) throw new ArgumentNullException("context.Ticks");
			if (context.RuneWallet == null) throw new ArgumentNullException("context.RuneWallet");
			if (context.HeroAliveness == null) throw new ArgumentNullException("context.HeroAliveness");

			this.context = context;

			Initialize();
		}

		// methods

		public void Detach() {
			// Clearing the owner turns AttachState back to Available and removes the weapon
			// ability talent.
			ownerId.Value = null;
		}

		/// <summary>
		/// Returns this model for ILevelOwner and the hero selector for IHeroSelector; any other
		/// type gives null.
		/// </summary>
		public object GetService(Type type) {
			if (type == typeof(ILevelOwner)) return this;
			if (type == typeof(IHeroSelector)) return heroSelector;
			return null;
		}

		/// <summary>
		/// New weapons start from a dictionary holding only the id, so every other key takes its
		/// default.
		/// </summary>
		static Dictionary<string, object> CreateDefaultSource(string id) {
			var dictionary = new Dictionary<string, object>();
			dictionary.Add("id", id);
			return dictionary;
		}

		void Initialize() {
			levelContainer = new LevelContainer(Source, "level", 0, ItemType.MaxLevel, 1).AddTo(Disposables);
			// Cost is round(CostA * (int)Pow(level+1, CostB)), and the power is truncated before
			// multiplying. For example, CostA 10 and CostB 1.5 at level 2 give Pow(3, 1.5) =
			// 5.196, truncated to 5, so the cost is 50.
			levelUpCost = levelContainer.Level.Select(x => new Rune((int)System.Math.Round(ItemType.CostA * (int)Math.Pow(x + 1, ItemType.CostB)))).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
			ownerId = Source.ValueAsReactiveProperty("owner", (object)null).SelectReactiveProperty<object, string>(MyValueConverterProvider.Default);
			heroSelector = new HeroSelector(this);

			talentContainer = new TalentContainer().AddTo(Disposables);
			partyAbility = ItemType.PartyAbility.CreateInstance(this);
			talentContainer.Talents.Add(partyAbility);

			weaponAbility = ItemType.WeaponAbility.CreateInstance(this);
			// Switch drops the previous hero's aliveness stream when the owner changes, so only
			// the current owner's state adds or removes the weapon ability. A null owner counts as
			// not alive.
			ownerId.Select(id => { return (id == null ? new ConstantProperty<bool>(false) : context.HeroAliveness.IsAlive(id)); }).Switch().Subscribe(x => {
				if (x) {
					talentContainer.Talents.Add(weaponAbility);
				} else {
					talentContainer.Talents.Remove(weaponAbility);
				}
			}).AddTo(Disposables);

			var canSpandable = context.RuneWallet.CanSpendReactive(levelUpCost).AddTo(Disposables);
			// The level cap is checked first, so a weapon at MaxLevel reports MaxLevel even when
			// runes would cover the cost.
			levelUpState = Observable.CombineLatest(levelContainer.Level, canSpandable, (level, spandable) => {
				if (level >= ItemType.MaxLevel)
					return WeaponLevelUpState.MaxLevel;
				if (!spandable)
					return WeaponLevelUpState.NotEnoughRune;
				return WeaponLevelUpState.Available;
			}).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
			levelUpCommand = levelUpState.Select(state => state == WeaponLevelUpState.Available).ToReactiveCommand().AddTo(Disposables);
			levelUpCommand.Subscribe(_ => {
				// The spend can still fail, and then the level stays the same and no event is
				// published.
				var isSpent = context.RuneWallet.Spend(levelUpCost.Value);
				if (isSpent) {
					levelContainer.Level.Value += 1;
					MessageBroker.Default.Publish(new WeaponLevelUpEvent(1));
				}
			}).AddTo(Disposables);

			// DistinctUntilChanged stops a change from one hero id to another from emitting the
			// attach state again.
			var isAttached = ownerId.Select(x => (x != null)).DistinctUntilChanged();
			attachState = isAttached.Select(attached => attached ? WeaponAttachState.Attached : WeaponAttachState.Available).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
			// The command can execute only while the weapon is unattached, so moving it to another
			// hero needs Detach first.
			attachCommand = attachState.Select(state => state == WeaponAttachState.Available).ToReactiveCommand<string>().AddTo(Disposables);
			attachCommand.Subscribe(heroId => {
				ownerId.Value = heroId;
			}).AddTo(Disposables);
		}

		// classes

		private class HeroSelector : IHeroSelector {
			// properties

			public IReadOnlyReactiveProperty<string> HeroId { get { return heroId; } }

			// fields

			ConstantProperty<string> heroId;

			// constructor

			public HeroSelector(WeaponModel parent) {
				// The hero id comes from the weapon type, not from the current owner, and never
				// changes.
				this.heroId = parent.ItemType.HeroId.ToConstantProperty();
			}
		}

		public class Converter : IValueConverter<object, WeaponModel> {
			// fields

			IIdedObjectProvider<WeaponType> weaponTypeProvider;
			WeaponCreationContext context;

			// constructors

			public Converter(IIdedObjectProvider<WeaponType> weaponTypeProvider, WeaponCreationContext context) {
				this.weaponTypeProvider = weaponTypeProvider;
				this.context = context;
			}

			// methods

			public WeaponModel Convert(object value) {
				// Rebuilds a model from a saved dictionary by looking up its type through the "id"
				// key; the same dictionary becomes the model's source.
				var source = (Dictionary<string, object>)value;
				var id = source.GetString("id");
				return new WeaponModel(weaponTypeProvider.Get(id), context, source);
			}

			/// <summary>
			/// Hands back the model's Source dictionary as its saved form.
			/// </summary>
			public object ConvertBack(WeaponModel value) {
				return value.Source;
			}
		}
	}
}
