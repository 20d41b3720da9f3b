/*
 * Holds a persona's multiplayer synchronisation markers: two integer sync points that default to
 * -1 and four boolean flags that default to false. All six carry the NetworkSignal_SyncPoints
 * flag, so the data access system reads and sends them as one group. ResetSyncPoints puts every
 * field back to those same defaults.
 */
using UnityEngine;
using Engine.DataAccessSystem;
using OnlineServices;

namespace Player
{
    [Engine.DebugLogOptions(4434571, typeof(DAOLobby), ShowLog = Engine.DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    public class DAOSyncPoint : Engine.DataAccessSystem.DataAccessObject
    {
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Attributes.
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Variables.
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_SyncPoints, -1)]                            public int EntrantSpawningSyncPoint;
        /// <summary>
        /// The -1 given to the attribute matches the value ResetSyncPoints writes, so a reset
        /// returns this field to its declared default.
        /// </summary>
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_SyncPoints, -1)]                            public int VehicleSelectionSyncPoint;
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_SyncPoints,  false)]                        public bool LevelHasLoaded;              // Player.DAOSyncPoint::LevelHasLoaded.
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_SyncPoints,  false)]                        public bool GameInOutroFlow;
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_SyncPoints,  false)]                        public bool TimeSynchronisedInLobby;     // Player.DAOSyncPoint::TimeSynchronisedInLobby.
        [DataAccessProperty(DataAccessPropertyFlags.NetworkSignal_SyncPoints,  false)]                        public bool SpawnedAllPlayers;           // Player.DAOSyncPoint::SpawnedAllPlayers.

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Core methods.
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public override void Read(DataAccessPropertyFlags flags)
        {
            // Only forwards to DataAccessObject, so these fields are read exactly as the base
            // class reads any tagged property for the given flags.
            base.Read(flags);
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // System methods.
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public void ResetSyncPoints()
        {
            // These values mirror the defaults in the attributes above. If a default changes there
            // it must change here too, or a reset object and a freshly created one would disagree.
            EntrantSpawningSyncPoint = -1;
            VehicleSelectionSyncPoint = -1;
            LevelHasLoaded = false;
            GameInOutroFlow = false;
            TimeSynchronisedInLobby = false;
            SpawnedAllPlayers = false;
        }
    }
}
