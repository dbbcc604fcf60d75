/*
 * Keeps an array of items that grows or shrinks on demand, creating new slots through CreateItem
 * and passing dropped ones to DisposeItem, both overridable. Each real size change raises a
 * resizing notification before the array is replaced and a resized one after it; calling Resize
 * with the current length raises neither. The subjects are created on first observation. After
 * Dispose, observers get an empty sequence and Resize throws.
 */
using System;
using UniRx;

public class ResizableArray<T> : IDisposable
{
	T[] items;
	public T[] Items { get { return items; } }
	
	public ResizableArray()
	{
	}
	
	Subject<Unit> resizing;
	
	public IObservable<Unit> ObserveResizing()
	{
		if (isDisposed) return Observable.Empty<Unit> ();
		return resizing ?? (resizing = new Subject<Unit>());
	}
	
	Subject<Unit> resized;
	
	public IObservable<Unit> ObserveResized()
	{
		if (isDisposed) return Observable.Empty<Unit> ();
		return resized ?? (resized = new Subject<Unit>());
	}
	
	public void Resize(int capacity)
	{
		if (isDisposed) throw new ObjectDisposedException(string.Empty);

		// The first call allocates the array even for capacity 0, so Items is null only until
		// Resize is first called.
		if (items == null)
		{
			OnResizing();
			
			items = new T[capacity];
			for(var i = 0; i < items.Length; i++) {
				items[i] = CreateItem();
			}
			
			OnResized();
		}
		else if (items.Length < capacity)
		{
			OnResizing();
			
			var newArray = new T[capacity];
			Array.Copy(items, 0, newArray, 0, items.Length);
			// Growing from 3 to 5 keeps items 0 to 2 and creates new items for slots 3 and 4.
			for (var i = items.Length; i < capacity; i++) {
				newArray[i] = CreateItem ();
			}
			
			items = newArray;
			
			OnResized();
		}
		else if (items.Length > capacity)
		{
			OnResizing();
			
			// Unneeded items
			for (var i = capacity; i < items.Length; i++) {
				DisposeItem (items[i]);
				items[i] = default(T);
			}
			// Shrink
			var newArray = new T[capacity];
			Array.Copy(items, 0, newArray, 0, capacity);
			
			items = newArray;
			
			OnResized();
		}
	}

	public void Dispose()
	{
		Dispose (true);
		GC.SuppressFinalize (this);
	}
	
	bool isDisposed;

	protected virtual void Dispose(bool diposing)
	{
		if (isDisposed) return;
		isDisposed = true;

		if (resizing != null) {
			resizing.Dispose();
		}
		if (resized != null) {
			resized.Dispose();
		}
	}
	
	protected virtual T CreateItem ()
	{
		return default(T);
	}
	
	protected virtual void DisposeItem (T item)
	{
	}

	void OnResizing ()
	{
		if (resizing != null) {
			resizing.OnNext(Unit.Default);
		}
	}

	void OnResized ()
	{
		if (resized != null) {
			resized.OnNext(Unit.Default);
		}
	}
}
