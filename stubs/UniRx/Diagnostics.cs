// Stand-in for UniRx.Diagnostics' Logger and LogEntry: Log entries go nowhere (the game sets up no log listener); Warning and Error reach UnityEngine.Debug.
using UnityEngine;

namespace UniRx.Diagnostics
{
    public class LogEntry
    {
        public string LoggerName { get; private set; }
        public LogType LogType { get; private set; }
        public string Message { get; private set; }
        public DateTime Timestamp { get; private set; }
        public UnityEngine.Object Context { get; private set; }
        public Exception Exception { get; private set; }
        public string StackTrace { get; private set; }
        public object State { get; private set; }

        public LogEntry(string loggerName, LogType logType, DateTime timestamp, string message, UnityEngine.Object context = null, Exception exception = null, string stackTrace = null, object state = null)
        {
            LoggerName = loggerName; LogType = logType; Timestamp = timestamp; Message = message; Context = context; Exception = exception; StackTrace = stackTrace; State = state;
        }

        public override string ToString() { return "[" + LoggerName + "] " + (Exception != null ? Exception.ToString() : Message ?? State?.ToString()); }
    }

    public class Logger
    {
        public string Name { get; private set; }
        public Logger(string loggerName) { Name = loggerName; }

        public void Log(object message, UnityEngine.Object context = null) { Raw(Entry(LogType.Log, message, context)); }
        public void LogFormat(string format, params object[] args) { Raw(Entry(LogType.Log, string.Format(format, args), null)); }
        public void Warning(object message, UnityEngine.Object context = null) { Raw(Entry(LogType.Warning, message, context)); }
        public void Error(object message, UnityEngine.Object context = null) { Raw(Entry(LogType.Error, message, context)); }
        LogEntry Entry(LogType type, object message, UnityEngine.Object context) { return new LogEntry(Name, type, DateTime.Now, message?.ToString(), context); }

        /// <summary>Log-level entries are dropped unread (lazy messages stay unevaluated); warnings and errors go to UnityEngine.Debug.</summary>
        public void Raw(LogEntry logEntry)
        {
            // A null entry throws here, unlike UniRx, whose Raw ignores null and hands every other
            // entry to its log listeners whatever its type.
            switch (logEntry.LogType)
            {
                case LogType.Log: return;
                case LogType.Warning: UnityEngine.Debug.LogWarning(logEntry.ToString()); return;
                default: UnityEngine.Debug.LogError(logEntry.ToString()); return;
            }
        }
    }
}
