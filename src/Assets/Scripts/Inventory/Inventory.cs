/*
 * Reactive inventory of items of type T, each tied to an item type TD looked up by id. The list
 * stored under "items" in the source dictionary is converted item by item into a reactive
 * collection of T. A read-only dictionary keyed by each item's ItemType.Id is derived from that
 * collection. Items are added through TryAdd or MutableItems.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

// InventoryItem: Source: items
public class Inventory<T, TD> : DisposableBase
    where T : class, IInventoryItem<TD>
    where TD : IIdedObject
{
    private ReactiveDictionary<string, object> source;
    private IIdedObjectProvider<TD> itemTypeProvider;

    private IReactiveCollection<T> list;
    private IReadOnlyReactiveDictionary<string, T> dict;

    public Inventory(Dictionary<string, object> source,
        IIdedObjectProvider<TD> itemTypeProvider, IValueConverter<object, T> converter,
        Func<List<object>> defaultItems)
    {
        this.source = source.ToReactiveDictionary();
        this.itemTypeProvider = itemTypeProvider;

        // defaultItems is passed as the factory for the "items" entry, which supplies the list
        // that is converted into items.
        this.list = ((List<object>)source.SetDefaultLazy("items", defaultItems.Invoke))
            .SelectReactiveCollection(converter);

        // Keyed by ItemType.Id, so the inventory expects at most one item per type.
        this.dict = this.list.SelectToReadOnlyReactiveDictionary(x => x.ItemType.Id);
    }

    public IReadOnlyReactiveCollection<T> Items
    {
        get { return this.list; }
    }

    public IReactiveCollection<T> MutableItems
    {
        // Same collection as Items; adding through it skips TryAdd's duplicate-type check.
        get { return this.list; }
    }

    public IReadOnlyReactiveDictionary<string, T> ItemsForIds
    {
        get { return this.dict; }
    }

    protected IDictionary<string, object> Source
    {
        get { return this.source; }
    }

    protected IIdedObjectProvider<TD> ItemTypeProvider
    {
        get { return itemTypeProvider; }
    }

    public T Get(string id)
    {
        T item;
        // An unknown id returns null; the cast lets TryGetValue be called through IDictionary.
        if (((IDictionary<string, T>)this.ItemsForIds).TryGetValue(id, out item))
        {
            return item;
        }
        else
        {
            return null;
        }
    }

    public IReadOnlyReactiveProperty<T> GetAsReactiveProperty(string id)
    {
        // While the id is absent the property holds default(T), which is null because T is a
        // class.
        return this.dict.ValueAsReadOnlyReactiveProperty(id, default(T));
    }

    public bool TryAdd(T item)
    {
        // A second item of a type that is already present is rejected, and false is returned.
        if (!this.dict.ContainsKey(item.ItemType.Id))
        {
            this.list.Add(item);
            return true;
        }
        else
        {
            return false;
        }
    }
}
