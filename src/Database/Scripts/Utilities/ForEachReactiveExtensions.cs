using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UniRx;

public static class ForEachReactiveExtensions
{
	//  NOTE: This may not support order.
	public static IDisposable ForEachReactive<T>(
		this IReadOnlyReactiveCollection<T> source,
		Func<T, IDisposable> func)
    {
        return new ForEachReactiveImpl<T>(source, func);
    }

    /// <summary>
    /// state is handed to func for every element, so callers need no closure.
    /// </summary>
    public static IDisposable ForEachReactiveWithState<T, TState>(
		this IReadOnlyReactiveCollection<T> source,
		TState state,
		Func<T, TState, IDisposable> func)
    {
		return new ForEachReactiveImpl<T, TState>(source, state, func);
    }

    /// <summary>
    /// Returns an empty disposable per element, so removals have nothing to undo.
    /// </summary>
    public static IDisposable ForEachReactive<T>(
		this IReadOnlyReactiveCollection<T> source,
		Action<T> action)
	{
		return source.ForEachReactiveWithState(action, (x, a) =>
		{
			a(x);
			
			return Disposable.Empty;
		});
	}

	//	Contains a pair of Dictionary and handlers for monitoring Add/Remove/Replae/Reset. 
	private abstract class ForEachReactiveImplBase<T, TState> : IDisposable
	{
		//	Connection object to monitor Add/Remove/Replace/Reset. 
		private IDisposable addConnection;
		private IDisposable removeConnection;
		private IDisposable replaceConnection;
		private IDisposable resetConnection;

		//	Dictionary used to store values to be tracked for lifetime. 
		private Dictionary<T, IDisposable> dict = new Dictionary<T, IDisposable>();
		
		private bool isDisposed = false;
		
		protected ForEachReactiveImplBase()
		{
		}

		/// <summary>
		/// Existing items go through Add before the subscriptions exist, so each is handled once.
		/// </summary>
		protected void Init(
			IReadOnlyReactiveCollection<T> source,
			TState state,
			Func<T, TState, IDisposable> func)
		{
			//  Handle the values that were added before starting monitoring. 
			foreach (var item in source)
				Add(dict, item, func, state);

			//  Handler for values added after start of monitoring.
			addConnection = source.ObserveAdd().SubscribeWithState3(dict, func, state, (e, d, fn, st) =>
			{
				//  When a new value is added, get Disposable and add it to the Dictionary. 
				Add(d, e.Value, fn, st);
			});

			//  Handler when a value is deleted. 
			removeConnection = source.ObserveRemove().SubscribeWithState(dict, (e, d) =>
			{
				//  When a value is deleted, a corresponding Disposable is retrieved from the Dictionary and Dispose is called. 
				Remove(d, e.Value);
			});

			//  Handler When a value is updated. 
			replaceConnection = source.ObserveReplace().SubscribeWithState3(dict, func, state, (e, d, fn, st) =>
			{
				//  When a value is updated, the corresponding Disposable is taken out from the Dictionary and Dispose is called. 
				Remove(d, e.OldValue);

				//  After this, handle the new value like Add. 
				Add(d, e.NewValue, fn, st);
			});

			//  Handler when Clear is performed. 
			resetConnection = source.ObserveReset().SubscribeWithState(dict, (_, d) =>
			{
				//  When Clear is performed, process all Dispose and clear Dictionary. 
				foreach (var item in d.Values) item.Dispose();
				d.Clear();
			});
		}

		/// <summary>
		/// Idempotent; the four subscriptions are released before the tracked disposables, so no
		/// handler changes the dictionary while it is being emptied.
		/// </summary>
		public void Dispose()
        {
			if (isDisposed)
				return;

			isDisposed = true;

			//  A. dispose of the monitoring handler. 
			if (addConnection != null) { addConnection.Dispose(); addConnection = null; }
		    if (removeConnection != null) { removeConnection.Dispose(); removeConnection = null; }
		    if (replaceConnection != null) { replaceConnection.Dispose(); replaceConnection = null; }
		    if (resetConnection != null) { resetConnection.Dispose(); resetConnection = null; }

			//  Dispose of the Disposable held in the Dictionary and empty the Dictionary. 
			if (dict != null)
			{
				foreach (var item in dict.Values) item.Dispose();
				dict.Clear();
				dict = null;
			}
		}

		//  Helper. 
		protected static void Add(Dictionary<T, IDisposable> dict, T item, Func<T, TState, IDisposable> func, TState state)
		{
			// Elements are keyed by the dictionary's default equality, so two equal elements, even
			// distinct instances, throw here.
			if (dict.ContainsKey(item))
			{
				throw new InvalidOperationException($"ForEachReactive does not support duplicate elements in the collection.");
			}
            
			dict.Add(item, func(item, state));
		}

		//  Helper. 
		protected static void Remove(Dictionary<T, IDisposable> dict, T item)
		{
			// The element's disposable runs before its key is dropped.
			dict[item].Dispose();
			dict.Remove(item);
		}
	}
	
	private sealed class ForEachReactiveImpl<T> : ForEachReactiveImplBase<T, Func<T, IDisposable>>
	{
		public ForEachReactiveImpl(IReadOnlyReactiveCollection<T> source, Func<T, IDisposable> func)
		{
			// The user func travels as the state, so this lambda captures nothing.
			base.Init(source, func, (x, f) =>
			{
				return f(x);
			});
		}
	}
	
	private sealed class ForEachReactiveImpl<T, TState> : ForEachReactiveImplBase<T, TState>
	{
		public ForEachReactiveImpl(IReadOnlyReactiveCollection<T> source, TState state, Func<T, TState, IDisposable> func) 
		{
			base.Init(source, state, func);
		}
	}
}
