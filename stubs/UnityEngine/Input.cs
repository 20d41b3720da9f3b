// Stand-in for the engine's Input: no device is here, so no key or button is down unless a test
// presses one through the stand-in's Press and Release, no axis is moved, and nothing is typed
// unless a test types it through the stand-in's Type: it is the frame's inputString.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static string s_typed = string.Empty;

        /// <summary>Stand-in only: holds a key down from now until Release.</summary>
        public static void Press(KeyCode key)
        {
            if (s_held.Add(key))
                s_down.Add(key);
        }

        /// <summary>Stand-in only: lets a held key go.</summary>
        public static void Release(KeyCode key)
        {
            s_held.Remove(key);
        }

        /// <summary>Stand-in only: types these characters in the coming frame.</summary>
        public static void Type(string characters)
        {
            s_typed += characters;
        }

        /// <summary>The characters typed this frame.</summary>
        public static string inputString
        {
            get { return s_typed; }
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_typed = string.Empty;
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_down.Clear();
            s_typed = string.Empty;
        }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static float GetAxis(string axisName)
        {
            return 0.0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            return 0.0f;
        }
    }
}
