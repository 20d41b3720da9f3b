/*
 * Tutorial battle spawn group with twelve start slots. Lookups are limited to the leading assigned
 * points counted at initialisation.
 */
using UnityEngine;

namespace GameDesign
{
    public class VehicleSpawnGroupTutorialBattle : VehicleSpawnGroup
    {
        private const int c_spawnPointCount = 12;

        [SerializeField]
        protected Gameplay.VehicleSpawnPoint[] m_spawnPoints = new Gameplay.VehicleSpawnPoint[c_spawnPointCount];

        public VehicleSpawnGroupTutorialBattle()
        {
        }

        public override Gameplay.VehicleSpawnPoint GetSpawnPoint(int spawnIndex)
        {
            Gameplay.VehicleSpawnPoint point = null;
            // Bounded by the valid count, so before Initialise every lookup returns null.
            if ((spawnIndex >= 0) && (spawnIndex < m_spawnPointCount))
            {
                point = m_spawnPoints[spawnIndex];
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
