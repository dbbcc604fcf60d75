/*
 * A single owned monster backed by its source dictionary, whose level, partner hero id and sleep
 * cooldown are bound to the keys "level", "partner" and "sleep_cooldown". Initialize wires the
 * derived state: the mana level-up cost, the level-up and pairing states, and commands whose
 * can-execute follows those states. The context supplies the tick source for the cooldown timer,
 * the shared mana wallet that is spent from, and the hero aliveness that decides whether the otomo
 * ability is active. The party ability is added to Talents at creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using TapMonster;
using UniRx;

public class MonsterModel : InventoryItem<MonsterType>, IServiceProvider, ILevelOwner, ITalentOwner
{
	private MonsterCreationContext context;

	private LevelContainer levelContainer;

	private IReactiveProperty<string> partnerHeroId;

	private IReactiveProperty<TimeSpan> sleepCooldown;

	private IReadOnlyReactiveProperty<Mana> levelUpCost;

	private MonsterModel.PartnerSelector partnerSelector;

	private ITalent partyAbility;

	private ITalent otomoAbility;

	private CountdownTickTimer sleepCooldownTimer;

	private TalentContainer talentContainer;

	private ReadOnlyReactiveProperty<MonsterLevelUpState> levelUpState;

	private ReactiveCommand levelUpCommand;

	private ReadOnlyReactiveProperty<MonsterPairState> pairState;

	private ReactiveCommand<string> pairCommand;

	IReadOnlyReactiveProperty<int> ILevelOwner.Level
	{
		get
		{
			return this.levelContainer.Level;
		}
	}

	public IReactiveProperty<int> Level
	{
		get
		{
			return this.levelContainer.Level;
		}
	}

	public IReadOnlyReactiveProperty<Mana> LevelUpCost
	{
		get
		{
			return this.levelUpCost;
		}
	}

	public IReactiveProperty<string> PartnerHeroId
	{
		get
		{
			return this.partnerHeroId;
		}
	}

	public ITalent PartyAbility
	{
		get
		{
			return this.partyAbility;
		}
	}

	public ITalent OtomoAbility
	{
		get
		{
			return this.otomoAbility;
		}
	}

	public IReactiveProperty<TimeSpan> SleepCooldownRemaining
	{
		get
		{
			return this.sleepCooldownTimer.TimeRemaining;
		}
	}

	public IReadOnlyReactiveCollection<ITalent> Talents
	{
		get
		{
			return this.talentContainer.Talents;
		}
	}

	public IReadOnlyReactiveProperty<MonsterLevelUpState> LevelUpState
	{
		get
		{
			return this.levelUpState;
		}
	}

	public IReactiveCommand<Unit> LevelUpCommand
	{
		get
		{
			return this.levelUpCommand;
		}
	}

	public IReadOnlyReactiveProperty<MonsterPairState> PairState
	{
		get
		{
			return this.pairState;
		}
	}

	public IReactiveCommand<string> PairCommand
	{
		get
		{
			return this.pairCommand;
		}
	}

	/// <summary>
	/// Builds a fresh monster whose source holds only its type id, so the other values fall back to
	/// the defaults given in Initialize.
	/// </summary>
	public MonsterModel(MonsterType monsterType, MonsterCreationContext context) : this(monsterType, context, MonsterModel.CreateDefaultSource(monsterType.Id))
	{
	}

	public MonsterModel(MonsterType monsterType, MonsterCreationContext context, Dictionary<string, object> source) : base(monsterType, source)
	{
		// These checks run before Initialize, which dereferences Ticks, ManaWallet and
		// HeroAliveness.
		if (context.Ticks == null)
		{
			throw new ArgumentNullException("context.Ticks");
		}
		if (context.ManaWallet == null)
		{
			throw new ArgumentNullException("context.ManaWallet");
		}
		if (context.HeroAliveness == null)
		{
			throw new ArgumentNullException("context.HeroAliveness");
		}
		this.context = context;
		this.Initialize();
	}

	public void Sleep()
	{
		// Starts a one-hour cooldown, and while any time remains, pairState reports Asleep.
		this.sleepCooldownTimer.Start(TimeSpan.FromMinutes(60.0));
	}

	public void WakeUp()
	{
		this.sleepCooldownTimer.Reset();
	}

	/// <summary>
	/// Unpairing also puts the monster to sleep, so it cannot be paired again until the cooldown
	/// ends or WakeUp is called.
	/// </summary>
	public void RemovePair()
	{
		this.partnerHeroId.Value = null;
		this.Sleep();
	}

	/// <summary>
	/// Returns this monster for ILevelOwner and its partner selector for IHeroSelector; any other
	/// type gets null.
	/// </summary>
	public object GetService(Type type)
	{
		if (type == typeof(ILevelOwner))
		{
			return this;
		}
		if (type == typeof(IHeroSelector))
		{
			return this.partnerSelector;
		}
		return null;
	}

	private static Dictionary<string, object> CreateDefaultSource(string id)
	{
		return new Dictionary<string, object>
		{
			{
				"id",
				id
			}
		};
	}

	private void Initialize()
	{
		this.levelContainer = new LevelContainer(base.Source, "level", 0, base.ItemType.MaxLevel, 1).AddTo(this.Disposables);
		// Cost is round(CostA * (int)((level+1)^CostB)), with the power truncated to int before
		// multiplying. For example, CostA 10, CostB 2 and level 3 give 4^2 = 16, so the cost is
		// 160 mana.
		this.levelUpCost = (from x in this.levelContainer.Level
		select new Mana((int)Math.Round(this.ItemType.CostA * (float)((int)Math.Pow(x + 1, this.ItemType.CostB))))).ToReadOnlyReactivePropertySafe<Mana>().AddTo(this.Disposables);
		this.partnerHeroId = this.Source.ValueAsReactiveProperty("partner", null).SelectReactiveProperty<object, string>(MyValueConverterProvider.Default);
		this.sleepCooldown = this.Source.ValueAsReactiveProperty("sleep_cooldown", "0:0:0").SelectReactiveProperty<object, TimeSpan>(MyValueConverterProvider.Default);
		// The timer resumes from the saved remaining cooldown, and the next line writes its
		// remaining time back to "sleep_cooldown".
		this.sleepCooldownTimer = CountdownTickTimer.StartNew(this.context.Ticks, this.sleepCooldown.Value).AddTo(this.Disposables);
		this.sleepCooldownTimer.TimeRemaining.SubscribeToProperty(this.sleepCooldown).AddTo(this.Disposables);
		this.partnerSelector = new MonsterModel.PartnerSelector(this);
		this.talentContainer = new TalentContainer().AddTo(this.Disposables);
		this.partyAbility = this.ItemType.PartyAbility.CreateInstance(this);
		this.talentContainer.Talents.Add(this.partyAbility);
		this.otomoAbility = this.ItemType.OtomoAbility.CreateInstance(this);
		// Switch follows only the aliveness stream of the current partner, and no partner yields
		// false. As a result, the otomo ability is in Talents only while the partner hero is
		// alive.
		this.partnerHeroId.Select<string, IObservable<bool>>(delegate(string id)
		{
			if (id != null)
			{
				return this.context.HeroAliveness.IsAlive(id);
			}
			return new ConstantProperty<bool>(false);
		}).Switch<bool>().Subscribe(delegate(bool x)
		{
			if (x)
			{
				this.talentContainer.Talents.Add(this.otomoAbility);
			}
			else
			{
				this.talentContainer.Talents.Remove(this.otomoAbility);
			}
		}).AddTo(this.Disposables);
		// This flag from the wallet for the current level-up cost feeds CalcLevelUpState together
		// with the level.
		ReadOnlyReactiveProperty<bool> spandable = this.context.ManaWallet.CanSpendReactive(this.levelUpCost).AddTo(this.Disposables);
		this.levelUpState = this.levelContainer.Level.CombineLatest(spandable, (int level, bool canSpend) => this.CalcLevelUpState(level, canSpend)).ToReadOnlyReactivePropertySafe<MonsterLevelUpState>().AddTo(this.Disposables);
		this.levelUpCommand = (from state in this.levelUpState
		select state == MonsterLevelUpState.Available).ToReactiveCommand(true).AddTo(this.Disposables);
		// Spend can still return false, and only on success does the level rise by one and a
		// MonsterLevelUpEvent get published.
		this.levelUpCommand.Subscribe(delegate(Unit _)
		{
			bool success = this.context.ManaWallet.Spend(this.levelUpCost.Value, null, false);
			if (success)
			{
				this.levelContainer.Level.Value++;
				MessageBroker.Default.Publish<MonsterLevelUpEvent>(new MonsterLevelUpEvent(1));
			}
		}).AddTo(this.Disposables);
		// True while any cooldown time remains, and DistinctUntilChanged keeps per-tick updates
		// from re-emitting the same state.
		IObservable<bool> sleepCooldownAvailable = (from x in this.sleepCooldownTimer.TimeRemaining
		select x > TimeSpan.Zero).DistinctUntilChanged<bool>();
		IObservable<bool> pairAvilable = (from x in this.partnerHeroId
		select x != null).DistinctUntilChanged<bool>();
		// Asleep takes priority over Paired, so a paired monster with cooldown running reports
		// Asleep. With no cooldown, a partner gives Paired and no partner gives Available.
		this.pairState = sleepCooldownAvailable.CombineLatest(pairAvilable, (bool sleep, bool paired) => (!sleep) ? ((!paired) ? MonsterPairState.Available : MonsterPairState.Paired) : MonsterPairState.Asleep).ToReadOnlyReactivePropertySafe<MonsterPairState>().AddTo(this.Disposables);
		this.pairCommand = (from state in this.pairState
		select state == MonsterPairState.Available).ToReactiveCommand<string>(true).AddTo(this.Disposables);
		// Pairing stores the hero id and clears any cooldown.
		this.pairCommand.Subscribe(delegate(string heroId)
		{
			this.partnerHeroId.Value = heroId;
			this.WakeUp();
		}).AddTo(this.Disposables);
	}

	private MonsterLevelUpState CalcLevelUpState(int level, bool spandable)
	{
		// Max level is checked before mana, so a maxed monster reports MaxLevel even when it could
		// pay.
		if (level >= base.ItemType.MaxLevel)
		{
			return MonsterLevelUpState.MaxLevel;
		}
		if (!spandable)
		{
			return MonsterLevelUpState.NotEnoughMana;
		}
		return MonsterLevelUpState.Available;
	}

	public class Converter : IValueConverter<object, MonsterModel>
	{
		private IIdedObjectProvider<MonsterType> monsterTypeProvider;

		private MonsterCreationContext context;

		public Converter(IIdedObjectProvider<MonsterType> monsterTypeProvider, MonsterCreationContext context)
		{
			this.monsterTypeProvider = monsterTypeProvider;
			this.context = context;
		}

		/// <summary>
		/// Expects a dictionary holding "id" and passes it to the model as its source. ConvertBack
		/// returns the model's Source.
		/// </summary>
		public MonsterModel Convert(object value)
		{
			Dictionary<string, object> dictionary = (Dictionary<string, object>)value;
			string id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dictionary["id"]);
			return new MonsterModel(this.monsterTypeProvider.Get(id), this.context, dictionary);
		}

		public object ConvertBack(MonsterModel value)
		{
			return value.Source;
		}
	}

	/// <summary>
	/// Exposes the partner hero id read-only to IHeroSelector consumers obtained through
	/// GetService.
	/// </summary>
	private class PartnerSelector : IHeroSelector
	{
		private MonsterModel parent;

		public IReadOnlyReactiveProperty<string> HeroId
		{
			get
			{
				return this.parent.PartnerHeroId;
			}
		}

		public PartnerSelector(MonsterModel parent)
		{
			this.parent = parent;
		}
	}
}
