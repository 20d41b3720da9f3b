// Stand-in for the engine's RaycastHit2D: what a 2D physics query met.
namespace UnityEngine
{
    /// <summary>
    /// Lacks Unity's distance, fraction and bool conversion.
    /// </summary>
    public struct RaycastHit2D
    {
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal Collider2D m_Collider;

        public Vector2 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public Vector2 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }
    }
}
