/*
 * Holds formula classes that each turn into a reactive double through CreateInstance. The
 * ConvertibleFormula attribute pairs a formula name with a nested Converter, which builds the
 * formula from a string-keyed dictionary. Conversion runs one way only, and ConvertBack throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ScottGarland;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public static class Formulas
{
	[ConvertibleFormula("linear_of_level", typeof(LinearOfLevelDouble.Converter))]
	public class LinearOfLevelDouble : IFormula
	{
		private readonly double slope, intercept;

		public LinearOfLevelDouble(double slope, double intercept)
		{
			this.slope = slope;
			this.intercept = intercept;
		}

		public IReadOnlyReactiveProperty<double> CreateInstance(IServiceProvider services)
		{
			// Requires an ILevelOwner from the provider; if none is returned, the cast yields null
			// and reading Level throws.
			var levelOwner = (ILevelOwner)services.GetService(typeof(ILevelOwner));
			// Recomputed on every level change: slope 2, intercept 5 and level 3 give 5 + 3 × 2 =
			// 11.
			return levelOwner.Level.Select(x => this.intercept + x * this.slope).ToReadOnlyReactivePropertySafe();
		}

		public class Converter : IValueConverter<object, LinearOfLevelDouble>
		{
			public LinearOfLevelDouble Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var slope = MyValueConverterProvider.Default.GetConverter<object, double>().Convert(dict["slope"]);
				// slope is required, so a missing key throws KeyNotFoundException; intercept is
				// optional and defaults to 0.
				var intercept = dict.ContainsKey("intercept") ? MyValueConverterProvider.Default.GetConverter<object, double>().Convert(dict["intercept"]) : 0;
				return new LinearOfLevelDouble(slope, intercept);
			}

			public object ConvertBack(LinearOfLevelDouble value)
			{
				throw new NotSupportedException();
			}
		}
	}

	[ConvertibleFormula("constant", typeof(Constant.Converter))]
	public class Constant : IFormula
	{
		private readonly double raw;

		public Constant(double raw)
		{
			this.raw = raw;
		}

		public IReadOnlyReactiveProperty<double> CreateInstance(IServiceProvider services)
		{
			// Ignores services and returns a fresh property on each call, whose value stays at
			// raw.
			return new ReactiveProperty<double>(this.raw);
		}

		public class Converter : IValueConverter<object, Constant>
		{
			public Constant Convert(object value)
			{
				var dict = (Dictionary<string, object>)value;
				var raw = MyValueConverterProvider.Default.GetConverter<object, double>().Convert(dict["value"]);
				return new Constant(raw);
			}

			public object ConvertBack(Constant value)
			{
				throw new NotSupportedException();
			}
		}
	}
}
