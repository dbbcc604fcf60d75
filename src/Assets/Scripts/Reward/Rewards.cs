/*
 * Each nested class is one kind of reward. Its Apply method grants the reward by calling into a
 * wallet, an inventory, the drop inbox or the fairy skill container. A nested Converter turns the
 * reward to and from a string-keyed dictionary, under the key named in its ConvertibleReward
 * attribute. Converters find the target stores through the IServiceProvider they are built with,
 * and many defer that lookup behind an ILazy that is read only in Apply or Merge. The drop rewards
 * credit nothing themselves: they split their amount into plain Gold or Diamonds rewards and add
 * those to the DropInbox. FairyGift wraps another reward and converts it through the
 * RewardConverter service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using UniRx.Diagnostics;
using ScottGarland;
using Logger = UniRx.Diagnostics.Logger;


public static class Rewards
{
	/// <summary>
	/// A reward that changes nothing when applied; it serializes to an empty dictionary.
	/// </summary>
	[ConvertibleReward("empty", typeof(Converter))]
	public class Empty : IReward
	{
		public void Apply()
		{
		}

		public override string ToString()
		{
			return "empty";
		}

		public class Converter : IValueConverter<object, Empty>
		{
			public Converter(IServiceProvider services)
			{
			}

			/// <summary>
			/// The payload is ignored, so any value, including null, yields a fresh Empty.
			/// </summary>
			public Empty Convert(object value)
			{
				return new Empty();
			}

			public object ConvertBack(Empty value)
			{
				return new Dictionary<string, object>();
			}
		}
	}

	[ConvertibleReward("gold", typeof(Converter))]
	public class Gold : IReward
	{
		global::Gold amount;
		string from;
		/// <summary>
		/// Lazy, so a reward rebuilt from a dictionary does not look up its GoldWallet until Apply
		/// or Merge reads Value.
		/// </summary>
		ILazy<GoldWallet> wallet;

		/// <summary>
		/// Wraps an already resolved wallet in a lazy value that just returns it.
		/// </summary>
		public Gold(global::Gold amount, string from, GoldWallet wallet)
			: this(amount, from, Lazy.Create(() => wallet))
		{
		}

		public Gold(global::Gold amount, string from, ILazy<GoldWallet> wallet)
		{
			this.amount = amount;
			this.from = from;
			this.wallet = wallet;
		}

		public global::Gold Amount { get { return amount; } }
		public string From { get { return from; } }

		public void Apply()
		{
			wallet.Value.Add(amount);
		}

		/// <summary>
		/// Combines Gold rewards into one for the first reward's wallet, e.g. 100 and 250 to the
		/// same wallet give a single Gold of 350. It returns null if the sequence is empty, if the
		/// first wallet is null, or if any reward's wallet differs. The sequence is enumerated up
		/// to three times, by Any, First and foreach.
		/// </summary>
		public static Gold Merge(IEnumerable<Gold> rewards)
		{
			if (!rewards.Any())
			{
				return null;
			}

			var first = rewards.First();
			var wallet = first.wallet.Value;
			if (wallet == null)
			{
				return null;
			}

			var sum = BigIntegerConstants.Zero;
			foreach (var reward in rewards)
			{
				sum += reward.amount.Value;
				// The mismatch check runs after the add, but returning null discards the partial
				// sum anyway.
				if (wallet != reward.wallet.Value)
				{
					return null;
				}
			}

			// The merged reward keeps no source string, so its From is null.
			return new Gold(new global::Gold(sum), null, wallet);
		}

		public override string ToString()
		{
			return string.Format("gold, amount={0}, from={1}", amount.Value, from);
		}

		public class Converter : IValueConverter<object, Gold>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public Gold Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				// ConvertBack writes the amount as its ToString text, so the BigInteger converter
				// here must accept that string to round-trip.
				var amount = MyValueConverterProvider.Default.GetConverter<object, BigInteger>().Convert(dict["amount"]);
				var from = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["from"]);
				// The lambda captures services, so the GoldWallet is resolved on each read of the
				// lazy's Value. If the service is missing, the cast yields null and Apply would
				// fail on Add.
				return new Gold(new global::Gold(amount), from, Lazy.Create(() => (GoldWallet)services.GetService(typeof(GoldWallet))));
			}

			public object ConvertBack(Gold value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("amount", value.amount.Value.ToString());
				dict.Add("from", value.from);
				return dict;
			}
		}
	}

	[ConvertibleReward("drop_gold", typeof(Converter))]
	public class DropGold : IReward
	{
		global::Gold amount;
		int count;
		string from;
		ILazy<GoldWallet> wallet;
		DropInbox dropInbox;

		public DropGold(global::Gold amount, int count, string from, GoldWallet wallet, DropInbox dropInbox)
			: this(amount, count, from, Lazy.Create(wallet), dropInbox)
		{
		}

		public DropGold(global::Gold amount, int count, string from, ILazy<GoldWallet> wallet, DropInbox dropInbox)
		{
			this.amount = amount;
			this.count = count;
			this.from = from;
			this.wallet = wallet;
			this.dropInbox = dropInbox;
		}

		public global::Gold Amount { get { return amount; } }
		public int Count { get { return count; } }
		public string From { get { return from; } }

		/// <summary>
		/// Nothing is credited here. GoldHelper.Split divides the amount into count pieces, and
		/// each piece becomes a Gold reward added to the drop inbox. The pieces share this reward's
		/// source string and its lazy wallet.
		/// </summary>
		public void Apply()
		{
			foreach (var split in GoldHelper.Split(amount.Value, count, 0.1f))
			{
				dropInbox.Add(new Gold(new global::Gold(split), from, wallet));
			}
		}

		public override string ToString()
		{
			return string.Format("drop gold, amount={0}, count={1}, from={2}", amount.Value, count, from);
		}

		public class Converter : IValueConverter<object, DropGold>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public DropGold Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var amount = MyValueConverterProvider.Default.GetConverter<object, BigInteger>().Convert(dict["amount"]);
				var count = MyValueConverterProvider.Default.GetConverter<object, int>().Convert(dict["count"]);
				var from = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["from"]);
				// The drop inbox is resolved now, at conversion, while the wallet stays deferred
				// until a split reward is applied.
				var dropInbox = (DropInbox)services.GetService(typeof(DropInbox));
				return new DropGold(new global::Gold(amount), count, from, Lazy.Create(() => (GoldWallet)services.GetService(typeof(GoldWallet))), dropInbox);
			}

			public object ConvertBack(DropGold value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("amount", value.amount.Value.ToString());
				// Count is stored as a plain int, whereas the amount is stored as text.
				dict.Add("count", value.count);
				dict.Add("from", value.from);
				return dict;
			}
		}
	}

	[ConvertibleReward("diamonds", typeof(Converter))]
	public class Diamonds : IReward
	{
		Diamond amount;
		string from;
		ILazy<DiamondWallet> wallet;

		public Diamonds(Diamond amount, string from, DiamondWallet wallet)
			: this(amount, from, Lazy.Create(wallet))
		{
		}

		public Diamonds(Diamond amount, string from, ILazy<DiamondWallet> wallet)
		{
			this.amount = amount;
			this.from = from;
			this.wallet = wallet;
		}

		public Diamond Amount { get { return amount; } }
		public string From { get { return from; } }

		public void Apply()
		{
			wallet.Value.Add(amount);
		}

		public override string ToString()
		{
			return string.Format("diamonds, amount={0}, from={1}", amount.Value, from);
		}

		public class Converter : IValueConverter<object, Diamonds>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public Diamonds Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var amount = MyValueConverterProvider.Default.GetConverter<object, int>().Convert(dict["amount"]);
				var from = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["from"]);
				// The stored integer is always rebuilt as free diamonds.
				return new Diamonds(Diamond.CreateFreeDiamonds(amount), from, Lazy.Create(() => (DiamondWallet)services.GetService(typeof(DiamondWallet))));
			}

			public object ConvertBack(Diamonds value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("amount", value.amount.Value);
				dict.Add("from", value.from);
				return dict;
			}
		}
	}

	[ConvertibleReward("drop_diamonds", typeof(Converter))]
	public class DropDiamonds : IReward
	{
		Diamond amount;
		string from;
		ILazy<DiamondWallet> wallet;
		DropInbox dropInbox;

		public DropDiamonds(Diamond amount, string from, DiamondWallet wallet, DropInbox dropInbox)
			: this(amount, from, Lazy.Create(wallet), dropInbox)
		{
		}

		public DropDiamonds(Diamond amount, string from, ILazy<DiamondWallet> wallet, DropInbox dropInbox)
		{
			this.amount = amount;
			this.from = from;
			this.wallet = wallet;
			this.dropInbox = dropInbox;
		}

		public Diamond Amount { get { return amount; } }
		public string From { get { return from; } }

		public void Apply()
		{
			// Queues one single-diamond reward per free diamond. A FreeAmount of 5 adds five
			// Diamonds rewards of 1 each to the inbox, and 0 or less adds none.
			for (int i = 0; i < amount.FreeAmount; i++)
			{
				dropInbox.Add(new Diamonds(Diamond.CreateFreeDiamonds(1), from, wallet));
			}
		}

		public override string ToString()
		{
			return string.Format("drop diamonds, amount={0}", amount.Value);
		}

		public class Converter : IValueConverter<object, DropDiamonds>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public DropDiamonds Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var amount = MyValueConverterProvider.Default.GetConverter<object, int>().Convert(dict["amount"]);
				var from = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["from"]);
				var dropInbox = (DropInbox)services.GetService(typeof(DropInbox));
				// The drop inbox is fetched eagerly; the diamond wallet lookup is deferred.
				return new DropDiamonds(Diamond.CreateFreeDiamonds(amount), from, Lazy.Create(() => (DiamondWallet)services.GetService(typeof(DiamondWallet))), dropInbox);
			}

			public object ConvertBack(DropDiamonds value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("amount", value.amount.Value);
				dict.Add("from", value.from);
				return dict;
			}
		}
	}

	[ConvertibleReward("mana", typeof(Converter))]
	public class Mana : IReward
	{
		global::Mana amount;
		ILazy<ManaWallet> wallet;
		string from;

		/// <summary>
		/// Unlike Gold and Diamonds, this constructor takes the wallet before the source string.
		/// </summary>
		public Mana(global::Mana amount, ManaWallet wallet, string from)
			: this(amount, Lazy.Create(wallet), from)
		{
		}

		public Mana(global::Mana amount, ILazy<ManaWallet> wallet, string from)
		{
			this.amount = amount;
			this.wallet = wallet;
			this.from = from;
		}

		public global::Mana Amount { get { return amount; } }
		public string From { get { return from; } }

		public void Apply()
		{
			wallet.Value.Add(amount);
		}

		public override string ToString()
		{
			return string.Format("mana, amount={0}, from={1}", amount.Value, from);
		}

		public class Converter : IValueConverter<object, Mana>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public Mana Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var amount = MyValueConverterProvider.Default.GetConverter<object, int>().Convert(dict["amount"]);
				var from = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["from"]);
				// CreateWithState passes services as an explicit state argument instead of
				// capturing it in a closure; the ManaWallet lookup is still deferred.
				return new Mana(new global::Mana(amount), Lazy.CreateWithState(services, serv => (ManaWallet)serv.GetService(typeof(ManaWallet))), from);
			}

			public object ConvertBack(Mana value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("amount", value.amount.Value);
				dict.Add("from", value.from);
				return dict;
			}
		}
	}

	[ConvertibleReward("rune", typeof(Converter))]
	public class Rune : IReward
	{
		TapMonster.Rune amount;
		ILazy<TapMonster.RuneWallet> wallet;
		string from;

		public Rune(TapMonster.Rune amount, TapMonster.RuneWallet wallet, string from)
			: this(amount, Lazy.Create(wallet), from)
		{
		}

		public Rune(TapMonster.Rune amount, ILazy<TapMonster.RuneWallet> wallet, string from)
		{
			this.amount = amount;
			this.wallet = wallet;
			this.from = from;
		}

		public TapMonster.Rune Amount { get { return amount; } }
		public string From { get { return from; } }

		public void Apply()
		{
			wallet.Value.Add(amount);
		}

		public override string ToString()
		{
			return string.Format("rune, amount={0}, from={1}", amount.Value, from);
		}

		public class Converter : IValueConverter<object, Rune>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public Rune Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				// Unlike the other converters, this one reads through dictionary helper methods
				// rather than the default converter provider.
				var amount = dict.GetInt("amount").Value;
				var from = dict.GetString("from");
				return new Rune(new TapMonster.Rune(amount), Lazy.Create(() => (TapMonster.RuneWallet)services.GetService(typeof(TapMonster.RuneWallet))), from);
			}

			public object ConvertBack(Rune value)
			{
				var dict = new Dictionary<string, object>();
				dict.Add("amount", value.amount.Value);
				dict.Add("from", value.from);
				return dict;
			}
		}
	}

	[ConvertibleReward("egg", typeof(Converter))]
	public class Egg : IReward
	{
		/// <summary>
		/// Lazy, so the EggInventory is only looked up when the egg is granted.
		/// </summary>
		ILazy<EggInventory> eggInventory;
		EggType eggType;

		public Egg(EggInventory eggInventory, EggType eggType)
			: this(Lazy.Create(eggInventory), eggType)
		{
		}

		public Egg(ILazy<EggInventory> eggInventory, EggType eggType)
		{
			this.eggInventory = eggInventory;
			this.eggType = eggType;
		}

		public EggType EggType { get { return eggType; } }

		public void Apply()
		{
			eggInventory.Value.IncrementEgg(eggType);
		}

		public class Converter : IValueConverter<object, Egg>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public Egg Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var eggContainer = (IdedObjectContainer<EggType>)services.GetService(typeof(IdedObjectContainer<EggType>));
				var eggId = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["egg_id"]);
				// The egg type is resolved from its id during conversion, so an id missing from
				// ItemsForIds fails here rather than in Apply.
				return new Egg(Lazy.Create(() => (EggInventory)services.GetService(typeof(EggInventory))), eggContainer.ItemsForIds[eggId]);
			}

			public object ConvertBack(Egg value)
			{
				var dict = new Dictionary<string, object>();
				// The id is written with ToString, and Convert reads it back through the string
				// converter.
				dict.Add("egg_id", value.eggType.Id.ToString());
				return dict;
			}
		}
	}

	[ConvertibleReward("monster", typeof(Converter))]
	public class Monster : IReward
	{
		static readonly Logger logger = new Logger("Rewards.Monster");
		MonsterInventory monsterInventory;
		MonsterType monsterType;
		MonsterCreationContext context;
		EggType eggType;

		public Monster(MonsterInventory monsterInventory, MonsterType monsterType, MonsterCreationContext context, EggType eggType)
		{
			this.monsterInventory = monsterInventory;
			this.monsterType = monsterType;
			this.context = context;
			this.eggType = eggType;
		}

		public MonsterType MonsterType { get { return monsterType; } }
		public EggType EggType { get { return eggType; } }

		/// <summary>
		/// A failed TryAdd is treated as a duplicate: it only logs a warning and Apply returns
		/// normally, so the reward counts as applied.
		/// </summary>
		public void Apply()
		{
			var result = monsterInventory.TryAdd(new MonsterModel(monsterType, context));
			if (!result)
			{
				logger.WarningFormatLazy("monster duplicate, id={0}", monsterType.Id);
			}
		}

		public class Converter : IValueConverter<object, Monster>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public Monster Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				// Every dependency, including the inventory and creation context, is resolved at
				// conversion time, and no lazy lookup is used.
				var inventory = (MonsterInventory)services.GetService(typeof(MonsterInventory));
				var monsterTypeContainer = (IdedObjectContainer<MonsterType>)services.GetService(typeof(IdedObjectContainer<MonsterType>));
				var eggTypeContainer = (IdedObjectContainer<EggType>)services.GetService(typeof(IdedObjectContainer<EggType>));
				var context = (MonsterCreationContext)services.GetService(typeof(MonsterCreationContext));
				var monsterId = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["monster_id"]);
				var eggId = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dict["egg_id"]);
				return new Monster(inventory, monsterTypeContainer.ItemsForIds[monsterId], context, eggTypeContainer.ItemsForIds[eggId]);
			}

			public object ConvertBack(Monster value)
			{
				var dict = new Dictionary<string, object>();
				// Ids are stored as is, without ToString, while Convert reads them back through
				// the string converter.
				dict.Add("monster_id", value.monsterType.Id);
				dict.Add("egg_id", value.eggType.Id);
				return dict;
			}
		}
	}

	[ConvertibleReward("fairy_skill", typeof(Converter))]
	public class FairySkill : IReward
	{
		ISkillType skillType;
		/// <summary>
		/// Kept so Apply can resolve the skill container and build the skill instance at grant
		/// time.
		/// </summary>
		IServiceProvider services;

		public FairySkill(ISkillType skillType, IServiceProvider services)
		{
			this.skillType = skillType;
			this.services = services;
		}

		public ISkillType SkillType { get { return skillType; } }

		/// <summary>
		/// Creates a skill instance from the type using the stored services and activates it with
		/// an empty provider. It then assigns the result to SkillInfo.Value, replacing whatever
		/// skill info was there.
		/// </summary>
		public void Apply()
		{
			var fairySkillContainer = (FairySkillContainer)services.GetService(typeof(FairySkillContainer));
			var skill = skillType.CreateInstance(services);
			fairySkillContainer.SkillInfo.Value = new FairySkillInfo(skill, skill.Activate(EmptyServiceProvider.Default));
		}

		public class Converter : IValueConverter<object, FairySkill>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public FairySkill Convert(object value)
			{
				// A new SkillTypeConverter is built on every call, both here and in ConvertBack.
				var skillTypeConverter = new SkillTypeConverter();
				var dict = (Dictionary<string, object>)value;
				var skillType = skillTypeConverter.Convert(dict["skill"]);
				return new FairySkill(skillType, services);
			}

			public object ConvertBack(FairySkill value)
			{
				var skillTypeConverter = new SkillTypeConverter();
				var dict = new Dictionary<string, object>();
				dict.Add("skill", skillTypeConverter.ConvertBack(value.skillType));
				return dict;
			}
		}
	}

	/// <summary>
	/// Wraps any reward with a video flag and applies it by delegating to the inner reward.
	/// </summary>
	[ConvertibleReward("fairy_gift", typeof(Converter))]
	public class FairyGift : IFairyGift
	{
		IReward inner;
		bool video;

		public FairyGift(IReward reward, bool video)
		{
			inner = reward;
			this.video = video;
		}

		public IReward InnerReward { get { return inner; } }
		public bool Video { get { return video; } }

		public void Apply()
		{
			inner.Apply();
		}

		public class Converter : IValueConverter<object, FairyGift>
		{
			IServiceProvider services;

			public Converter(IServiceProvider services)
			{
				this.services = services;
			}

			public FairyGift Convert(object value)
			{
				// The inner reward goes through the general RewardConverter, so it can be any
				// registered kind, including another FairyGift. The converter is fetched from
				// services on each call.
				var rewardConverter = (RewardConverter)services.GetService(typeof(RewardConverter));
				var dict = (Dictionary<string, object>)value;
				var inner = rewardConverter.Convert(dict["reward"]);
				var video = MyValueConverterProvider.Default.GetConverter<object, bool>().Convert(dict["video"]);
				return new FairyGift(inner, video);
			}

			public object ConvertBack(FairyGift value)
			{
				var rewardConverter = (RewardConverter)services.GetService(typeof(RewardConverter));
				var dict = new Dictionary<string, object>();
				// ConvertBack mirrors Convert: the inner reward is serialized by the same
				// RewardConverter and nested under "reward".
				dict.Add("reward", rewardConverter.ConvertBack(value.inner));
				dict.Add("video", value.video);
				return dict;
			}
		}
	}
}
