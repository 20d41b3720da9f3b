// Stand-in for the engine's UnityEngine.UI.GraphicRaycaster: the component that lets an event
// system find a canvas's graphics under a pointer. No event system runs here (the game reads its
// own input), so it is a component that is switched on and off.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        protected GraphicRaycaster()
        {
        }
    }
}
