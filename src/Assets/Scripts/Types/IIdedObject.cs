/*
 * Contracts for objects found by a string id, the providers that list and fetch them, inventory
 * items and lazy values.
 */
using System.Collections.Generic;

public interface IIdedObject
{
    string Id { get; }
}

public interface IIdedObjectProvider<T> where T : IIdedObject
{
    IEnumerable<string> AllIds();
    T Get(string id);
}

public interface IInventoryItem<T> where T : IIdedObject
{
    T ItemType { get; }
}

public interface ILazy<T>
{
    T Value { get; }
}
