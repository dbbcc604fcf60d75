/*
 * Base for objects that own child disposables. Subclasses add to Disposables, and the first
 * Dispose call releases them all while later calls return early.
 */
using System;
using System.Collections.Generic;
using UniRx;

public abstract class DisposableBase : IDisposable
{
	private bool isDisposed = false;

	protected DisposableBase()
	{
	}

	private CompositeDisposable disposables = new CompositeDisposable();
	
	protected ICollection<IDisposable> Disposables => disposables;
	

	public void Dispose()
	{
		Dispose(true);
		
		GC.SuppressFinalize(this);
	}


	protected virtual void Dispose(bool disposing)
	{
		if (isDisposed)
			return;
		
		isDisposed = true;
		
		disposables.Dispose();
	}
}
