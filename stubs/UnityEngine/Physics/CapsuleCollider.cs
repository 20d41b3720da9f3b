// Stand-in for the engine's CapsuleCollider: a capsule along its local y axis, the only one the code uses.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2.0f;

        internal override PhysicsShape GetShape()
        {
            Vector3 scale = AbsScale(transform.lossyScale);
            float worldRadius = Mathf.Abs(radius) * Mathf.Max(scale.x, scale.z);
            float half = Mathf.Max(0.0f, Mathf.Abs(height) * scale.y * 0.5f - worldRadius);
            Vector3 worldCenter = transform.TransformPoint(center);
            Vector3 worldAxis = transform.rotation * Vector3.up;
            return PhysicsShape.Capsule(worldCenter - worldAxis * half, worldCenter + worldAxis * half, worldRadius);
        }
    }
}
