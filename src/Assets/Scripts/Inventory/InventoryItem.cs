/*
 * Base inventory entry that pairs an item type with that item's own data dictionary, wrapped as a
 * reactive dictionary that subclasses use through Source.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class InventoryItem<T> : DisposableBase, IInventoryItem<T> where T : IIdedObject
{
    private T itemType;
    private ReactiveDictionary<string, object> source;

    public InventoryItem(T itemType, Dictionary<string, object> source)
    {
        this.itemType = itemType;
        this.source = source.ToReactiveDictionary();
    }

    public T ItemType
    {
        get { return itemType; }
    }

    protected IReactiveDictionary<string, object> Source
    {
        get { return this.source; }
    }
}
