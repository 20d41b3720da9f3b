/*
 * Carries what a key binding row needs: the binding id, the SettingsElement whose name tag labels
 * the action, the owning page and the physical key code. Every argument after the index has a
 * default, so an entry can be built from an index alone and filled in through the setters; it only
 * becomes valid once Content and Page are set.
 */
using Engine.UI;

namespace UI
{
    public class KeyBindingItemEntryDescription : ListEntryDescription
    {
        ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings m_id;
        SettingsElement m_content;
        UiPage m_page;

        /// <summary>
        /// The physical key code we are storing.
        /// </summary>
        int m_key;

        public KeyBindingItemEntryDescription(int index, ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings id = 0, SettingsElement content = null, UiPage page = null, int key = -1) : base(index)
        {
            m_id = id;
            m_content = content;
            m_page = page;
            m_key = key;
        }

        public ControlsKeybindingsSettingsProperties.EControlsKeybindingsSettings Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public SettingsElement Content
        {
            get
            {
                return m_content;
            }
            set
            {
                m_content = value;
            }
        }

        public UiPage Page
        {
            get
            {
                return m_page;
            }
            set
            {
                m_page = value;
            }
        }

        public int Key
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        /// <summary>
        /// Id and Key play no part, so the default key of -1 still counts as valid.
        /// </summary>
        public override bool IsValid()
        {
            return m_content != null && m_page != null;
        }
    }
}
