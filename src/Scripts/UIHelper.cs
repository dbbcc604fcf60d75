/*
 * Static pass-throughs to UnityEngine.Object.Instantiate and Destroy for prefabs and objects.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public static class UIHelper
{
    public static Object InstantiatePrefab(Object prefab)
    {
        return UnityEngine.Object.Instantiate(prefab);
    }
    public static void Destroy(Object obj)
    {
        UnityEngine.Object.Destroy(obj);
    }
}
