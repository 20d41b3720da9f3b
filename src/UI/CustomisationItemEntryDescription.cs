/*
 * Holds the data for one garage customisation row: the unlock it shows, the page that owns the
 * list, and a DLC flag that starts false and is changed only through IsDLC. CustomisationItemEntry
 * reads all three and also requires Page to be an MP_Garage before it displays the row.
 */
using Engine.UI;
using Gameplay.Progression;
using Progression;

namespace UI
{
    public class CustomisationItemEntryDescription : ListEntryDescription
    {
        /// <summary>
        /// The UiPage that we are attached to.
        /// </summary>
        UiPage m_page;

        /// <summary>
        /// The actual content of the entry.
        /// </summary>
        UnlockDescription m_content;

        bool m_isDLC;
          
        public CustomisationItemEntryDescription(int index, UnlockDescription content, UiPage page) : base(index)
        {
            m_content = content;
            m_page = page;
            m_isDLC = false;
        }

        public UnlockDescription Content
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

        public bool IsDLC
        {
            get
            {
                return m_isDLC;
            }
            set
            {
                m_isDLC = value;
            }
        }

        /// <summary>
        /// Content and page are both required; IsDLC plays no part.
        /// </summary>
        public override bool IsValid()
        {
            return m_content != null && m_page != null;
        }
    }
}
