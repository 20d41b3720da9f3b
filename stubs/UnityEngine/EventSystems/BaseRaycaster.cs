// Stand-in for the engine's UnityEngine.EventSystems.BaseRaycaster: a component that finds what
// lies under a pointer and appends it to a list of results.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>The camera the pointer's screen position is seen through (null for an overlay).</summary>
        public abstract Camera eventCamera { get; }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
