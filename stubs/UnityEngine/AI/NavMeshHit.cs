// Stand-in for the engine's NavMeshHit: the result of a navigation mesh query.
namespace UnityEngine
{
    public struct NavMeshHit
    {
        internal Vector3 m_Position;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal int m_Mask;
        internal bool m_Hit;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        public int mask
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public bool hit
        {
            get { return m_Hit; }
            set { m_Hit = value; }
        }
    }
}
