/*
 * Holds integer configuration values delivered by the server, keyed by name, and lets the game
 * read them through the KnowValues enum. Initialise replaces the whole table. GetValue therefore
 * sees only entries from the latest call and returns false for every key before the first one.
 */
using System.Collections.Generic;
using OnlineServices.Contracts;

namespace OnlineServices
{
    public class ServerConfiguration
    {

        /// <summary>
        /// Lookups use each member's name as the key, so a server entry must match it exactly, e.g.
        /// Config_MatchmakingTimeout_Soft.
        /// </summary>
        public enum KnowValues
        {
            Invalid,
            Config_MatchmakingTimeout_Soft,
            Config_MatchmakingTimeout_Hard,
            Config_DLCSkin1Available_Steam,
            Config_DLCSkin2Available_Steam,
            Config_DLCSkin3Available_Steam,
            Config_DLCSkin4Available_Steam,
            Config_DLCSkin5Available_Steam,
            Config_DLCSkin6Available_Steam,
            Config_DLCSkin1Available_PS4_SCEE,
            Config_DLCSkin2Available_PS4_SCEE,
            Config_DLCSkin3Available_PS4_SCEE,
            Config_DLCSkin4Available_PS4_SCEE,
            Config_DLCSkin5Available_PS4_SCEE,
            Config_DLCSkin6Available_PS4_SCEE,
            Config_DLCSkin1Available_PS4_SCEA,
            Config_DLCSkin2Available_PS4_SCEA,
            Config_DLCSkin3Available_PS4_SCEA,
            Config_DLCSkin4Available_PS4_SCEA,
            Config_DLCSkin5Available_PS4_SCEA,
            Config_DLCSkin6Available_PS4_SCEA,
            Config_DLCSkin1Available_XboxOne,
            Config_DLCSkin2Available_XboxOne,
            Config_DLCSkin3Available_XboxOne,
            Config_DLCSkin4Available_XboxOne,
            Config_DLCSkin5Available_XboxOne,
            Config_DLCSkin6Available_XboxOne,
        }

        static Dictionary<string, int> s_values = new Dictionary<string, int>();

        public static void Initialise(OnlineServices.Contracts.ServerValues values)
        {
            s_values.Clear();

            foreach (var entry in values.Entries)
            {
                // Add throws on a duplicate name, leaving the table holding only the entries added
                // before it.
                s_values.Add(entry.Name, entry.Value);
            }
        }

        public static bool GetValue(KnowValues key, out int value)
        {
            // When the key is missing, this returns false and value is 0.
            return s_values.TryGetValue(key.ToString(), out value);
        }
    }
}
