/*
 * Wraps a List<T> and raises OnListChanged after each Add, Remove, RemoveAt and Clear, without
 * saying what changed. DisableEvents suspends notification: changes made meanwhile only set a
 * pending flag, and EnableEvents then raises a single OnListChanged for all of them.
 */
using System.Collections.Generic;

namespace Engine.Collections
{
    public class ObservableList<T>
    {
        public delegate void OnListChangedDelegate();

        private List<T> m_items;
        /// <summary>
        /// Set when a change happens while events are disabled; EnableEvents clears it after its
        /// one notification.
        /// </summary>
        private bool    m_eventsPending;
        private bool    m_eventsEnabled = true;


        public ObservableList()
        {
            m_items = new List<T>();
        }

        public ObservableList(int count)
        {
            m_items = new List<T>(count);
        }

        public event OnListChangedDelegate OnListChanged;

        public void Add(T item)
        {
            m_items.Add(item);
            FireEvents();
        }

        public void Remove(T item)
        {
            // The event fires even when the item was not in the list and nothing changed.
            m_items.Remove(item);
            FireEvents();
        }

        public void RemoveAt(int index)
        {
            m_items.RemoveAt(index);
            FireEvents();
        }

        public void Clear()
        {
            m_items.Clear();
            FireEvents();
        }

        private void FireEvents()
        {
            if (m_eventsEnabled)
            {
                if (OnListChanged != null)
                    OnListChanged();
            }
            else
            {
                m_eventsPending = true;
            }
        }

        public void DisableEvents()
        {
            m_eventsEnabled = false;
        }

        public void EnableEvents()
        {
            m_eventsEnabled = true;
            // Three changes made while disabled still give one call here; with no changes, nothing
            // fires.
            if (m_eventsPending)
            {
                FireEvents();
                m_eventsPending = false;
            }
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public T this[int i]
        {
            get { return m_items[i]; }
        }
    }
}
