// Stand-in for the engine's UnityEngine.Events.UnityEvent family: events that keep the listeners
// added at run time and call each of them, in the order added, on Invoke. (Listeners wired in the
// editor are kept in scene assets, which are not here.)
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added at run time are not serialized, so a copy of the object starts without them.
        [NonSerialized]
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        /// <summary>The listeners as they were when Invoke began, so that a listener may add or remove others.</summary>
        internal Delegate[] Snapshot()
        {
            return m_listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            foreach (Delegate listener in Snapshot())
                ((UnityAction)listener)();
        }
    }
}
