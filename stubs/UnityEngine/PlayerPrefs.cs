// Stand-in for the engine's PlayerPrefs: the player's saved preferences, kept between runs in a
// file of the user's, unity3d/prefs under the user's config folder ($XDG_CONFIG_HOME, else
// ~/.config), a "key=value" line each. The file is read at start and written when the player
// quits.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        private static Dictionary<string, int> s_values = Read();

        private static string FilePath
        {
            get
            {
                string config = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                return Path.Combine(config, "unity3d", "prefs");
            }
        }

        public static bool HasKey(string key)
        {
            return s_values.ContainsKey(key);
        }

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
        }

        private static Dictionary<string, int> Read()
        {
            Dictionary<string, int> values = new Dictionary<string, int>();
            if (!File.Exists(FilePath))
                return values;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int split = line.LastIndexOf('=');
                values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
            }
            return values;
        }

        /// <summary>Writes the preferences to their file, as the engine does when the player quits.</summary>
        internal static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> pair in s_values)
                lines.Add(pair.Key + "=" + pair.Value);
            // Written whole beside the file, then moved over it, so a player starting meanwhile
            // reads the old file or the new one.
            string written = FilePath + "." + Environment.ProcessId;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(written, lines);
            File.Move(written, FilePath, true);
        }

        /// <summary>A fresh start: the preferences as their file holds them.</summary>
        internal static void Reset()
        {
            s_values = Read();
        }
    }
}
