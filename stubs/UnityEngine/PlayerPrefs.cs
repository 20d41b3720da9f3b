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

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return s_values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void Save()
        {
        }

        internal static void Reset()
        {
            s_values.Clear();
        }
    }
}
