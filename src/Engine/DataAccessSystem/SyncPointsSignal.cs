/*
 * Carries the lobby's synchronisation markers: two integer sync points and four progress flags,
 * all stored under the DAOSyncPoint key. Under PeerToHostOrHostToAll the leader sends straight to
 * every peer, while another peer sends only to the leader, which doesn't relay it. WriteInternal
 * copies the present properties into the fields; ReadInternal writes all six back into the store.
 */
using UnityEngine;
using UnityEngine.Networking;

using Multiplayer.ControlSignals;

namespace Engine.DataAccessSystem
{
    public class SyncPointsSignal : DONetworkSignal.Signal
    {
        public SyncPointsSignal()
            : base()
        { }


        /// <summary>
        /// The two sync points and four flags are sent and read in declaration order.
        /// </summary>
        public int m_entrantSpawningSyncPoint;
        public int m_vehicleSelectionSyncPoint;
        public bool m_levelHasLoaded;
        public bool m_gameInOutroFlow;
        public bool m_timeSynchronisedInLobby;
        public bool m_spawnedAllPlayers;

        public override DataObjectTypes GetDataObjectType()
        {
            return DataObjectTypes.NetworkSignal_SyncPoints;
        }

        public override DataAccessPropertyFlags GetDataAccessPropertyFlag()
        {
            return DataAccessPropertyFlags.NetworkSignal_SyncPoints;
        }

        public override PropagationBehaviour GetPropagationBehaviour()
        {
            return PropagationBehaviour.PeerToHostOrHostToAll;
        }

        /// <summary>
        /// Two Int32 values, then four booleans; DeserialiseInternal reads them in exactly this
        /// sequence.
        /// </summary>
        public override void SerialiseInternal(NetworkWriter writer)
        {
            writer.Write(m_entrantSpawningSyncPoint);
            writer.Write(m_vehicleSelectionSyncPoint);
            writer.Write(m_levelHasLoaded);
            writer.Write(m_gameInOutroFlow);
            writer.Write(m_timeSynchronisedInLobby);
            writer.Write(m_spawnedAllPlayers);
        }

        public override void DeserialiseInternal(NetworkReader reader)
        {
            m_entrantSpawningSyncPoint = reader.ReadInt32();
            m_vehicleSelectionSyncPoint = reader.ReadInt32();
            m_levelHasLoaded = reader.ReadBoolean();
            m_gameInOutroFlow = reader.ReadBoolean();
            m_timeSynchronisedInLobby = reader.ReadBoolean();
            m_spawnedAllPlayers = reader.ReadBoolean();
        }

        /// <summary>
        /// Each missing property keeps the field's previous value; present ones must be a boxed int
        /// or bool matching the field, or the cast throws.
        /// </summary>
        public override void WriteInternal()
        {
            // read all from shared
            object next = null;

            int typeOfDAO_SyncPoint = HashUtils.HashString(typeof(Player.DAOSyncPoint).FullName);
            next = m_owner.ReadProperty(typeOfDAO_SyncPoint, "EntrantSpawningSyncPoint");
            if (next != null)
            {
                m_entrantSpawningSyncPoint = (int)next;
            }
            next = m_owner.ReadProperty(typeOfDAO_SyncPoint, "VehicleSelectionSyncPoint");
            if (next != null)
            {
                m_vehicleSelectionSyncPoint = (int)next;
            }
            next = m_owner.ReadProperty(typeOfDAO_SyncPoint, "LevelHasLoaded");
            if (next != null)
            {
                m_levelHasLoaded = (bool)next;
            }
            next = m_owner.ReadProperty(typeOfDAO_SyncPoint, "GameInOutroFlow");
            if (next != null)
            {
                m_gameInOutroFlow = (bool)next;
            }
            next = m_owner.ReadProperty(typeOfDAO_SyncPoint, "TimeSynchronisedInLobby");
            if (next != null)
            {
                m_timeSynchronisedInLobby = (bool)next;
            }
            next = m_owner.ReadProperty(typeOfDAO_SyncPoint, "SpawnedAllPlayers");
            if (next != null)
            {
                m_spawnedAllPlayers = (bool)next;
            }
        }

        /// <summary>
        /// All six are written unconditionally, so a peer's zero or false values replace what the
        /// receiver's store held.
        /// </summary>
        public override void ReadInternal()
        {
            int typeOfDAO_SyncPoint = HashUtils.HashString(typeof(Player.DAOSyncPoint).FullName);
            m_owner.WriteProperty(typeOfDAO_SyncPoint, "EntrantSpawningSyncPoint", m_entrantSpawningSyncPoint);
            m_owner.WriteProperty(typeOfDAO_SyncPoint, "VehicleSelectionSyncPoint", m_vehicleSelectionSyncPoint);
            m_owner.WriteProperty(typeOfDAO_SyncPoint, "LevelHasLoaded", m_levelHasLoaded);
            m_owner.WriteProperty(typeOfDAO_SyncPoint, "GameInOutroFlow", m_gameInOutroFlow);
            m_owner.WriteProperty(typeOfDAO_SyncPoint, "TimeSynchronisedInLobby", m_timeSynchronisedInLobby);
            m_owner.WriteProperty(typeOfDAO_SyncPoint, "SpawnedAllPlayers", m_spawnedAllPlayers);
        }

    }
}
