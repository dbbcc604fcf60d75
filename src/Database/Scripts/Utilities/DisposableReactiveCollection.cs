/*
 * Exposes a UniRx ReactiveCollection through the full collection and change-observing interfaces,
 * forwarding every member to the inner instance. It adds a Dispose that disposes that inner
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public class DisposableReactiveCollection<T> : IReactiveCollection<T>, IDisposable
{
	private ReactiveCollection<T> inner;
	
	public DisposableReactiveCollection()
	{
		inner = new ReactiveCollection<T>();
	}
	
	public DisposableReactiveCollection(IEnumerable<T> collection)
	{
		inner = new ReactiveCollection<T>(collection);
	}
	
	/// <summary>
	/// A List argument selects this overload over the IEnumerable one.
	/// </summary>
	public DisposableReactiveCollection(List<T> list)
	{
		inner = new ReactiveCollection<T>(list);
	}



	bool ICollection<T>.IsReadOnly => ((ICollection<T>)inner).IsReadOnly;
	
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	
	public T this[int index]
	{
		get => inner[index];
		set => inner[index] = value;
	}

	public int Count => inner.Count;

	
	/// <summary>
	/// Yields straight from the inner collection, so changing it mid-iteration follows the inner
	/// enumerator's rules.
	/// </summary>
	public IEnumerator<T> GetEnumerator()
	{
		foreach (var item in inner)
			yield return item;
	}

	public bool Contains(T item)											=> inner.Contains(item);
	public int IndexOf(T item)												=> inner.IndexOf(item);

	public void CopyTo(T[] array, int arrayIndex)							=> inner.CopyTo(array, arrayIndex);

	public void Add(T item)													=> inner.Add(item);
	public void Insert(int index, T item)									=> inner.Insert(index, item);
	
	public bool Remove(T item)												=> inner.Remove(item);
	public void RemoveAt(int index)											=> inner.RemoveAt(index);

	public void Clear()														=> inner.Clear();

	public void Move(int oldIndex, int newIndex)							=> inner.Move(oldIndex, newIndex);





	public IObservable<CollectionAddEvent<T>> ObserveAdd()					=> inner.ObserveAdd();
	/// <summary>
	/// With notifyCurrentCount true, the inner stream also reports the current count on
	/// subscription.
	/// </summary>
	public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false) => inner.ObserveCountChanged(notifyCurrentCount);
	public IObservable<CollectionMoveEvent<T>> ObserveMove()				=> inner.ObserveMove();
	public IObservable<CollectionRemoveEvent<T>> ObserveRemove()			=> inner.ObserveRemove();
	public IObservable<CollectionReplaceEvent<T>> ObserveReplace()			=> inner.ObserveReplace();
	public IObservable<Unit> ObserveReset()									=> inner.ObserveReset();

	public void Dispose() { Dispose(true); }
	
	/// <summary>
	/// Only the disposing path releases the inner collection, and the public Dispose always passes
	/// true.
	/// </summary>
	protected virtual void Dispose(bool disposing) { if (disposing) inner.Dispose(); }
}
