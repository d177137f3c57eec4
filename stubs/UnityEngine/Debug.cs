// Stand-in for the Unity engine's Debug log: lines go to standard error and to the
// Application.logMessageReceived(Threaded) listeners, as in a Unity player.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
    }

    class UnityLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new UnityLogger();
        /// <summary>
        /// Always true here, unlike Unity, where it is false in non-development players.
        /// </summary>
        public static bool isDebugBuild => true;

        /// <summary>Where log lines are written; the player and tests may replace it.</summary>
        public static Action<LogType, string> Sink = (type, text) => Console.Error.WriteLine($"[{type}] {text}");

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        /// <summary>
        /// The context object is dropped, unlike Unity, which keeps it to point at the object in
        /// the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, message?.ToString() ?? "Null", "");
        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
        /// <summary>
        /// DrawLine and Break do nothing, unlike the Unity editor, which draws the line or pauses
        /// play.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void Break() { }

        static void Write(LogType type, string text, string stack)
        {
            if (!unityLogger.logEnabled) return;
            Sink?.Invoke(type, type == LogType.Exception && stack.Length > 0 ? text + "\n" + stack : text);
            Application.RaiseLog(text, stack, type);
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            logMessageReceived?.Invoke(condition, stack, type);
            logMessageReceivedThreaded?.Invoke(condition, stack, type);
        }
        internal static void ClearLogListeners() { logMessageReceived = null; logMessageReceivedThreaded = null; }
    }
}
