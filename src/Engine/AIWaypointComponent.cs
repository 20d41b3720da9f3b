namespace Engine
{
    using Gameplay;
    using UnityEngine;

    [ExecuteInEditMode]
    public class AIWaypointComponent : MonoBehaviour
    {
        #region Public Fields

        [SerializeField]
        private bool m_ctfWaypoint;

        [SerializeField]
        private TeamManager.TeamID m_forTeam;

        // The overall weight of the waypoint, how attractive it is to the AI.
        [SerializeField]
        private float m_waypointWeight = 1;

        #endregion Public Fields

        #region Private Fields

        // The nearest point on the closest navmesh to this waypoint
        [SerializeField]
        private NavMeshHit m_navmeshHitPoint = new NavMeshHit();

        // Name icons in Gizmo folder . By default uses "waypoint" or sets to "waypoint_teamName".png
        private const string c_waypointDefaultName = "waypoint";
        private string m_waypointIconName = c_waypointDefaultName;

        #endregion Private Fields

        #region Public Properties

        public float WaypointWeight { get { return m_waypointWeight; } set { m_waypointWeight = value; } } // overall weight of the waypoint, how attractive AI waypoint
        public bool CTFWaypoint { get { return m_ctfWaypoint; } set { m_ctfWaypoint = value; } }
        public TeamManager.TeamID ForTeam { get { return m_forTeam; } set { m_forTeam = value; } }

        // Returns the nearest point on the closest navmesh
        public NavMeshHit PointOnNavMesh { get { return m_navmeshHitPoint; } }

        #endregion Public Properties

        #region Private Methods

        private void Awake()
        {
            GeneratePointOnNavMesh();
        }

        public void GeneratePointOnNavMesh()
        {
            m_navmeshHitPoint = new NavMeshHit();

            // Run an incrementally stepping loop to find the nearest navmesh point until we have found is or revert to very far away
            float incrementer = 5;
            int stepCount = 0;

            do
            {
                NavMesh.SamplePosition( transform.position, out m_navmeshHitPoint, incrementer, NavMesh.AllAreas );
                incrementer += ( incrementer / 0.8f );
                stepCount++;
            } while ( !m_navmeshHitPoint.hit && stepCount < 50 );
        }

        private void OnDrawGizmos()
        {
            // While editing, the navmesh point is recomputed only after the object has been moved.
            if ( transform.hasChanged )
            {
                GeneratePointOnNavMesh();
                transform.hasChanged = false;
            }

            Vector3 raisedPoint = m_navmeshHitPoint.position;
            raisedPoint.y += 5;

            if ( m_ctfWaypoint )
            {
                // The icon file name must match a team name, for example "waypoint_TeamA.png".
                m_waypointIconName = "waypoint_" + m_forTeam.ToString();
                Gizmos.color = m_forTeam == TeamManager.TeamID.TeamA ? new Color( 0, 131.0f / 255.0f, 232.0f / 255.0f ) : new Color( 1, 43.0f / 255.0f, 43.0f / 255.0f );
            }
            else
            {
                m_waypointIconName = c_waypointDefaultName;
                Gizmos.color = Color.white;
            }

            Gizmos.DrawIcon( raisedPoint, m_waypointIconName + ".png", true );
            Gizmos.DrawLine( transform.position, raisedPoint );
        }


        #endregion Private Methods
    }
}
