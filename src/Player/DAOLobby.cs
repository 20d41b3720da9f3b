/*
 * Holds one player's lobby state as a data-access object: a vehicle selection, checksum fields, a
 * group id, network-authored host, team and slot values, and a platform name and avatar. Read
 * calls the base read first and then reacts to each flag group that was read. A platform read
 * rebuilds a shortened display name. A checksum signal starts a hash comparison when the header
 * changes. A vehicle-selection signal is checked against the team choice, but only by the lobby
 * leader.
 */
using Engine;
using Engine.DataAccessSystem;
using System.Text;
using Multiplayer;
using Gameplay;
using static Gameplay.TeamManager;


namespace Player
{
    [DebugLogOptions(4434571, typeof(DAOLobby), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    public class DAOLobby : DataAccessObject
    {
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_VehicleSelection, null)]
		public VehicleSelectionDescription VehicleSelection = null;
		
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_DataChecksum, 0)]
        public int DataChecksumHeader = 0;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_DataChecksum, 0)]
        public int DataChecksum = 0;
        
        [DataAccessProperty(DataAccessPropertyFlags.NetworkShared, 0UL)]
        public ulong FELobbyGroupID = 0;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, false)]
        public bool IsHost = false;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, (byte)0)]
        public byte LobbyIndex = 0;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, TeamID.TeamA)]
        public TeamID TeamChoice = TeamID.TeamA;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, (byte)0)]
        public byte SpawnIndex = 0;

        [DataAccessProperty(DataAccessPropertyFlags.Platform, "")]
        public string PlatformName = "";

        /// <summary>
        /// Longest platform name kept unchanged. A longer name keeps its first 14 characters and
        /// gains "...", so a 20-character name becomes 17 characters.
        /// </summary>
        public static readonly int c_maxNameCharacters = 16;

        [DataAccessProperty(DataAccessPropertyFlags.Platform, null)]
        public UnityEngine.Texture Avatar = null;

        /// <summary>
        /// Display form of PlatformName, set only by Read when the Platform flag is among those
        /// read; until then it stays empty.
        /// </summary>
        public string m_truncatedName = string.Empty;

        public override void Read(DataAccessPropertyFlags flags)
        {
            // The base read fills the attributed fields first, so the checks below see the newly
            // read values.
            base.Read(flags);

            if ((flags & DataAccessPropertyFlags.Platform) != 0)
            {
                string origName = PlatformName;
                if (origName.Length > c_maxNameCharacters)
                {
                    s_stringBuilder.Length = 0;
                    s_stringBuilder.Append(origName.Substring(0, c_maxNameCharacters - 2));
                    s_stringBuilder.Append("...");
                    m_truncatedName = s_stringBuilder.ToString();
                }
                else
                {
                    m_truncatedName = origName;
                }
            }

            if ((flags & DataAccessPropertyFlags.NetworkSignal_DataChecksum) != 0)
            {
                // A hash comparison runs only when the header differs from the last one seen. The
                // stored header starts at 0, so an incoming 0 triggers nothing until a different
                // value has arrived.
                if (DataChecksumHeader != m_previousDataChecksumHeader)
                {
                    UnreasonableBehaviourSystem.Instance().CompareHashes();
                    m_previousDataChecksumHeader = DataChecksumHeader;
                }
            }

            //Validate the vehicle selection on network signal from drivers.
            if ((flags & DataAccessPropertyFlags.NetworkSignal_VehicleSelection) != 0)
            {
                PersonaManager instance = PersonaManager.Instance();
                GameLobbyGroup gameLobby = instance.GameLobby;
                // Only the leader of the game lobby group validates the selection, using this
                // player's TeamChoice; other group states skip the check.
                if (gameLobby.GroupState == GroupState.Leader)
                {
                    VehicleSelection.Validate(TeamChoice, false);
                }
            }
        }

        private int m_previousDataChecksumHeader = 0;

        /// <summary>
        /// One builder shared by every instance; its length is reset to 0 before each use so no
        /// earlier name leaks into the result.
        /// </summary>
        private static StringBuilder s_stringBuilder = new StringBuilder(64);
    }
}
