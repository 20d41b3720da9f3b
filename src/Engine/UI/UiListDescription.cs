namespace Engine.UI
{
    /// <summary>
    /// The list control of a page: its rows and the kind of list that shows entries in them. When
    /// it is the page's current selectable, the current entry gets the pad first, then up and down
    /// move through the entries; at either end the press goes on to the page's navigation.
    /// </summary>
    public class UiListDescription : UiSelectable
    {
        public enum EListType
        {
            Scrolling,
            Fixed,
        }

        [ShowInUiEditor]
        public EListType m_listType = EListType.Scrolling;

        [ShowInUiEditor]
        public ListEntry[] m_listEntries = new ListEntry[0];

        /// <summary>
        /// Bottom rows covered by a sub panel; the page hands it to its ScrollingList.
        /// </summary>
        [ShowInUiEditor]
        public int m_subPanelBottomOffset = 0;

        private UiList m_listInstance = null;

        public ListEntry[] ListEntries
        {
            get { return m_listEntries; }
        }

        /// <summary>
        /// Built on first use, then the same instance every time.
        /// </summary>
        public UiList GetListInstance()
        {
            if (m_listInstance == null)
            {
                if (m_listType == EListType.Scrolling)
                {
                    m_listInstance = new ScrollingList(this);
                }
                else
                {
                    m_listInstance = new UiList(this);
                }
            }
            return m_listInstance;
        }

        /// <summary>
        /// The current entry of the list, null when it has none.
        /// </summary>
        public ListEntryDescription GetEntry()
        {
            return GetListInstance().CurrentEntry;
        }

        /// <summary>
        /// Switches the owner page to the named action list, so the prompts follow the entry kind.
        /// </summary>
        public void SetActions(string id)
        {
            if (m_ownerPage != null)
            {
                m_ownerPage.SetActions(id);
            }
        }

        public override void _Update()
        {
            base._Update();

            if (m_listInstance != null)
            {
                m_listInstance.Update();
            }
        }

        public override void _HandleInput(Player.Persona persona)
        {
            if (m_ownerPage.CurrentSelectable == this)
            {
                UiGamePad input = m_ownerPage.GetInput(persona);

                if (input != null && m_listInstance != null)
                {
                    ListEntryDescription entry = m_listInstance.CurrentEntry;
                    if (entry != null && persona != null)
                    {
                        entry.ProcessMoveEvent(persona);
                        if (input.Consume)
                        {
                            // The entry changed itself; its row shows it on the next update.
                            m_listInstance.SetDirty();
                            return;
                        }
                    }

                    if (input._GetPressedDown() && m_listInstance.Move(1))
                    {
                        input.Consume = true;
                        m_highlightSoundOverride.Play();
                        return;
                    }
                    else if (input._GetPressedUp() && m_listInstance.Move(-1))
                    {
                        input.Consume = true;
                        m_highlightSoundOverride.Play();
                        return;
                    }
                }
            }

            base._HandleInput(persona);
        }
    }
}
