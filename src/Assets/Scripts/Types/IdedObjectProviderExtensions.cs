using System.Linq;
using System.Collections.Generic;

public static class IdedObjectProviderExtensions
{
    /// <summary>
    /// returns the all objects in the provider.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source"></param>
    /// <returns></returns>
    public static IEnumerable<T> AllObjects<T>(this IIdedObjectProvider<T> source)
        where T : IIdedObject
    {
        // Each object is fetched through Get in AllIds order. The query is re-run on every
        // enumeration.
        return source.AllIds().Select(id => source.Get(id));
    }
}
