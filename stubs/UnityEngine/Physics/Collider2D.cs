// Stand-in for the engine's Collider2D: the base of the 2D physics shapes. No kind of 2D shape is
// used by the code, so a plain Collider2D has no shape and 2D queries meet none.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        /// <summary>Where a ray meets this collider: its shape is none, so never.</summary>
        internal virtual bool Intersect(Ray ray, float maxDistance, out float distance, out Vector2 point, out Vector2 normal)
        {
            distance = 0.0f;
            point = Vector2.zero;
            normal = Vector2.zero;
            return false;
        }
    }
}
