// Stand-in for the engine's Application: paths on this machine, the platform, and Quit, which
// ends the player loop at the end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static readonly StackTraceLogType[] s_stackTraceLogTypes =
        {
            StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly,
            StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly
        };

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null)
                logMessageReceived(condition, stackTrace, type);
            if (logMessageReceivedThreaded != null)
                logMessageReceivedThreaded(condition, stackTrace, type);
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The StreamingAssets folder of the Data folder beside the program.</summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets"); }
        }

        public static void Quit()
        {
            EngineLoop.RequestQuit();
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            s_stackTraceLogTypes[(int)logType] = stackTraceType;
        }

        /// <summary>Whether messages of this type carry a stack trace (each type does until set otherwise).</summary>
        internal static bool HasStackTrace(LogType logType)
        {
            return s_stackTraceLogTypes[(int)logType] != StackTraceLogType.None;
        }
    }
}
