// Stand-in for the engine's ContactPoint: one point where two colliders touch.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        public Vector3 point
        {
            get { return m_Point; }
        }

        /// <summary>The contact normal, pointing from the other collider towards this one.</summary>
        public Vector3 normal
        {
            get { return m_Normal; }
        }
    }
}
