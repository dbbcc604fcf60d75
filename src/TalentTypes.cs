/*
 * Turns parsed configuration into talent definitions and builds live talents from them. A
 * configuration entry, given as a dictionary, goes to the nested Converter that the attribute on
 * each class pairs with a key string; the converter builds an immutable type object that keeps a
 * parsed formula. Calling CreateInstance on that object with a service provider then yields a
 * talent from the Talents namespace, fed by the formula's value. Some types reshape that value
 * first, and several also read a hero id from an IHeroSelector service. Conversion runs one way
 * only: every ConvertBack throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using M4u;
using MiniJSON;
using ScottGarland;
using UniRx;

/// <summary>
/// A static container that only groups the nested talent types; it holds no state, so building or
/// converting one type never affects another.
/// </summary>
public static class TalentTypes
{
	#region Generic

	/// <summary>
	/// Pairs the key "empty" with the nested Converter. Any entry under this key ends up as the
	/// shared Default, whatever its payload holds.
	/// </summary>
	[ConvertibleTalentType("empty", typeof(Converter))]
	public class Empty : ITalentType
	{
		/// <summary>
		/// Empty has no fields, so this one shared instance can stand for every occurrence of the
		/// key without any state leaking between users.
		/// </summary>
		public static readonly Empty Default = new Empty();

		/// <summary>
		/// The service provider is not used here, and each call returns a new Talents.Empty, so
		/// talents are not shared even though the type object is.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.Empty();
		}

		public class Converter : IValueConverter<object, Empty>
		{
			/// <summary>
			/// Ignores the value entirely, including null or a non-dictionary payload, so this
			/// converter cannot fail on malformed input the way the others can.
			/// </summary>
			public Empty Convert(object value)
			{
				return Empty.Default;
			}

			/// <summary>
			/// Conversion is one-way: no talent type can be turned back into its configuration, so
			/// callers must not try to round-trip these objects.
			/// </summary>
			public object ConvertBack(Empty value)
			{
				throw new NotSupportedException();
			}
		}
	}

	#endregion

	/// <summary>
	/// Unlike most of the types below, this key's talent gets its value as a BigInteger rather than
	/// as the formula's raw output.
	/// </summary>
	[ConvertibleTalentType("base_tap_damage", typeof(Converter))]
	public class TapDamage : ITalentType
	{
		/// <summary>
		/// Parsed once when the configuration is converted. It is readonly and reused for every
		/// talent this type creates.
		/// </summary>
		private readonly IFormula formula;

		public TapDamage(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Asks the formula for an instance bound to the given services, then maps each value
		/// through ToBigInteger. ToReadOnlyReactiveProperty wraps the result so the talent can read
		/// the latest value and also be notified when the formula's output changes.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.TapDamage(
				formula.CreateInstance(services).Select(x => x.ToBigInteger()).ToReadOnlyReactiveProperty()
			);
		}

		public class Converter : IValueConverter<object, TapDamage>
		{
			/// <summary>
			/// Expects the dictionary shape that MiniJSON produces for a JSON object.
			/// </summary>
			public TapDamage Convert(object value)
			{
				// The direct cast throws InvalidCastException if the payload is not a string-keyed
				// dictionary. A null payload passes the cast and then fails on the indexer below.
				var dict = (Dictionary<string, object>)value;
				// A missing "formula" key throws KeyNotFoundException instead of yielding a
				// default, so every entry for this key must carry one. The shape of the formula
				// payload is left to FormulaConverter.
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new TapDamage(formula);
			}

			/// <summary>
			/// Like the other converters, this one is one-way.
			/// </summary>
			public object ConvertBack(TapDamage value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Reads the same single "formula" field as TapDamage. The difference is that the formula's
	/// output is passed on unchanged.
	/// </summary>
	[ConvertibleTalentType("increase_all_damage_party", typeof(Converter))]
	public class IncreaseAllDamageParty : ITalentType
	{
		/// <summary>
		/// Immutable configuration. The formula is shared across every talent this type object
		/// creates.
		/// </summary>
		private readonly IFormula formula;

		public IncreaseAllDamageParty(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Passes the formula instance through unchanged, so the talent receives the formula's own
		/// output type. Compare this with the conversions done in TapDamage and
		/// DecreaseWavesPerRound.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseAllDamageParty(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseAllDamageParty>
		{
			public IncreaseAllDamageParty Convert(object value)
			{
				// Has the same failure modes as the TapDamage converter: a wrong payload type
				// throws on the cast, and a missing "formula" key throws on the lookup.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseAllDamageParty(formula);
			}

			public object ConvertBack(IncreaseAllDamageParty value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Has the same payload and build path as the "party" type above; only the key and the talent
	/// class created differ.
	/// </summary>
	[ConvertibleTalentType("increase_all_damage_otomo", typeof(Converter))]
	public class IncreaseAllDamageOtomo : ITalentType
	{
		private readonly IFormula formula;

		public IncreaseAllDamageOtomo(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Takes no services beyond those the formula itself may resolve from the provider.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseAllDamageOtomo(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseAllDamageOtomo>
		{
			public IncreaseAllDamageOtomo Convert(object value)
			{
				// Cast and lookup here throw on malformed entries instead of returning a partial
				// object.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseAllDamageOtomo(formula);
			}

			public object ConvertBack(IncreaseAllDamageOtomo value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This is a formula-only type whose value goes straight to the talent.
	/// </summary>
	[ConvertibleTalentType("increase_mana_from_prestige", typeof(Converter))]
	public class IncreaseManaFromPrestige : ITalentType
	{
		private readonly IFormula formula;

		public IncreaseManaFromPrestige(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// A new formula instance is requested on each call, so two talents made from this type
		/// object each get their own binding to the services passed in.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseManaFromPrestige(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseManaFromPrestige>
		{
			public IncreaseManaFromPrestige Convert(object value)
			{
				// The dictionary is read-only here; no keys other than "formula" are consulted, so
				// extra fields in the entry are silently ignored.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseManaFromPrestige(formula);
			}

			public object ConvertBack(IncreaseManaFromPrestige value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This is one of the two types whose formula output is reshaped before it reaches the talent;
	/// here it becomes an int.
	/// </summary>
	[ConvertibleTalentType("decrease_waves_per_round", typeof(Converter))]
	public class DecreaseWavesPerRound : ITalentType
	{
		private readonly IFormula formula;

		public DecreaseWavesPerRound(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Each formula value is rounded with Math.Round and cast to int. Math.Round defaults to
		/// rounding half to even, so 2.5 becomes 2, 3.5 becomes 4 and 2.6 becomes 3. Changing the
		/// rounding mode changes which wave counts a formula yields at midpoints. The result is
		/// wrapped in a read-only reactive property so later formula changes reach the talent.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.DecreaseWavesPerRound(
				formula.CreateInstance(services).Select(x => (int)Math.Round(x)).ToReadOnlyReactiveProperty()
			);
		}

		public class Converter : IValueConverter<object, DecreaseWavesPerRound>
		{
			/// <summary>
			/// Configuration only supplies the formula. The rounding to an int happens later, per
			/// talent, in CreateInstance.
			/// </summary>
			public DecreaseWavesPerRound Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new DecreaseWavesPerRound(formula);
			}

			public object ConvertBack(DecreaseWavesPerRound value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Payload for this key is the same single-formula dictionary as the other formula-only types.
	/// </summary>
	[ConvertibleTalentType("decrease_all_hero_cost", typeof(Converter))]
	public class DecreaseAllHeroCost : ITalentType
	{
		private readonly IFormula formula;
		public DecreaseAllHeroCost(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// The talent gets the formula's value unchanged; no clamping or rounding happens at this
		/// level.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.DecreaseAllHeroCost(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, DecreaseAllHeroCost>
		{
			public DecreaseAllHeroCost Convert(object value)
			{
				// A missing or mistyped payload throws before any type object is built, so a bad
				// entry never yields a half-configured type.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new DecreaseAllHeroCost(formula);
			}

			public object ConvertBack(DecreaseAllHeroCost value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This key has a matching "otomo" variant below; the two share their code and differ only in
	/// the talent class created.
	/// </summary>
	[ConvertibleTalentType("increase_zako_gold_party", typeof(Converter))]
	public class IncreaseZakoGoldParty : ITalentType
	{
		private readonly IFormula formula;

		public IncreaseZakoGoldParty(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Services are passed only to the formula; this type resolves nothing from the provider
		/// itself.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseZakoGoldParty(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseZakoGoldParty>
		{
			public IncreaseZakoGoldParty Convert(object value)
			{
				// Builds the type from the "formula" entry alone.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseZakoGoldParty(formula);
			}

			public object ConvertBack(IncreaseZakoGoldParty value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// The "otomo" counterpart of the type above, with identical conversion and construction.
	/// </summary>
	[ConvertibleTalentType("increase_zako_gold_otomo", typeof(Converter))]
	public class IncreaseZakoGoldOtomo : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseZakoGoldOtomo(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// A new Talents.IncreaseZakoGoldOtomo is built on each call; the type object itself stays
		/// unchanged.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseZakoGoldOtomo(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseZakoGoldOtomo>
		{
			public IncreaseZakoGoldOtomo Convert(object value)
			{
				// The same exceptions apply as in the other converters: InvalidCastException for a
				// wrong payload type and KeyNotFoundException without "formula".
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseZakoGoldOtomo(formula);
			}

			public object ConvertBack(IncreaseZakoGoldOtomo value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Another party/otomo pair keyed by separate strings; each key must map to its own Converter
	/// for the attribute lookup to build the right class.
	/// </summary>
	[ConvertibleTalentType("increase_treasure_gold_party", typeof(Converter))]
	public class IncreaseTreasureGoldParty : ITalentType
	{
		private readonly IFormula formula;

		public IncreaseTreasureGoldParty(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// The formula instance is handed over unchanged.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseTreasureGoldParty(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseTreasureGoldParty>
		{
			public IncreaseTreasureGoldParty Convert(object value)
			{
				// Reads only the "formula" key.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseTreasureGoldParty(formula);
			}

			public object ConvertBack(IncreaseTreasureGoldParty value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// The type paired with the one above. Its code is the same apart from the talent class.
	/// </summary>
	[ConvertibleTalentType("increase_treasure_gold_otomo", typeof(Converter))]
	public class IncreaseTreasureGoldOtomo : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseTreasureGoldOtomo(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Services reach the formula only.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseTreasureGoldOtomo(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseTreasureGoldOtomo>
		{
			public IncreaseTreasureGoldOtomo Convert(object value)
			{
				// Malformed entries throw here at conversion time, not later when the talent is
				// created.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseTreasureGoldOtomo(formula);
			}

			public object ConvertBack(IncreaseTreasureGoldOtomo value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This formula-only type has a counterpart "otomo" key below.
	/// </summary>
	[ConvertibleTalentType("increase_boss_gold_party", typeof(Converter))]
	public class IncreaseBossGoldParty : ITalentType
	{
		private readonly IFormula formula;

		public IncreaseBossGoldParty(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Each call yields a distinct talent with its own formula instance.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseBossGoldParty(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseBossGoldParty>
		{
			public IncreaseBossGoldParty Convert(object value)
			{
				// Only the "formula" field of the entry is used.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseBossGoldParty(formula);
			}

			public object ConvertBack(IncreaseBossGoldParty value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This type pairs with the "party" one above.
	/// </summary>
	[ConvertibleTalentType("increase_boss_gold_otomo", typeof(Converter))]
	public class IncreaseBossGoldOtomo : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseBossGoldOtomo(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Passes the formula output through without conversion.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseBossGoldOtomo(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseBossGoldOtomo>
		{
			public IncreaseBossGoldOtomo Convert(object value)
			{
				// Cast and key lookup throw on bad input.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseBossGoldOtomo(formula);
			}

			public object ConvertBack(IncreaseBossGoldOtomo value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Single-formula type; the talent gets the raw formula output.
	/// </summary>
	[ConvertibleTalentType("increase_fairy_gold", typeof(Converter))]
	public class IncreaseFairyGold : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseFairyGold(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Uses services only for the formula.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseFairyGold(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseFairyGold>
		{
			public IncreaseFairyGold Convert(object value)
			{
				// Converts only the "formula" entry.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseFairyGold(formula);
			}

			public object ConvertBack(IncreaseFairyGold value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Single-formula type; nothing is reshaped before the talent receives the value.
	/// </summary>
	[ConvertibleTalentType("increase_egg_drop_chance", typeof(Converter))]
	public class IncreaseEggDropChance : ITalentType
	{
		private readonly IFormula formula;

		public IncreaseEggDropChance(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Builds the talent from the formula instance bound to these services.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseEggDropChance(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseEggDropChance>
		{
			public IncreaseEggDropChance Convert(object value)
			{
				// Throws if the entry is not a dictionary or lacks "formula".
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseEggDropChance(formula);
			}

			public object ConvertBack(IncreaseEggDropChance value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This is the first of the types that also need an IHeroSelector from the service provider
	/// when a talent is created.
	/// </summary>
	[ConvertibleTalentType("increase_hero_power_duration", typeof(Converter))]
	public class IncreaseHeroPowerDuration : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseHeroPowerDuration(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// The provider must supply an IHeroSelector. GetService returns null when the provider has
		/// no such service, and reading HeroId from null throws NullReferenceException. HeroId is
		/// read once here and its value is passed to the talent along with the formula instance.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			// This is a hard cast, so a registered service that does not implement IHeroSelector
			// throws InvalidCastException.
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.IncreaseHeroPowerDuration(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseHeroPowerDuration>
		{
			public IncreaseHeroPowerDuration Convert(object value)
			{
				// Configuration carries no hero id; the hero is chosen only at talent creation
				// through the selector service.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseHeroPowerDuration(formula);
			}

			public object ConvertBack(IncreaseHeroPowerDuration value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Needs an IHeroSelector at creation time like the type above, so its talents can only be
	/// built from a provider that offers one.
	/// </summary>
	[ConvertibleTalentType("increase_tap_damage_by_hero_damage", typeof(Converter))]
	public class IncreaseTapDamageByHeroDamage : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseTapDamageByHeroDamage(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Resolves the selector, reads its HeroId, and passes it first, ahead of the formula
		/// instance.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.IncreaseTapDamageByHeroDamage(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseTapDamageByHeroDamage>
		{
			public IncreaseTapDamageByHeroDamage Convert(object value)
			{
				// Reads only "formula"; the hero comes from services, not from the entry.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseTapDamageByHeroDamage(formula);
			}

			public object ConvertBack(IncreaseTapDamageByHeroDamage value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only; unlike the hero types around it, this one resolves nothing but the formula
	/// from the service provider.
	/// </summary>
	[ConvertibleTalentType("increase_damage_vs_boss", typeof(Converter))]
	public class IncreaseDamageVsBoss : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseDamageVsBoss(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// The talent gets the formula output directly.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseDamageVsBoss(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseDamageVsBoss>
		{
			public IncreaseDamageVsBoss Convert(object value)
			{
				// Throws on a non-dictionary payload or a missing "formula" key.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseDamageVsBoss(formula);
			}

			public object ConvertBack(IncreaseDamageVsBoss value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This is the only type here whose configuration holds a second field besides the formula: an
	/// enemy attribute fixed when the entry is converted.
	/// </summary>
	[ConvertibleTalentType("increase_hero_damage_vs_attribute", typeof(Converter))]
	public class IncreaseHeroDamageVsAttribute : ITalentType
	{
		private readonly IFormula formula;
		/// <summary>
		/// Set once from the entry, and shared by every talent this type object creates.
		/// </summary>
		private readonly EnemyAttribute attribute;

		public IncreaseHeroDamageVsAttribute(IFormula formula, EnemyAttribute attribute)
		{
			this.formula = formula;
			this.attribute = attribute;
		}

		/// <summary>
		/// Needs an IHeroSelector like the other hero types. The hero id is passed first, then the
		/// stored attribute, then the formula instance, matching the talent constructor's parameter
		/// order.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.IncreaseHeroDamageVsAttribute(selector.HeroId, attribute, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseHeroDamageVsAttribute>
		{
			public IncreaseHeroDamageVsAttribute Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				// The attribute text is read with MiniJsonHelper.GetString under the key
				// "attribute" and turned into an EnemyAttribute by EnemyAttributeHelper, once per
				// entry. What an absent or unknown string yields is decided by those helpers.
				var attribute = EnemyAttributeHelper.FromString(MiniJsonHelper.GetString(dict, "attribute"));
				return new IncreaseHeroDamageVsAttribute(formula, attribute);
			}

			public object ConvertBack(IncreaseHeroDamageVsAttribute value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This hero-scoped type takes the hero id from the selector service and its value from the
	/// formula.
	/// </summary>
	[ConvertibleTalentType("increase_hero_damage", typeof(Converter))]
	public class IncreaseHeroDamage : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseHeroDamage(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Fails with NullReferenceException when the provider lacks an IHeroSelector, as in the
		/// other hero-scoped types.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.IncreaseHeroDamage(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseHeroDamage>
		{
			public IncreaseHeroDamage Convert(object value)
			{
				// The entry holds only the formula; the hero is bound later.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseHeroDamage(formula);
			}

			public object ConvertBack(IncreaseHeroDamage value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Hero-scoped, using the same selector pattern.
	/// </summary>
	[ConvertibleTalentType("increase_hero_attack_speed", typeof(Converter))]
	public class IncreaseHeroAttackSpeed : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseHeroAttackSpeed(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Reads HeroId once at creation; later changes to the selector do not reach an already
		/// built talent through this argument.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.IncreaseHeroAttackSpeed(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseHeroAttackSpeed>
		{
			public IncreaseHeroAttackSpeed Convert(object value)
			{
				// Converts the "formula" entry only.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseHeroAttackSpeed(formula);
			}

			public object ConvertBack(IncreaseHeroAttackSpeed value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This hero-scoped type passes the formula's value unchanged, with no rounding, even though
	/// its counterpart DecreaseWavesPerRound rounds.
	/// </summary>
	[ConvertibleTalentType("decrease_hero_power_cooldown", typeof(Converter))]
	public class DecreaseHeroPowerCooldown : ITalentType
	{
		private readonly IFormula formula;
		public DecreaseHeroPowerCooldown(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Needs an IHeroSelector in the provider.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.DecreaseHeroPowerCooldown(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, DecreaseHeroPowerCooldown>
		{
			public DecreaseHeroPowerCooldown Convert(object value)
			{
				// Throws if "formula" is missing.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new DecreaseHeroPowerCooldown(formula);
			}

			public object ConvertBack(DecreaseHeroPowerCooldown value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Hero-scoped, so the talent is tied to the hero the selector reports at creation time.
	/// </summary>
	[ConvertibleTalentType("decrease_boss_damage_on_hero", typeof(Converter))]
	public class DecreaseBossDamageOnHero : ITalentType
	{
		private readonly IFormula formula;
		public DecreaseBossDamageOnHero(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Resolves the selector, then builds the talent from its HeroId and the formula instance.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.DecreaseBossDamageOnHero(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, DecreaseBossDamageOnHero>
		{
			public DecreaseBossDamageOnHero Convert(object value)
			{
				// Only "formula" is read from the entry.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new DecreaseBossDamageOnHero(formula);
			}

			public object ConvertBack(DecreaseBossDamageOnHero value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Hero-scoped, with the same construction as the other selector-based types.
	/// </summary>
	[ConvertibleTalentType("increase_hero_regeneration", typeof(Converter))]
	public class IncreaseHeroRegeneration : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseHeroRegeneration(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// A missing IHeroSelector service surfaces here as a NullReferenceException.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.IncreaseHeroRegeneration(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseHeroRegeneration>
		{
			public IncreaseHeroRegeneration Convert(object value)
			{
				// Throws on malformed entries.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseHeroRegeneration(formula);
			}

			public object ConvertBack(IncreaseHeroRegeneration value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This is the last of the hero-scoped types in this class.
	/// </summary>
	[ConvertibleTalentType("decrease_hero_respawn_time", typeof(Converter))]
	public class DecreaseHeroRespawnTime : ITalentType
	{
		private readonly IFormula formula;
		public DecreaseHeroRespawnTime(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Passes the selector's HeroId and the formula instance to the talent.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			var selector = (IHeroSelector)services.GetService(typeof(IHeroSelector));
			return new Talents.DecreaseHeroRespawnTime(selector.HeroId, formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, DecreaseHeroRespawnTime>
		{
			public DecreaseHeroRespawnTime Convert(object value)
			{
				// Reads the single "formula" field.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new DecreaseHeroRespawnTime(formula);
			}

			public object ConvertBack(DecreaseHeroRespawnTime value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only; it needs no hero selector.
	/// </summary>
	[ConvertibleTalentType("decrease_boss_health", typeof(Converter))]
	public class DecreaseBossHealth : ITalentType
	{
		private readonly IFormula formula;
		public DecreaseBossHealth(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// The formula value is passed without conversion.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.DecreaseBossHealth(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, DecreaseBossHealth>
		{
			public DecreaseBossHealth Convert(object value)
			{
				// Throws on a wrong payload type or a missing "formula".
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new DecreaseBossHealth(formula);
			}

			public object ConvertBack(DecreaseBossHealth value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only; the value is passed through unchanged.
	/// </summary>
	[ConvertibleTalentType("increase_critical_chance", typeof(Converter))]
	public class IncreaseCriticalChance : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseCriticalChance(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Builds the talent from the formula instance alone.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseCriticalChance(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseCriticalChance>
		{
			public IncreaseCriticalChance Convert(object value)
			{
				// Only "formula" is consulted.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseCriticalChance(formula);
			}

			public object ConvertBack(IncreaseCriticalChance value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only, with the same shape as the type above.
	/// </summary>
	[ConvertibleTalentType("increase_critical_multiplier", typeof(Converter))]
	public class IncreaseCriticalMultiplier : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseCriticalMultiplier(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// No conversion is applied to the formula's output.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseCriticalMultiplier(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseCriticalMultiplier>
		{
			public IncreaseCriticalMultiplier Convert(object value)
			{
				// Throws on malformed entries.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseCriticalMultiplier(formula);
			}

			public object ConvertBack(IncreaseCriticalMultiplier value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only; the key string names the talent, and nothing in this class interprets it.
	/// </summary>
	[ConvertibleTalentType("increase_enryuzan_damage", typeof(Converter))]
	public class IncreaseEnryuzanDamage : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseEnryuzanDamage(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Services are passed only to the formula.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseEnryuzanDamage(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseEnryuzanDamage>
		{
			public IncreaseEnryuzanDamage Convert(object value)
			{
				// Reads only "formula".
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseEnryuzanDamage(formula);
			}

			public object ConvertBack(IncreaseEnryuzanDamage value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only type.
	/// </summary>
	[ConvertibleTalentType("increase_glare_bloom_damage", typeof(Converter))]
	public class IncreaseGlareBloomDamage : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseGlareBloomDamage(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Hands the formula instance straight to the talent.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseGlareBloomDamage(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseGlareBloomDamage>
		{
			public IncreaseGlareBloomDamage Convert(object value)
			{
				// Throws if the entry lacks "formula".
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseGlareBloomDamage(formula);
			}

			public object ConvertBack(IncreaseGlareBloomDamage value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only; the value goes to the talent unchanged, with no clamping to a probability
	/// range at this level.
	/// </summary>
	[ConvertibleTalentType("increase_deadly_chop_chance", typeof(Converter))]
	public class IncreaseDeadlyChopChance : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseDeadlyChopChance(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Builds the talent from the formula instance.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseDeadlyChopChance(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseDeadlyChopChance>
		{
			public IncreaseDeadlyChopChance Convert(object value)
			{
				// Only the "formula" key is read.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseDeadlyChopChance(formula);
			}

			public object ConvertBack(IncreaseDeadlyChopChance value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only type.
	/// </summary>
	[ConvertibleTalentType("increase_song_of_spirits_increase", typeof(Converter))]
	public class IncreaseSongOfSpiritsIncrease : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseSongOfSpiritsIncrease(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Passes the formula output unchanged.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseSongOfSpiritsIncrease(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseSongOfSpiritsIncrease>
		{
			public IncreaseSongOfSpiritsIncrease Convert(object value)
			{
				// Throws on a bad payload.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseSongOfSpiritsIncrease(formula);
			}

			public object ConvertBack(IncreaseSongOfSpiritsIncrease value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only type.
	/// </summary>
	[ConvertibleTalentType("increase_cure_etoile_heal", typeof(Converter))]
	public class IncreaseCureEtoileHeal : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseCureEtoileHeal(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// The talent receives the formula instance directly.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseCureEtoileHeal(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseCureEtoileHeal>
		{
			public IncreaseCureEtoileHeal Convert(object value)
			{
				// Reads the single "formula" field.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseCureEtoileHeal(formula);
			}

			public object ConvertBack(IncreaseCureEtoileHeal value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Formula-only type.
	/// </summary>
	[ConvertibleTalentType("increase_raging_power_increase", typeof(Converter))]
	public class IncreaseRagingPowerIncrease : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseRagingPowerIncrease(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Passes the formula output through without conversion.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseRagingPowerIncrease(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseRagingPowerIncrease>
		{
			public IncreaseRagingPowerIncrease Convert(object value)
			{
				// Throws on a wrong payload type or a missing "formula".
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseRagingPowerIncrease(formula);
			}

			public object ConvertBack(IncreaseRagingPowerIncrease value)
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// This is the last type in the class, formula-only like most of the others.
	/// </summary>
	[ConvertibleTalentType("increase_gold_steel_gold", typeof(Converter))]
	public class IncreaseGoldSteelGold : ITalentType
	{
		private readonly IFormula formula;
		public IncreaseGoldSteelGold(IFormula formula)
		{
			this.formula = formula;
		}

		/// <summary>
		/// Builds the talent from the formula instance bound to these services; no selector is
		/// needed.
		/// </summary>
		public ITalent CreateInstance(IServiceProvider services)
		{
			return new Talents.IncreaseGoldSteelGold(formula.CreateInstance(services));
		}

		public class Converter : IValueConverter<object, IncreaseGoldSteelGold>
		{
			public IncreaseGoldSteelGold Convert(object value)
			{
				// Malformed entries throw here, as in every converter except Empty's.
				var dict = (Dictionary<string, object>)value;
				IFormula formula = FormulaConverter.Default.Convert(dict["formula"]);
				return new IncreaseGoldSteelGold(formula);
			}

			/// <summary>
			/// One-way like the others; this ConvertBack always throws NotSupportedException.
			/// </summary>
			public object ConvertBack(IncreaseGoldSteelGold value)
			{
				throw new NotSupportedException();
			}
		}
	}
}
