// Stand-in for the engine's SphereCollider: a sphere, centre in local space, radius scaled by the
// largest world scale.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape GetShape()
        {
            return PhysicsShape.Sphere(transform.TransformPoint(center), Mathf.Abs(radius) * MaxScale());
        }
    }
}
