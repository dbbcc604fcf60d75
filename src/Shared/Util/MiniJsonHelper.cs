/*
 * Parses JSON text with MiniJSON and reads typed values from the resulting dictionaries. The
 * getters return null when a key is missing or holds another type, instead of throwing. Integer
 * getters accept either boxed long or boxed int, and the floating getters also widen those
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;

public static class MiniJsonHelper
{
	public static Dictionary<string, object> ParseToDictionary(string json)
	{
		// Returns null when the top-level JSON value is not an object, and ParseToList likewise
		// returns null when it is not an array.
		return Json.Deserialize(json) as Dictionary<string, object>;
	}

	public static List<object> ParseToList(string json)
	{
		return Json.Deserialize(json) as List<object>;
	}

	// Dictionary

	public static Dictionary<string, object> GetDictionary(this Dictionary<string, object> dict, string key)
	{
		return dict.GetValueOrDefault(key) as Dictionary<string, object>;
	}

	public static List<object> GetList(this Dictionary<string, object> dict, string key)
	{
		return dict.GetValueOrDefault(key) as List<object>;
	}

	public static List<T> GetObjectList<T>(this Dictionary<string, object> dict, string key, Func<Dictionary<string, object>, T> selector)
	{
		// A missing or non-list value gives null rather than an empty list.
		var list = (dict.GetValueOrDefault(key) as List<object>);
		if (list == null)
		{
			return null;
		}

		var results = new List<T>(list.Count);
		foreach (var x in list)
		{
			var item = x as Dictionary<string, object>;
			// Non-dictionary elements are skipped, so the result can be shorter than the source
			// list.
			if (item != null)
			{
				results.Add(selector(item));
			}
		}
		return results;
	}

	public static string GetString(this Dictionary<string, object> dict, string key)
	{
		return dict.GetValueOrDefault(key, null) as string;
	}

	public static long? GetLong(Dictionary<string, object> dict, string key)
	{
		var value = dict.GetValueOrDefault(key, null);
		if (value is long)
		{
			return (long)value;
		}
		if (value is int)
		{
			return (int)value;
		}
		return null;
	}

	public static int? GetInt(this Dictionary<string, object> dict, string key)
	{
		var value = dict.GetValueOrDefault(key, null);
		if (value is long)
		{
			try
			{
				// A long outside the int range, such as 3000000000, returns null instead of
				// wrapping.
				return checked((int)(long)value);
			}
			catch (OverflowException)
			{
				return null;
			}
		}
		if (value is int)
		{
			return (int)value;
		}
		return null;
	}

	public static double? GetDouble(this Dictionary<string, object> dict, string key)
	{
		var value = dict.GetValueOrDefault(key, null);
		if (value is double)
		{
			return (double)value;
		}
		if (value is float)
		{
			return (float)value;
		}
		if (value is long)
		{
			return (long)value;
		}
		if (value is int)
		{
			return (int)value;
		}
		return null;
	}

	public static float? GetFloat(Dictionary<string, object> dict, string key)
	{
		var value = dict.GetValueOrDefault(key, null);
		if (value is double)
		{
			// Narrowing from double can lose precision, and values beyond the float range become
			// infinity.
			return (float)(double)value;
		}
		if (value is float)
		{
			return (float)value;
		}
		if (value is long)
		{
			return (long)value;
		}
		if (value is int)
		{
			return (int)value;
		}
		return null;
	}

	public static bool? GetBool(Dictionary<string, object> dict, string key)
	{
		var value = dict.GetValueOrDefault(key, null);
		// Only real booleans count, so the string "true" or the number 1 yields null.
		if (value is bool)
		{
			return (bool)value;
		}
		return null;
	}

	public static DateTimeOffset? GetTimestamp(Dictionary<string, object> dict, string key)
	{
		// Only integer values count, so a string or fractional timestamp gives null.
		var x = GetLong(dict, key);
		if (x != null)
		{
			return UnixTime.ToDateTimeOffset(x.Value);
		}
		return null;
	}

	public static DateTimeOffset? GetTimestampLocal(this Dictionary<string, object> dict, string key)
	{
		var x = GetLong(dict, key);
		if (x != null)
		{
			// Same conversion as GetTimestamp, then shifted to the local time offset.
			return UnixTime.ToDateTimeOffset(x.Value).ToLocalTime();
		}
		return null;
	}
}
