/*
 * Base for a tagged group of vehicle spawn points. Subclasses hold their own point arrays,
 * override GetSpawnPoint, and call CountValidSpawnPoints from Initialise to fill SpawnPointCount.
 */
using UnityEngine;

namespace GameDesign
{
    public abstract class VehicleSpawnGroup : MonoBehaviour
    {
        /// <summary>
        /// Applied to the GameObject in Awake, letting groups be found by tag.
        /// </summary>
        public static readonly string sc_vehicleSpawnGroupTag = "VehicleSpawnGroup";

        [SerializeField]
        private bool m_startingGrid = false;
        /// <summary>
        /// Zero until a subclass's Initialise runs CountValidSpawnPoints.
        /// </summary>
        protected int m_spawnPointCount = 0;

        public bool IsStartingGrid
        {
            get { return m_startingGrid; }
        }

        public int SpawnPointCount
        {
            get { return m_spawnPointCount; }
        }

        protected VehicleSpawnGroup()
        {
        }

        public virtual Gameplay.VehicleSpawnPoint GetSpawnPoint(int spawnIndex)
        {
            // The base group has no points and returns null for any index.
            return null;
        }

        public virtual void Initialise()
        {
        }

        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// Counts only the leading non-null entries and stops at the first gap. For [a, b, null, d]
        /// the count is 2; a null array gives 0.
        /// </summary>
        protected void CountValidSpawnPoints(Gameplay.VehicleSpawnPoint[] spawnPoints)
        {
            int spawnPointCount = 0;
            for (int i = 0, imCount = spawnPoints != null ? spawnPoints.Length : 0; i < imCount; ++i)
            {
                if (spawnPoints[i] == null)
                {
                    break;
                }
                else
                {
                    spawnPointCount += 1;
                }
            }

            m_spawnPointCount = spawnPointCount;
        }
        
        protected void Awake()
        {
            gameObject.tag = VehicleSpawnGroup.sc_vehicleSpawnGroupTag;
        }

	    protected void Start()
	    {
	    }
	
	    protected void Update()
	    {
	    }
    }
}
