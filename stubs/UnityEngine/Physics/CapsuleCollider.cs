// Stand-in for the engine's CapsuleCollider: a capsule along a local axis (0 = x, 1 = y, 2 = z).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2.0f;

        public int direction { get; set; } = 1;

        internal override PhysicsShape GetShape()
        {
            Vector3 scale = AbsScale(transform.lossyScale);
            Vector3 axis = Vector3.zero;
            axis[direction] = 1.0f;
            float axisScale = scale[direction];
            float radiusScale = 0.0f;
            for (int i = 0; i < 3; i++)
            {
                if (i != direction)
                    radiusScale = Mathf.Max(radiusScale, scale[i]);
            }
            float worldRadius = Mathf.Abs(radius) * radiusScale;
            float half = Mathf.Max(0.0f, Mathf.Abs(height) * axisScale * 0.5f - worldRadius);
            Vector3 worldCenter = transform.TransformPoint(center);
            Vector3 worldAxis = transform.rotation * axis;
            return PhysicsShape.Capsule(worldCenter - worldAxis * half, worldCenter + worldAxis * half, worldRadius);
        }
    }
}
