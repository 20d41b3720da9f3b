// Stand-in for the engine's Debug: log calls write to the console with their level and reach
// Application.logMessageReceived, with the stack trace that Application.SetStackTraceLogType asks
// for (an exception's own trace for an exception); drawing calls draw nothing.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1
    }

    public static partial class Debug
    {
        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[" + type + "] " + text);
            string stackTrace = string.Empty;
            Exception exception = message as Exception;
            if (exception != null)
                stackTrace = exception.StackTrace ?? string.Empty;
            else if (Application.HasStackTrace(type))
                stackTrace = new System.Diagnostics.StackTrace(2, true).ToString();
            Application.RaiseLogMessage(text, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        /// <summary>
        /// Unlike Unity's, these asserts are not conditional on UNITY_ASSERTIONS, so their calls
        /// always run.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
                Write(LogType.Assert, message);
        }

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
                Write(LogType.Assert, string.Format(format, args));
        }

        /// <summary>
        /// Does nothing in this stub; Unity pauses the editor.
        /// </summary>
        public static void Break()
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
