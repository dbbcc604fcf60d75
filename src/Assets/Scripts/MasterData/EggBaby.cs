/*
 * Pairs a monster id with an integer weight, and builds one from a parsed JSON dictionary.
 * Conversion back to JSON is not supported.
 */
using System;
using System.Collections.Generic;

public struct EggBaby
{
	public string MonsterId;
	
	public int Weight;
	
	
	public EggBaby(string monsterId, int weight)
	{
		MonsterId = monsterId;
		Weight = weight;
	}

	public class Converter : IValueConverter<object, EggBaby>
	{
		public static readonly Converter Default = new Converter();
		public EggBaby Convert(object value)
		{
			// The input must already be a dictionary, or the cast throws.
			var obj = (Dictionary<string, object>)value;
			var monsterId = MiniJsonHelper.GetString(obj, "monster_id");
			// Weight is required: .Value throws when GetInt finds no value.
			var weight = MiniJsonHelper.GetInt(obj, "weight").Value;
			return new EggBaby(monsterId, weight);
		}
		public object ConvertBack(EggBaby value)
		{
			throw new NotSupportedException();
		}
	}
}
