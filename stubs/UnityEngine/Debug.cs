// Stand-in for UnityEngine.Debug and the log callback of Application: messages go to the console (stderr).
namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Logs, warnings and errors hand the log callback an empty stack trace in this stub,
        /// whereas Unity by default passes the caller's stack trace.
        /// </summary>
        public static void Log(object message) { Write(LogType.Log, message?.ToString(), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString(), ""); }
        public static void LogError(object message) { Write(LogType.Error, message?.ToString(), ""); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString(), Environment.StackTrace); }
        /// <summary>Pauses the loop, as the editor's pause button does.</summary>
        public static void Break() { Engine.Paused = true; Console.Error.WriteLine("[Debug.Break] the game is paused"); }

        static void Write(LogType type, string message, string stackTrace)
        {
            Console.Error.WriteLine("[" + type + "] " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.RaiseLog(message, stackTrace, type);
        }
    }
}
