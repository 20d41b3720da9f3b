/*
 * Race spawn group with twelve fixed start slots. Indices outside the slots return null, and
 * SpawnPointCount counts leading assigned slots.
 */
using UnityEngine;

namespace GameDesign
{
    public class VehicleSpawnGroupRace : VehicleSpawnGroup
    {
        private const int c_spawnPointCount = 12;

        [SerializeField]
        protected Gameplay.VehicleSpawnPoint[] m_spawnPoints = new Gameplay.VehicleSpawnPoint[c_spawnPointCount];

        public VehicleSpawnGroupRace()
        {
        }

        public override Gameplay.VehicleSpawnPoint GetSpawnPoint(int spawnIndex)
        {
            Gameplay.VehicleSpawnPoint point = null;
            // Checked against the slot count, so unassigned slots inside the range return null.
            if ((spawnIndex >= 0) && (spawnIndex < c_spawnPointCount))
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
