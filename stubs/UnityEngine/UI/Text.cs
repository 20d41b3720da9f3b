// Stand-in for the engine's UnityEngine.UI.Text: a graphic that shows a string in a font. Plain:
// nothing is drawn; it keeps its text, font and size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        protected string m_Text = string.Empty;

        protected Text()
        {
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value)
                    return;
                m_Font = value;
                SetAllDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value)
                    return;
                m_FontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        /// <summary>The string shown; null is kept as empty.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text))
                        return;
                    m_Text = string.Empty;
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }
    }
}
