using UnityEngine;

namespace Engine
{
    /// <summary>
    /// A plane as a unit normal and a distance: points p on it satisfy
    /// Dot(m_planeNormal, p) + m_planeDistance == 0, and a positive distance is on the normal's
    /// side.
    /// </summary>
    public struct Plane
    {
        public Vector3 m_planeNormal;
        public float m_planeDistance;

        /// <summary>
        /// The ground plane through the origin, facing up.
        /// </summary>
        public void reset()
        {
            m_planeNormal = Vector3.up;
            m_planeDistance = 0.0f;
        }

        public void generate(Vector3 point, Vector3 normal)
        {
            m_planeNormal = normal.normalized;
            m_planeDistance = -Vector3.Dot(m_planeNormal, point);
        }

        /// <summary>
        /// Plane through three points; the normal is Cross(b - a, c - a), so the winding order
        /// picks the side it faces.
        /// </summary>
        public void generate(Vector3 a, Vector3 b, Vector3 c)
        {
            generate(a, Vector3.Cross(b - a, c - a));
        }

        /// <summary>
        /// Signed distance of the point: positive on the normal's side, negative behind.
        /// </summary>
        public float checkPointDistance(Vector3 point)
        {
            return Vector3.Dot(m_planeNormal, point) + m_planeDistance;
        }

        /// <summary>
        /// The vector with its component along the normal removed.
        /// </summary>
        public Vector3 projectVectorOnToPlane(Vector3 vector)
        {
            Vector3 projected;
            projectVectorOnToPlane(out projected, vector, m_planeNormal);
            return projected;
        }

        /// <summary>
        /// normal must be of unit length.
        /// </summary>
        public static void projectVectorOnToPlane(out Vector3 projected, Vector3 vector, Vector3 normal)
        {
            projected = VectorUtils.ProjectVectorOnPlane(vector, normal);
        }

        /// <summary>
        /// Draws a square of the given half size on the plane around origin (moved onto the plane),
        /// with a line along the normal.
        /// </summary>
        public void render(Vector3 origin, float size, Color color)
        {
            Vector3 centre = origin - (m_planeNormal * checkPointDistance(origin));
            Vector3 side = Vector3.Cross(m_planeNormal, (Mathf.Abs(m_planeNormal.y) < 0.9f) ? Vector3.up : Vector3.right).normalized * size;
            Vector3 other = Vector3.Cross(m_planeNormal, side);

            DebugDraw.DrawLine(centre + side + other, centre + side - other, color);
            DebugDraw.DrawLine(centre + side - other, centre - side - other, color);
            DebugDraw.DrawLine(centre - side - other, centre - side + other, color);
            DebugDraw.DrawLine(centre - side + other, centre + side + other, color);
            DebugDraw.DrawLine(centre, centre + (m_planeNormal * size), color);
        }
    }
}
