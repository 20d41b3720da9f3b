// Stand-in for the engine's Plane: a unit normal and the distance from the origin, computed for real.
namespace UnityEngine
{
    public partial struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = Vector3.Normalize(inNormal);
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            // How fast the ray nears the plane, and how far from it the ray starts.
            float approach = Vector3.Dot(ray.direction, m_Normal);
            float height = Vector3.Dot(ray.origin, m_Normal) + m_Distance;
            if (approach == 0f)
            {
                enter = 0f;
                return false;
            }
            enter = -height / approach;
            return enter > 0f;
        }
    }
}
