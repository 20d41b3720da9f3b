// Stand-in for the engine's Input: no device is here, so no key, button or axis is down unless a
// test presses one through the stand-in's Press and Release.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static string s_inputString = string.Empty;

        /// <summary>Stand-in only: holds a key down from now until Release.</summary>
        public static void Press(KeyCode key)
        {
            if (s_held.Add(key))
                s_down.Add(key);
        }

        /// <summary>Stand-in only: lets a held key go.</summary>
        public static void Release(KeyCode key)
        {
            if (s_held.Remove(key))
                s_up.Add(key);
        }

        public static string inputString
        {
            get { return s_inputString; }
        }

        internal static void EndFrame()
        {
            s_inputString = string.Empty;
            s_down.Clear();
            s_up.Clear();
        }

        internal static void Reset()
        {
            s_inputString = string.Empty;
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
        }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static float GetAxis(string axisName)
        {
            float value;
            return s_axes.TryGetValue(axisName, out value) ? value : 0.0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }
    }
}
