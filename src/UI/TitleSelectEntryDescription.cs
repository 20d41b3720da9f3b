/*
 * Holds one title's ID and localisation tag, fixed at construction, plus a DLC flag that starts
 * false and an Unlocked flag that TitleSelectEntry caches on each refresh.
 */
namespace UI
{
	using Engine.UI;

	public class TitleSelectEntryDescription : ListEntryDescription
	{
        bool m_unlocked;

        bool m_isDLC;

		string m_titleID = string.Empty;

		public string TitleID
		{
			get
			{
				return m_titleID;
			}
		}

		string m_titleLocTag = string.Empty;

		public string TitleLocTag
		{
			get
			{
				return m_titleLocTag;
			}
		}

        public bool Unlocked
        {
            get
            {
                return m_unlocked;
            }
            set
            {
                m_unlocked = value;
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

		public TitleSelectEntryDescription(int index, string titleID, string titleLocTag) : base(index)
		{
			m_titleID = titleID;
			m_titleLocTag = titleLocTag;
            m_isDLC = false;
		}

		public override bool IsValid()
		{
			// Both strings must be non-null and non-empty; the flags play no part.
			return
				m_titleID != null && m_titleID.Length > 0 &&
				m_titleLocTag != null && m_titleLocTag.Length > 0
				;
		}
	}
}
