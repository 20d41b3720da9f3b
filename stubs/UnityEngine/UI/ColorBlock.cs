// Stand-in for the engine's UnityEngine.UI.ColorBlock: the tint colours of a control for each of
// its states, with a multiplier and a fade time.
namespace UnityEngine.UI
{
    [System.Serializable]
    public struct ColorBlock
    {
        [SerializeField]
        private Color m_NormalColor;

        [SerializeField]
        private Color m_HighlightedColor;

        [SerializeField]
        private Color m_PressedColor;

        [SerializeField]
        private Color m_DisabledColor;

        [SerializeField]
        private float m_ColorMultiplier;

        [SerializeField]
        private float m_FadeDuration;

        public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }

        public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }

        public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }

        public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }

        public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }

        public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

        /// <summary>White when normal, a little darker when highlighted or pressed, half transparent when disabled.</summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock block = new ColorBlock();
                block.m_NormalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                block.m_HighlightedColor = new Color(245.0f / 255.0f, 245.0f / 255.0f, 245.0f / 255.0f, 1.0f);
                block.m_PressedColor = new Color(200.0f / 255.0f, 200.0f / 255.0f, 200.0f / 255.0f, 1.0f);
                block.m_DisabledColor = new Color(200.0f / 255.0f, 200.0f / 255.0f, 200.0f / 255.0f, 128.0f / 255.0f);
                block.m_ColorMultiplier = 1.0f;
                block.m_FadeDuration = 0.1f;
                return block;
            }
        }
    }
}
