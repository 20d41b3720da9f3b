/*
 * Elimination spawn group with six fixed slots. It also records the group's track-space distance
 * for its position at initialisation.
 */
using UnityEngine;

namespace GameDesign
{
    public class VehicleSpawnGroupElimination : VehicleSpawnGroup
    {
        private const int c_spawnPointCount = 6;
        /// <summary>
        /// Stays zero if no TrackSpace instance exists when Initialise runs.
        /// </summary>
        protected float m_trackSpaceProgress = 0.0f;

        [SerializeField]
        protected Gameplay.VehicleSpawnPoint[] m_spawnPoints = new Gameplay.VehicleSpawnPoint[c_spawnPointCount];

        public float TrackSpaceProgress
        {
            get { return m_trackSpaceProgress; }
        }

        public VehicleSpawnGroupElimination()
        {
        }

        public override Gameplay.VehicleSpawnPoint GetSpawnPoint(int spawnIndex)
        {
            Gameplay.VehicleSpawnPoint point = null;
            // Bounded by the fixed slot count, not the valid count, so an index inside the six
            // slots can still return a null entry.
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

            Engine.TrackSpace trackSpace = Engine.TrackSpace.Instance();
            if (trackSpace != null)
            {
                // Looked up once from the group's transform position, so moving the group later
                // does not change it.
                trackSpace.GetTrackSpaceDistanceExhaustive(gameObject.transform.position, out m_trackSpaceProgress);
            }
        }

    }
}
