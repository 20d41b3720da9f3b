/*
 * Holds the level-loading settings of a lobby: lobby kind, level, matchmaking key, game mode,
 * limits, teams, allowed vehicles and a list of mutator values. All of these are network-authored,
 * except a local list of override mutators that is never synced. GetMutator resolves a mutator
 * value in three steps: the local override, then the lobby list, then the initial value from the
 * MutatorProperties asset. That asset is fetched once and cached in a static shared by every
 * instance.
 */
using Engine;
using Engine.DataAccessSystem;
using System.Collections.Generic;
using Gameplay.Mutator;


namespace Gameplay
{
    [DebugLogOptions(0xb2b09b, typeof(DAOLevelLoading), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    public class DAOLevelLoading : DataAccessObject
    {
        /// <summary>
        /// The second attribute argument is the property's default value, for example Quick
        /// lobbies, Race mode, one lap, 50 points and 300 for the time limit.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, ELobbyType.Quick)]
        public ELobbyType LobbyType;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, "")]
        public string LevelName;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, "")]
        public string MatchmakingKey;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, false)]
        public bool IsPrivateLobby;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, EGameMode.Race)]
        public EGameMode GameMode;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, (short)1)]
        public short LapLimit;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, (short)50)]
        public short PointsLimit;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, (short)300)]
        public short TimeLimit;

        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, true)]
        public bool TeamsEnabled;

        /// <summary>
        /// Defaults to null, so ClearMutators, AddMutator and GetMutator expect the list to have
        /// been assigned before they are called.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.NetworkAuthored, null)]
        public List<MutatorEntry> Mutators;

        [DataAccessProperty( DataAccessPropertyFlags.NetworkAuthored, null )]
        public List<string> AllowedVehicles;

        // This property is not network sync'd.
        public List<MutatorEntry> OverridenMutators = new List<MutatorEntry>();

        /// <summary>
        /// Cached lazily by GetMutatorDefault and GetMutatorParseLogic on first use, and shared by
        /// every instance.
        /// </summary>
        private static MutatorProperties s_mutatorGameProperty = null;

        /// <summary>
        /// The authored properties are flagged out of sync before the list changes, so the change
        /// is treated as one to send.
        /// </summary>
        public void ClearMutators()
        {
            MarkAsDesync( DataAccessPropertyFlags.NetworkAuthored );

            Mutators.Clear();
        }

        /// <summary>
        /// Keeps at most one entry per mutator type. If the loop finds an entry of the same type,
        /// it assigns the value and returns without appending. Otherwise a new entry is added at
        /// the end.
        /// </summary>
        public void AddMutator(MutatorType mutatorType, float value)
        {
            MarkAsDesync( DataAccessPropertyFlags.NetworkAuthored );
            
            var totalMutatorInList = Mutators.Count;

            for (int i = 0; i < totalMutatorInList; ++i)
            {
                var entry = Mutators[i];

                if (entry.m_type == mutatorType)
                {
                    entry.m_value = value;
                    return;
                }
            }

            var newEntry = new MutatorEntry();

            newEntry.m_type = mutatorType;
            newEntry.m_value = value;

            Mutators.Add(newEntry);
        }

        /// <summary>
        /// Same search-or-append logic as AddMutator, but on the local override list and without
        /// flagging anything out of sync.
        /// </summary>
        public void AddOverrideMutator( MutatorType mutatorType, float value )
        {
            var totalMutatorInList = OverridenMutators.Count;

            for ( int i = 0; i < totalMutatorInList; ++i )
            {
                var entry = OverridenMutators[i];

                if ( entry.m_type == mutatorType )
                {
                    entry.m_value = value;
                    return;
                }
            }

            var newEntry = new MutatorEntry();

            newEntry.m_type = mutatorType;
            newEntry.m_value = value;

            OverridenMutators.Add( newEntry );
        }

        /// <summary>
        /// An override (added at the console) wins over the lobby's value; without either, the
        /// asset's initial value is used.
        /// </summary>
        public float GetMutator(MutatorType mutatorType)
        {
            // Overrides are searched first, so a console value hides the lobby's value for the
            // same type.
            for (int i = 0; i < OverridenMutators.Count; ++i)
            {
                if (OverridenMutators[i].m_type == mutatorType)
                {
                    return OverridenMutators[i].m_value;
                }
            }

            var totalMutatorInList = Mutators.Count;

            for(int i = 0; i < totalMutatorInList; ++i)
            {
                var entry = Mutators[i];

                if(entry.m_type == mutatorType)
                {
                    return entry.m_value;
                }
            }

            return GetMutatorDefault(mutatorType);
        }

        /// <summary>
        /// MutatorDescriptions is indexed by the enum's integer value, so the asset needs one
        /// description per mutator type, in enum order.
        /// </summary>
        public float GetMutatorDefault(MutatorType mutatorType)
        {
            if (s_mutatorGameProperty == null)
            {
                s_mutatorGameProperty = Engine.GameAssetSystem.GetAsset<MutatorProperties>();
            }

            return s_mutatorGameProperty.MutatorDescriptions[(int)mutatorType].m_initialValue;
        }

        /// <summary>
        /// Uses the same lazy asset cache and index rule as GetMutatorDefault, but returns the
        /// description's parse logic instead of its initial value.
        /// </summary>
        public ParseLogic GetMutatorParseLogic( MutatorType mutatorType )
        {
            if ( s_mutatorGameProperty == null )
            {
                s_mutatorGameProperty = Engine.GameAssetSystem.GetAsset<MutatorProperties>();
            }

            return s_mutatorGameProperty.MutatorDescriptions[(int)mutatorType].m_parseLogic;
        }
    }
}
