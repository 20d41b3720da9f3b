namespace Engine.UI
{
    /// <summary>
    /// The data behind one row of a list, kept by a content provider. Index is the position it was
    /// given when built. A list lays out only valid descriptions.
    /// </summary>
    public abstract class ListEntryDescription
    {
        private int m_index;
        private bool m_hasBeenHighlighted = false;

        protected ListEntryDescription(int index)
        {
            m_index = index;
        }

        public int Index
        {
            get { return m_index; }
        }

        /// <summary>
        /// Set by a row while its entry is the list's current one, so the row can tell when focus
        /// has left it.
        /// </summary>
        public bool HasBeenHighlighted
        {
            get { return m_hasBeenHighlighted; }
            set { m_hasBeenHighlighted = value; }
        }

        public abstract bool IsValid();

        /// <summary>
        /// Called while the entry is the current one of a selected list, before the list moves on
        /// up or down, so an entry can take left and right for itself by consuming the pad. Nothing
        /// by default.
        /// </summary>
        public virtual void ProcessMoveEvent(Player.Persona persona)
        {
        }
    }
}
