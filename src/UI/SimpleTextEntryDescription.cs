/*
 * Holds the string a SimpleTextEntry shows; it counts as valid only when the string is non-null
 * and has at least one character.
 */
using Engine.UI;

namespace UI
{
    public class SimpleTextEntryDescription : ListEntryDescription
    {
        string m_content;

        public SimpleTextEntryDescription(int index, string content) : base(index)
        {
            m_content = content;
        }

        public string Content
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
            return m_content != null && m_content.Length > 0;
        }
    }
}
