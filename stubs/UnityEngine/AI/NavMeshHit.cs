// Stand-in for the engine's NavMeshHit: the result of a navigation mesh query.
namespace UnityEngine
{
    public struct NavMeshHit
    {
        internal Vector3 m_Position;
        internal float m_Distance;
        internal bool m_Hit;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public bool hit
        {
            get { return m_Hit; }
            set { m_Hit = value; }
        }
    }
}
