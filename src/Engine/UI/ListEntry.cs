namespace Engine.UI
{
    /// <summary>
    /// One row of a list on a page. The list hands it the description to show and calls Refresh;
    /// subclasses fill their texts and images from m_description, or blank them when it is null.
    /// </summary>
    public class ListEntry : UiControl
    {
        public static readonly string EmptyString = string.Empty;

        protected ListEntryDescription m_description = null;
        protected UiList m_list = null;

        public void SetDescription(UiList list, ListEntryDescription description)
        {
            m_list = list;
            m_description = description;
        }

        /// <summary>
        /// Called by the list after the description is set, and whenever the list changes.
        /// </summary>
        public virtual void Refresh()
        {
        }
    }
}
