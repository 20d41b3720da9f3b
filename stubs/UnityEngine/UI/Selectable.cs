// Stand-in for the engine's UnityEngine.UI.Selectable: the base of the UI controls that can be
// selected and used. src/ uses its own selectables and only holds a reference to one of these.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        protected Selectable()
        {
        }
    }
}
