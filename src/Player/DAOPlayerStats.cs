/*
 * Declares two serializable, non-generic subclasses of Engine.EnumeratedValues keyed by
 * ELobbyType, and a data access object of player play and combat statistics. The CloudAuthored
 * fields hold totals and highest values, while the three *InEvent counters are flagged EventReset
 * instead.
 */
using Engine.DataAccessSystem;
using Gameplay;
using UnityEngine.Networking;

namespace Player
{
    /// <summary>
    /// Closing the generic base in a named class lets the per-lobby-mode map carry
    /// [System.Serializable] and serve as a field type, as EventsPlayedPerMode does with the int
    /// variant.
    /// </summary>
    [System.Serializable]
    public class EnumeratedLongPerLobbyMode : Engine.EnumeratedValues<ELobbyType, long> { }

    [System.Serializable]
    public class EnumeratedIntPerLobbyMode : Engine.EnumeratedValues<ELobbyType, int> { }

    [Engine.DebugLogOptions(
        Engine.DebugManager_Log.EEntry.Data_Stats,
        typeof(DAOPlayerStats),
        ShowLog = Engine.DebugEntryManager.ShowLogMode.On,
        ShowHierarchyIndicator = false,
        ShowTimeStamp = false,
        ShowPropertyLayout = true)
    ]
    public class DAOPlayerStats : DataAccessObject
    {
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public long TimePlayedInSeconds;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored)]
        public EnumeratedIntPerLobbyMode EventsPlayedPerMode = null;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored)]
        public int EventsPlayed = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored)]
        public int PrivateEventsPlayed = 0;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int NumberOfDeathsInEvent = 0;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int NumberOfKillsInEvent = 0;

        [DataAccessProperty(DataAccessPropertyFlags.EventReset, 0)]
        public int NumberOfAssistsInEvent = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int NumberOfKills = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int NumberOfAssists = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int NumberOfDeaths = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int HighestDivision = 0;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int HighestTrophies = 0;

        /// <summary>
        /// The attribute default here is 999999, where every other counter in this class uses 0 or
        /// names none.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 999999)]
        public int HighestRank;

        [DataAccessProperty(DataAccessPropertyFlags.CloudAuthored, 0)]
        public int NumberOfSaves = 0;
    }
}
