// Stand-in for the engine's Physics2D: the 2D physics queries. No kind of 2D shape is used by the
// code (a Collider2D here has no shape), so a 2D query meets nothing.
namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>The 2D colliders that a 3D ray meets, nearest first, up to the length of results: none.</summary>
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return 0;
        }
    }
}
