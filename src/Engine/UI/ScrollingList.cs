namespace Engine.UI
{
    /// <summary>
    /// A list longer than its rows: the rows scroll so that the current entry stays on one of
    /// them. SubPanelBottomOffset rows at the bottom sit under a panel, so the current entry is
    /// kept above them.
    /// </summary>
    public class ScrollingList : UiList
    {
        private int m_subPanelBottomOffset = 0;

        public ScrollingList(UiListDescription description) : base(description)
        {
        }

        public int SubPanelBottomOffset
        {
            get { return m_subPanelBottomOffset; }
            set
            {
                m_subPanelBottomOffset = value;
                UpdateFirstVisibleItem();
                m_isDirty = true;
            }
        }

        protected override int GetReachableCount()
        {
            return m_contentProvider != null ? m_contentProvider.GetEntryCount() : 0;
        }

        /// <summary>
        /// With 5 rows and an offset of 1, 4 rows take the current entry: moving to entry 6 shows
        /// entries 3 to 7 with entry 6 on the fourth row.
        /// </summary>
        protected override void UpdateFirstVisibleItem()
        {
            int visibleRows = m_description.ListEntries.Length - m_subPanelBottomOffset;
            if (visibleRows < 1)
            {
                visibleRows = 1;
            }

            if (m_currentIndex < m_firstVisibleItemIndex)
            {
                m_firstVisibleItemIndex = m_currentIndex;
            }
            else if (m_currentIndex >= m_firstVisibleItemIndex + visibleRows)
            {
                m_firstVisibleItemIndex = m_currentIndex - visibleRows + 1;
            }

            // The list never scrolls past its last entry: with 6 entries and 4 rows taking the
            // current one, no entry after entry 2 can be first.
            int lastFirstVisible = GetReachableCount() - visibleRows;
            if (m_firstVisibleItemIndex > lastFirstVisible)
            {
                m_firstVisibleItemIndex = lastFirstVisible;
            }

            if (m_firstVisibleItemIndex < 0)
            {
                m_firstVisibleItemIndex = 0;
            }
        }
    }
}
