using System.Collections.Generic;

namespace Engine.UI
{
    /// <summary>
    /// The entries of a list, in order. The lists it is bound to are told of every change, and
    /// refresh their rows on their next update.
    /// </summary>
    public class StandardListContentProvider
    {
        private List<ListEntryDescription> m_entries = new List<ListEntryDescription>();
        private List<UiList> m_lists = new List<UiList>();

        public StandardListContentProvider()
        {
        }

        public void Add(ListEntryDescription entry)
        {
            m_entries.Add(entry);
            SetListsDirty();
        }

        public void Clear()
        {
            m_entries.Clear();
            SetListsDirty();
        }

        /// <summary>
        /// Null for an index outside the entries.
        /// </summary>
        public ListEntryDescription GetEntry(int index)
        {
            if (index >= 0 && index < m_entries.Count)
            {
                return m_entries[index];
            }
            return null;
        }

        public int GetEntryCount()
        {
            return m_entries.Count;
        }

        /// <summary>
        /// Tells the lists that the entry at index changed in place.
        /// </summary>
        public void UpdateAt(int index)
        {
            SetListsDirty();
        }

        public void Bind(UiList list)
        {
            if (!m_lists.Contains(list))
            {
                m_lists.Add(list);
            }
        }

        public void Unbind(UiList list)
        {
            m_lists.Remove(list);
        }

        private void SetListsDirty()
        {
            int count = m_lists.Count;
            for (int i = 0; i < count; ++i)
            {
                m_lists[i].SetDirty();
            }
        }
    }
}
