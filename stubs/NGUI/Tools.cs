// Stand-in for NGUITools.DestroyChildren and NGUI's Localization.
using System.Collections.Generic;
using System.Linq;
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

/// <summary>Reads the text asset "Localization" (CSV: a header line "KEY,Language", then "key,text") on first use; a key it lacks is returned as it is.</summary>
public static class Localization
{
    static Dictionary<string, string> table;

    public static string Get(string key)
    {
        table = table ?? ((TextAsset)Resources.Load("Localization", typeof(TextAsset))).text.Split('\n').Skip(1)
            .Select(line => line.TrimEnd('\r').Split(',', 2)).Where(cells => cells.Length == 2).ToDictionary(cells => cells[0], cells => cells[1]);
        return key != null && table.TryGetValue(key, out var value) ? value : key;
    }
}
