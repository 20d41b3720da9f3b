// Stand-in for the engine's BoxCollider: an oriented box, centre and size in local space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override PhysicsShape GetShape()
        {
            return PhysicsShape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(AbsScale(transform.lossyScale), size * 0.5f));
        }
    }
}
