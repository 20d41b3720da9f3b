/*
 * Carries one vehicle's spawn request over the network: the chosen vehicle, the entrant's network
 * id, a spawn point index, an initial status, an id, and an optional transform that replaces the
 * spawn point. Serialize and Deserialize must keep the same field order and encodings, because the
 * reader relies on position alone.
 */
using UnityEngine;

namespace Gameplay
{
    public struct VehicleSpawnData
    {
        public Progression.VehicleChoiceSerialized VehicleChoiceSerialized { get { return m_vehicleChoiceSerialized; } set { m_vehicleChoiceSerialized = value; } }
        public uint EntrantNetId { get { return m_entrantNetId; } set { m_entrantNetId = value; } }
        public int SpawnPointIndex { get { return m_spawnPointIndex; } set { m_spawnPointIndex = value; } }
        public GameDesign.GDObjectStatus InitialStatus { get { return m_initialStatus; } set { m_initialStatus = value; } }
        public int UID { get { return m_UID; } set { m_UID = value; } }
        public bool OverrideSpawnTransform { get { return m_overrideSpawnTransform; } set { m_overrideSpawnTransform = value; } }
        /// <summary>
        /// Setting the override transform also turns OverrideSpawnTransform on, so assigning it
        /// alone is enough to use it. Setting OverrideSpawnTransform to false afterwards keeps the
        /// stored transform but disables it.
        /// </summary>
        public Engine.GenericTransform SpawnTransformOverride { get { return m_spawnTransformOverride; } set { m_spawnTransformOverride = value; OverrideSpawnTransform = true; } }
        
        public void Serialize(NetworkUtils.Writer writer)
        {
            writer.Write(m_vehicleChoiceSerialized);
            writer.Write(m_entrantNetId);
            // The int index and the enum status go out as packed unsigned integers; Deserialize
            // reverses the casts and reads the status through int back to GDObjectStatus.
            writer.WritePackedUInt32((uint)m_spawnPointIndex);
            writer.WritePackedUInt32((uint)m_initialStatus);
            writer.Write(m_UID);
            writer.Write(m_overrideSpawnTransform);
            // The transform is written even when the override flag is false, so the message layout
            // does not vary.
            writer.Write(m_spawnTransformOverride);
        }
        
        public void Deserialize(NetworkUtils.Reader reader)
        {
            m_vehicleChoiceSerialized = reader.ReadVehicleChoiceSerialized();
            m_entrantNetId = reader.ReadUInt32();
            m_spawnPointIndex = (int)reader.ReadPackedUInt32();
            m_initialStatus = (GameDesign.GDObjectStatus)(int)reader.ReadPackedUInt32();
            m_UID = reader.ReadInt32();
            m_overrideSpawnTransform = reader.ReadBoolean();
            m_spawnTransformOverride = reader.ReadGenericTransform();
        }
        
        private Progression.VehicleChoiceSerialized m_vehicleChoiceSerialized;
        private uint m_entrantNetId;
        private int m_spawnPointIndex;
        private GameDesign.GDObjectStatus m_initialStatus;
        private int m_UID;
        private bool m_overrideSpawnTransform;
        private Engine.GenericTransform m_spawnTransformOverride;
    }
}
