// Stand-in for the engine's PlayerPrefs: the player's saved preferences, kept in memory for the
// run (nothing is written to the machine).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static bool HasKey(string key)
        {
            return s_values.ContainsKey(key);
        }

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
        }

        internal static void Reset()
        {
            s_values.Clear();
        }
    }
}
