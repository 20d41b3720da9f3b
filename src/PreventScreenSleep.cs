/*
 * Keeps Windows from sleeping or turning off the display while it is in effect. Start calls
 * SetThreadExecutionState through P/Invoke, and Stop restores the previous state.
 */
using System.Runtime.InteropServices;

// Class that tells Windows to not go to sleep
public static class PreventScreenSleep
{
    private static uint m_previousExecutionState;
    private static bool m_hasSetState = false;

    public static void Start()
    {
        m_previousExecutionState = PreventScreenSleep.NativeMethods.SetThreadExecutionState(PreventScreenSleep.NativeMethods.ES_CONTINUOUS | PreventScreenSleep.NativeMethods.ES_SYSTEM_REQUIRED | PreventScreenSleep.NativeMethods.ES_DISPLAY_REQUIRED);
        // The call returns the previous state, or 0 on failure, so Stop only restores the state
        // after a successful Start.
        if (m_previousExecutionState != 0)
        {
            m_hasSetState = true;
        }
    }

    public static void Stop()
    {
        if( m_hasSetState )
        {
            PreventScreenSleep.NativeMethods.SetThreadExecutionState(m_previousExecutionState);
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// ES_CONTINUOUS keeps the requested state in force until the next call, rather than
        /// resetting the idle timer just once.
        /// </summary>
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
        public static extern uint SetThreadExecutionState(uint esFlags);
    }
}
