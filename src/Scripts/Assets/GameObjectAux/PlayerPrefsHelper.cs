using UnityEngine;

/// <summary>Booleans kept in PlayerPrefs as 0 or 1.</summary>
public static class PlayerPrefsHelper
{
	public static bool GetBool(string key, bool defaultValue = false)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}
}
