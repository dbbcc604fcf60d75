/*
 * Shares one subscription to a source of TimeSpan values among all subscribers. It forwards values
 * only while Enabled is true.
 */
using System;
using UnityEngine;
using UniRx;

public class Ticker : IDisposable, IObservable<TimeSpan>
{
	IObservable<TimeSpan> source;
	/// <summary>
	/// Starts false, so nothing is forwarded until Enabled is set.
	/// </summary>
	bool enabled = false;
	Subject<TimeSpan> publisher;
	IDisposable sourceConnection;
	bool isDisposed = false;

	//-----------------------------
	
	public Ticker(IObservable<TimeSpan> source)
	{
		this.source = source;
	}

	//-----------------------------

	public bool Enabled
	{
		set 
		{ 
			enabled = value; 
		}
		get
		{ 
			return enabled;
		}
	}

	public IDisposable Subscribe(IObserver<TimeSpan> observer)
	{
		// After Dispose, a new subscriber is completed at once and receives no values.
		if (isDisposed)
		{
			observer.OnCompleted();

			return Disposable.Empty;
		}

		// The source is subscribed once, on the first Subscribe. Later subscribers share the same
		// Subject.
		if (publisher == null)
		{
			publisher = new Subject<TimeSpan>();
			sourceConnection = source.Subscribe(x =>
			{
				// Values that arrive while disabled are dropped, not held for later.
				if (enabled)
				{
					publisher.OnNext(x);
				}
			});
		}

		return publisher.Subscribe(observer);
	}
	
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		// Repeat calls do nothing; the first call disposes the Subject and the source
		// subscription.
		if (isDisposed)
		{
			return;
		}

		isDisposed = true;

		if (publisher != null)
		{
			publisher.Dispose();
			publisher = null;
		}

		if(sourceConnection != null)
		{
			sourceConnection.Dispose();
			sourceConnection = null;
		}
	}
}
