/*
 * Service provider that resolves nothing: every lookup returns null.
 */
using System;

public class EmptyServiceProvider : IServiceProvider
{
	public static readonly EmptyServiceProvider Default = new EmptyServiceProvider();

	public object GetService(Type type)
	{
		return null;
	}
}
