// Stand-in for the Unity engine: Debug (log to standard error and raise Application.logMessageReceived(Threaded)); drawing is a no-op.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Debug
    {
        static readonly object s_lock = new object();

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            lock (s_lock) Console.Error.WriteLine("Exception: " + exception);
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Only errors get a stack trace, so log handlers see an empty stackTrace for Log and
            // Warning; Unity fills one for those by default too.
            string stack = type == LogType.Error ? new System.Diagnostics.StackTrace(2, false).ToString() : "";
            lock (s_lock) Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, stack, type);
        }
    }
}
