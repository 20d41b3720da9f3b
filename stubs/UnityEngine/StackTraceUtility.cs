// Stand-in for the engine's StackTraceUtility: the calling code's stack trace as text.
using System.Diagnostics;

namespace UnityEngine
{
    public static partial class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            // Frame 1 onwards: the caller of ExtractStackTrace and up.
            return new StackTrace(1, true).ToString();
        }
    }
}
