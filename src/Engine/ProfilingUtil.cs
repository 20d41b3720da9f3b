using System.Diagnostics;
using UnityEngine;
using Engine;
using System.Reflection;

namespace Engine
{
    /// <summary>
    /// A simple utility to track how long a piece of code takes to execute.
    /// </summary>
    public static class ProfilerTimer
    {
        private static Stopwatch s_stopwatch;
        private static string s_name;

        static ProfilerTimer()
        {
            s_stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Starts the Profiler
        /// </summary>
        /// <param name="name">If no name is specified the method you are in, and declaring type will be displayed.</param>
        public static void Start(string name = null)
        {
            s_stopwatch.Reset();

            if (name == null)
            {
                // Get the place we were called from.
                StackTrace st = new StackTrace();
                StackFrame sf = st.GetFrame(1);

                // Setup a nice name to display in the log for this timer.
                string staticSuffix = sf.GetMethod().IsStatic ? " <color=#FFFFFFFF>(static)</color>" : string.Empty;
                s_name = string.Format("{0}<color=#AAAAAAFF>{1}</color>{2}", sf.GetMethod().DeclaringType.Name, sf.GetMethod().Name, staticSuffix);
            }
            else
            {
                // If there was a name specified just use that.
                s_name = name;
            }
            s_stopwatch.Start();
        }

        /// <summary>
        /// Stops the Profiler and prints to the Console.
        /// </summary>
        public static void Stop()
        {
            s_stopwatch.Stop();

            System.Int64 elapsedTimeInMicroseconds = s_stopwatch.Elapsed.Ticks / 10;
            UnityEngine.Debug.LogError(string.Format("Profiler: {0}: {1}µs", s_name, elapsedTimeInMicroseconds));
        }
    }

    public static class ProfilerUtils
    {
        // These functions should be used for profiling code using the Unity Profiler. They 
        // should not otherwise be used, so the buildprocess automatically removes all 
        // calls with #define ENABLE_PROFILING set when building for non-development builds.
        [Conditional("ENABLE_PROFILING")]
        public static void BeginSample(string name)
        {
#if ENABLE_PROFILING
            Profiler.BeginSample(name);
#endif
        }

        [Conditional("ENABLE_PROFILING")]
        public static void EndSample()
        {
#if ENABLE_PROFILING
            Profiler.EndSample();
#endif
        }
    }
}
