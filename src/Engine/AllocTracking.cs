using UnityEngine;

/// <summary>
/// AllocTracking is disabled by default.
/// To turn on/off by script then use the static function calls here.
/// </summary>
namespace Engine
{
    public static class AllocTracking
    {
        /// <summary>
        /// Public static field, so it can be toggled from anywhere at runtime.
        /// </summary>
        public static bool TrackAllocations = false;

        public static void PrintStackOfAlloc(string details)
        {
            if (TrackAllocations)
            {
                // Building the stack string allocates too, so tracking adds allocations of its
                // own.
                Debug.Log("Alloc: " + details + " " + StackTraceUtility.ExtractStackTrace());
            }
        }
    }
}
