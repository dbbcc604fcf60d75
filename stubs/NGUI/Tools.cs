// Stand-in for NGUITools.DestroyChildren and NGUI's Localization.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    /// <summary>Takes the children off at once (so the parent is empty now) and destroys them.</summary>
    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount > 0)
        {
            var child = t.GetChild(0);
            child.SetParent(null, false);
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }
}

/// <summary>The project ships no localization table: Get returns the key itself unless a table has been loaded.</summary>
public static class Localization
{
    static readonly Dictionary<string, string> table = new Dictionary<string, string>();

    public static string Get(string key) { return key != null && table.TryGetValue(key, out var value) ? value : key; }
}
