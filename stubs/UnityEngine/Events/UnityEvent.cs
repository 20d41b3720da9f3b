// Stand-in for the engine's UnityEngine.Events.UnityEvent: an event whose listeners are wired in
// the editor and kept in scene assets, which are not here; the game adds none at run time, so
// Invoke has none to call.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        public void Invoke()
        {
        }
    }
}
