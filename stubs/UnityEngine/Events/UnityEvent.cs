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

        internal void Add(Delegate listener)
        {
            if (listener != null)
                m_listeners.Add(listener);
        }

        internal void Remove(Delegate listener)
        {
            int index = m_listeners.LastIndexOf(listener);
            if (index >= 0)
                m_listeners.RemoveAt(index);
        }

        /// <summary>The listeners as they were when Invoke began, so that a listener may add or remove others.</summary>
        internal Delegate[] Snapshot()
        {
            return m_listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate listener in Snapshot())
                ((UnityAction)listener)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Snapshot())
                ((UnityAction<T0>)listener)(arg0);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate listener in Snapshot())
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate listener in Snapshot())
                ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
        }
    }
}
