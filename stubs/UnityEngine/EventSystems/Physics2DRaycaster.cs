// Stand-in for the engine's UnityEngine.EventSystems.Physics2DRaycaster: the base of a raycaster
// that finds the 2D physics objects under a pointer. The game's own raycaster does the cast.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(Camera))]
    public abstract class Physics2DRaycaster : PhysicsRaycaster
    {
        protected Physics2DRaycaster()
        {
        }
    }
}
