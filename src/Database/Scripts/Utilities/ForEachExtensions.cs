/*
 * Runs an action on each element of a sequence, optionally with a zero-based position, and
 * disposes the enumerator even when the action throws.
 */
using System;
using System.Collections.Generic;

public static class ForEachExtensions
{
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
	    using (var e = source.GetEnumerator())
	    {
		    while (e.MoveNext())
		    {
			    action(e.Current);
		    }
	    }
    }


    public static void ForEachWithIndex<T>(this IEnumerable<T> source, Action<T, int> action)
    {
		int i = 0;

	    using (var e = source.GetEnumerator())
	    {
			while (e.MoveNext())
			{
				action(e.Current, i++);
			}
	    }
    }
}
