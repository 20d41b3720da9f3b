// Stand-in for the engine's UnityEngine.Events.UnityEvent: an event that keeps its listeners, as
// a scene's wiring adds them, and calls them in the order they were added when it is invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction listener in m_listeners.ToArray())
                listener();
        }
    }
}
