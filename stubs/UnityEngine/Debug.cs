// Stand-in for UnityEngine.Debug: every message is a line on standard output.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, Str(message));
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
        public static void LogError(object message) => Write(LogType.Error, Str(message));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);

        static string Str(object m) => m == null ? "Null" : m.ToString();
        /// <summary>
        /// Only LogException passes a stack here, so other messages reach logMessageReceived with
        /// an empty one, where Unity may attach a trace.
        /// </summary>
        static void Write(LogType type, string text, string stack = "")
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Console.Out.WriteLine(prefix + text + (string.IsNullOrEmpty(stack) ? "" : "\n" + stack));
            Application.RaiseLog(text, stack ?? "", type);
        }
    }
}
