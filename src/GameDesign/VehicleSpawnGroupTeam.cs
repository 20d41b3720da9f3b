/*
 * Team spawn group whose points carry a team affinity, defaulting to neutral. Unlike the
 * fixed-slot groups, GetSpawnPoint is bounded by the counted valid points.
 */
using UnityEngine;

namespace GameDesign
{
    public class VehicleSpawnGroupTeam : VehicleSpawnGroup
    {
        public enum ETeamAffinity
        {
            eTeamA,
            eTeamB,
            eNeutral
        };

        /// <summary>
        /// Only the initial array length; the serialized array can differ in size.
        /// </summary>
        private const int c_defaultSpawnPointCount = 6;

        [SerializeField]
        protected ETeamAffinity m_teamAffinity = ETeamAffinity.eNeutral;

        [SerializeField]
        protected Gameplay.VehicleSpawnPoint[] m_spawnPoints = new Gameplay.VehicleSpawnPoint[c_defaultSpawnPointCount];

        public VehicleSpawnGroupTeam()
        {
        }

        public ETeamAffinity TeamAffinity
        {
            get { return m_teamAffinity; }
        }

        public override Gameplay.VehicleSpawnPoint GetSpawnPoint(int spawnIndex)
        {
            Gameplay.VehicleSpawnPoint point = null;
            // m_spawnPointCount is zero before Initialise, so every index returns null until then.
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
