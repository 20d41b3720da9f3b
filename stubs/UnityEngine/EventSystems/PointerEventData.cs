// Stand-in for the engine's UnityEngine.EventSystems.PointerEventData: where a pointer is on the
// screen, handed to the raycasters.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }
}
