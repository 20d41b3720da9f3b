// Stand-in for the engine's NavMeshObstacle: an object that agents avoid, optionally carving a hole
// in the navigation mesh. Plain: it keeps its settings; NavMesh treats the colliders of a carving
// obstacle's object as cut out of the walkable surface.
namespace UnityEngine
{
    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
    }
}
