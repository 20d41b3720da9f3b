/*
 * Local deathmatch spawn data: four fixed start points plus a resizable list of respawn points.
 * Each has its own bounds-checked accessor returning null out of range.
 */
using System;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Serializable resizable array of spawn points, starting empty.
    /// </summary>
    [Serializable]
    public class VehicleSpawnPointArray : Engine.ExtendedArray<Gameplay.VehicleSpawnPoint>
    {
        public VehicleSpawnPointArray()
            : base(0)
        {
        }
    }

    /// <summary>
    /// Only the start points feed SpawnPointCount; respawn points are counted separately by
    /// GetRespawnPointCount.
    /// </summary>
    public class VehicleSpawnGroupLocalDeathmatch : VehicleSpawnGroup
    {
        private const int c_spawnPointCount = 4;

        [SerializeField]
        protected Gameplay.VehicleSpawnPoint[] m_spawnPoints = new Gameplay.VehicleSpawnPoint[c_spawnPointCount];

        [SerializeField]
        protected VehicleSpawnPointArray m_respawnPoints = new VehicleSpawnPointArray();

        public VehicleSpawnGroupLocalDeathmatch() : base()
        {
        }

        public override Gameplay.VehicleSpawnPoint GetSpawnPoint(int spawnIndex)
        {
            Gameplay.VehicleSpawnPoint point = null;
            if ((spawnIndex >= 0) && (spawnIndex < c_spawnPointCount))
            {
                point = m_spawnPoints[spawnIndex];
            }
            return point;
        }

        public int GetRespawnPointCount()
        {
            return m_respawnPoints.Length;
        }

        public Gameplay.VehicleSpawnPoint GetRespawnPoint(int index)
        {
            Gameplay.VehicleSpawnPoint point = null;
            // Out-of-range indices, including negatives, give null instead of throwing.
            if ((index >= 0) && (index < m_respawnPoints.Length))
            {
                point = m_respawnPoints[index];
            }
            return point;
        }

        public override void Initialise()
        {
            base.Initialise();
            CountValidSpawnPoints(m_spawnPoints);
        }
    }
}
