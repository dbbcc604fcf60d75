/*
 * Subscribes to an observable only to surface its errors as failed Unity assertions, ignoring
 * values and completion.
 */
using System;
using System.Diagnostics;
using UniRx;

public static class FailAssertOnErrorExtensions
{
	/// <summary>
	/// Calls are dropped at compile time unless UNITY_ASSERTIONS is defined. In that case no
	/// subscription happens, and the ref overload leaves result unchanged.
	/// </summary>
	[Conditional("UNITY_ASSERTIONS")]
	public static void FailAssertOnError<T>(this IObservable<T> source)				//	https://forum.unity.com/threads/how-to-catch-exceptions-in-coroutines.946559/#post-6317144
	{
		source.Subscribe(_ => { }, e => UnityEngine.Debug.Assert(false, e), () => { });			//	https://docs.unity3d.com/ScriptReference/ConditionalAttribute.html
	}
	
	[Conditional("UNITY_ASSERTIONS")]
	public static void FailAssertOnError<T>(this IObservable<T> source, ref IDisposable result)				//	https://forum.unity.com/threads/how-to-catch-exceptions-in-coroutines.946559/#post-6317144
	{
		result = source.Subscribe(_ => { }, e => UnityEngine.Debug.Assert(false, e), () => { });			//	https://docs.unity3d.com/ScriptReference/ConditionalAttribute.html
	}
}
