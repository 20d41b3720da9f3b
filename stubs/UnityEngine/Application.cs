// Stand-in for the engine's Application: paths on this machine, the platform, and Quit, which
// ends the player loop at the end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static readonly StackTraceLogType[] s_stackTraceLogTypes = new StackTraceLogType[5];

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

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

        public static bool isFocused { get; internal set; } = true;

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static bool isConsolePlatform
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.WindowsPlayer; }
        }

        public static string productName { get; set; } = "Game";

        public static string companyName
        {
            get { return "Game"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static string unityVersion
        {
            get { return "2017.4.0f1"; }
        }

        public static string identifier
        {
            get { return "com.game." + productName; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        /// <summary>The folder that the program runs from.</summary>
        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        /// <summary>A folder of this machine's user data, made when first asked for.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string temporaryCachePath
        {
            get { return Path.GetTempPath(); }
        }

        public static void Quit()
        {
            if (quitting != null)
                quitting();
            EngineLoop.RequestQuit();
        }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
        {
            s_stackTraceLogTypes[(int)logType] = stackTraceType;
        }

        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            return s_stackTraceLogTypes[(int)logType];
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
