/*
 * Read-only lookup of IIdedObject values by their Id, built once from a sequence and answering id
 * queries from a dictionary.
 */
using System.Linq;
using System.Collections.Generic;

public class IdedObjectContainer<T> : IIdedObjectProvider<T>
    where T : IIdedObject
{
    private Dictionary<string, T> dict;

    public IdedObjectContainer(IEnumerable<T> types)
    {
        // ToDictionary throws ArgumentException if two objects share an Id.
        this.dict = types.ToDictionary(x => x.Id);
    }

    public IDictionary<string, T> ItemsForIds
    {
        get { return this.dict; }
    }

    public IEnumerable<string> AllIds()
    {
        return this.dict.Keys;
    }

    public IEnumerable<T> AllObjects()
    {
        return this.dict.Values;
    }

    public bool Contains(string id)
    {
        return this.dict.ContainsKey(id);
    }

    public T Get(string id)
    {
        // An unknown id yields default(T) instead of throwing.
        return this.dict.GetValueOrDefault(id);
    }
}
