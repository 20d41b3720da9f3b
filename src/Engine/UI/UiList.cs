namespace Engine.UI
{
    /// <summary>
    /// Shows the entries of a content provider in the rows of a UiListDescription, one entry a row
    /// from FirstVisibleItemIndex on, and keeps which entry is current. A row whose entry is
    /// missing or not valid is hidden. Subclasses say which entries can be reached and which one is
    /// on the first row.
    /// </summary>
    public abstract class UiList
    {
        protected UiListDescription m_description;
        protected StandardListContentProvider m_contentProvider = null;
        protected int m_currentIndex = 0;
        protected int m_firstVisibleItemIndex = 0;
        protected bool m_isDirty = true;

        public UiList(UiListDescription description)
        {
            m_description = description;
        }

        /// <summary>
        /// Clamped to the entries that can be reached; 0 for an empty list.
        /// </summary>
        public int CurrentIndex
        {
            get { return m_currentIndex; }
            set
            {
                // Refresh clamps the index and brings its entry onto a row.
                m_currentIndex = value;
                Refresh();
            }
        }

        /// <summary>
        /// The entry under the current index, null when the list has none.
        /// </summary>
        public ListEntryDescription CurrentEntry
        {
            get { return m_contentProvider != null ? m_contentProvider.GetEntry(m_currentIndex) : null; }
        }

        public int FirstVisibleItemIndex
        {
            get { return m_firstVisibleItemIndex; }
        }

        /// <summary>
        /// Binds the list to the provider (null unbinds it) and shows its entries at once.
        /// </summary>
        public void SetContentProvider(StandardListContentProvider contentProvider)
        {
            if (m_contentProvider != null)
            {
                m_contentProvider.Unbind(this);
            }

            m_contentProvider = contentProvider;

            if (m_contentProvider != null)
            {
                m_contentProvider.Bind(this);
            }

            Refresh();
        }

        public void SetDirty()
        {
            m_isDirty = true;
        }

        /// <summary>
        /// Called each frame by the description; rows are only redone after a change.
        /// </summary>
        public void Update()
        {
            if (m_isDirty)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Moves the current index by step entries. True when it moved.
        /// </summary>
        public bool Move(int step)
        {
            int previous = m_currentIndex;
            CurrentIndex = m_currentIndex + step;
            return m_currentIndex != previous;
        }

        /// <summary>
        /// Hands every row its entry and refreshes it.
        /// </summary>
        public void Refresh()
        {
            m_isDirty = false;

            // A shrunk provider pulls the current index, and the rows shown, back inside it.
            m_currentIndex = ClampIndex(m_currentIndex);
            UpdateFirstVisibleItem();

            ListEntry[] rows = m_description.ListEntries;
            for (int i = 0; i < rows.Length; ++i)
            {
                ListEntry row = rows[i];
                if (row == null)
                {
                    continue;
                }

                ListEntryDescription entry = m_contentProvider != null ? m_contentProvider.GetEntry(m_firstVisibleItemIndex + i) : null;
                if (entry != null && !entry.IsValid())
                {
                    entry = null;
                }

                row.SetDescription(this, entry);
                row._SetActive(entry != null);
                row.Refresh();
            }
        }

        /// <summary>
        /// The number of entries the index can reach.
        /// </summary>
        protected abstract int GetReachableCount();

        /// <summary>
        /// Keeps the current entry on a visible row.
        /// </summary>
        protected abstract void UpdateFirstVisibleItem();

        private int ClampIndex(int index)
        {
            int count = GetReachableCount();
            if (index >= count)
            {
                index = count - 1;
            }
            if (index < 0)
            {
                index = 0;
            }
            return index;
        }
    }
}
