/*
 * Wraps the SettingsElement a settings row displays; IsValid only requires it to be non-null.
 */
using Engine.UI;

namespace UI
{
    public class SettingsItemEntryDescription : ListEntryDescription
    {
        SettingsElement m_content;

        public SettingsItemEntryDescription(int index, SettingsElement content) : base(index)
        {
            m_content = content;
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

        public override bool IsValid()
        {
            return m_content != null;
        }
    }
}
