/*
 * Adds logging calls that defer building the message text. Each call stores a LazyString in the
 * LogEntry's state slot with a null message. LazyString.ToString runs the delegate, so
 * string.Format work happens only when GetLazyMessage or ToString reads the state. The log,
 * warning and error variants differ only in LogType.
 */
using System;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public static class LoggerLazyExtensions
{
    public static string GetLazyMessage(this LogEntry source)
    {
        // An eager message wins over state, and with neither the result is null.
        if (source.Message != null)
        {
            return source.Message;
        }

        if (source.State != null)
        {
            // For a LazyString this is where the deferred formatting runs, again on each read.
            return source.State.ToString();
        }

        return null;
    }

    class LazyString
    {
        Func<string> toString;

        public LazyString(Func<string> toString)
        {
            this.toString = toString;
        }

        public override string ToString()
        {
            return toString();
        }
    }

    public static void LogLazyObj(this UniRx.Diagnostics.Logger source, object lazyMessage, UnityEngine.Object context = null)
    {
        // DateTime.Now is taken at call time, so the entry's timestamp marks when it was logged,
        // not when it is formatted.
        source.Raw(new UniRx.Diagnostics.LogEntry(source.Name, LogType.Log, DateTime.Now, null, context, null, null, lazyMessage));
    }

    public static void LogLazy(this UniRx.Diagnostics.Logger source, Func<string> lazyMessage, UnityEngine.Object context = null)
    {
        LogLazyObj(source, new LazyString(lazyMessage), context);
    }

    public static void LogFormatLazy(this UniRx.Diagnostics.Logger source, string format, params object[] args)
    {
        // The format and args are captured, so objects in args that change before the message is
        // read show their later state.
        LogLazyObj(source, new LazyString(() => string.Format(format, args)));
    }

    public static void WarningLazy(this UniRx.Diagnostics.Logger source, object lazyMessage, UnityEngine.Object context = null)
    {
        source.Raw(new UniRx.Diagnostics.LogEntry(source.Name, LogType.Warning, DateTime.Now, null, context, null, null, lazyMessage));
    }

    public static void WarningLazy(this UniRx.Diagnostics.Logger source, Func<string> lazyMessage, UnityEngine.Object context = null)
    {
        WarningLazy(source, new LazyString(lazyMessage), context);
    }

    public static void WarningFormatLazy(this UniRx.Diagnostics.Logger source, string format, params object[] args)
    {
        WarningLazy(source, new LazyString(() => string.Format(format, args)));
    }

    public static void ErrorLazy(this UniRx.Diagnostics.Logger source, object lazyMessage, UnityEngine.Object context = null)
    {
        source.Raw(new UniRx.Diagnostics.LogEntry(source.Name, LogType.Error, DateTime.Now, null, context, null, null, lazyMessage));
    }

    public static void ErrorLazy(this UniRx.Diagnostics.Logger source, Func<string> lazyMessage, UnityEngine.Object context = null)
    {
        ErrorLazy(source, new LazyString(lazyMessage), context);
    }

    public static void ErrorFormatLazy(this UniRx.Diagnostics.Logger source, string format, params object[] args)
    {
        ErrorLazy(source, new LazyString(() => string.Format(format, args)));
    }
}
