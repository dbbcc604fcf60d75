/*
 * Returns the nested dictionary stored under key, creating and storing an empty one first if
 * absent.
 */
using System.Collections.Generic;

public static class DictionaryExtentions
{
	public static Dictionary<string, object> SetDefaultDicitonary(this IDictionary<string, object> source, string key)
	{
		return (Dictionary<string, object>)source.SetDefaultLazy(key, () => new Dictionary<string, object>());
	}
}
