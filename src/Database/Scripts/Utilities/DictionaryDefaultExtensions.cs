/*
 * Dictionary lookups with a fallback. The GetValueOrDefault variants only read, while the
 * SetDefault variants also store the fallback under a missing key and return what is now stored.
 */
using System;
using System.Collections.Generic;

public static class DictionaryDefaultExtensions
{
	public static TV GetValueOrDefault<TK, TV>(this IDictionary<TK, TV> dictionary, TK key) =>
		dictionary.TryGetValue(key, out var value) ? value : default(TV);
	

	public static TV GetValueOrDefault<TK, TV>(this IDictionary<TK, TV> dictionary, TK key, TV defaultValue) =>
		dictionary.TryGetValue(key, out var value) ? value : defaultValue;
	
	
	/// <summary>
	/// The factory runs only on a miss, so costly defaults are not built for keys already present.
	/// </summary>
	public static TV GetValueOrDefaultLazy<TK, TV>(this IDictionary<TK, TV> dictionary, TK key, Func<TV> defaultValueFactory) =>
		dictionary.TryGetValue(key, out var value) ? value : defaultValueFactory();
	

	public static TV SetDefault<TK, TV>(this IDictionary<TK, TV> dictionary, TK key)
	{
		if (!dictionary.TryGetValue(key, out var value))
			dictionary.Add(key, value = default(TV));
		
		return value;
	}
	
	public static TV SetDefault<TK, TV>(this IDictionary<TK, TV> dictionary, TK key, TV defaultValue)
	{
		if (!dictionary.TryGetValue(key, out var value))
			dictionary.Add(key, value = defaultValue);
		
		return value;
	}


	public static TV SetDefaultLazy<TK, TV>(this IDictionary<TK, TV> dictionary, TK key, Func<TV> defaultValueFactory)
	{
		if (!dictionary.TryGetValue(key, out var value))
			dictionary.Add(key, value = defaultValueFactory());
		
		return value;
	}
}
