// Stand-in for the engine's UnityEngine.UI.Image: a graphic that shows a sprite, or a part of it
// by a fill amount. Plain: nothing is drawn; it keeps what it is given.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;

        [System.NonSerialized]
        private Sprite m_OverrideSprite;

        [SerializeField]
        private float m_FillAmount = 1.0f;

        protected Image()
        {
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>A sprite shown in place of the sprite while it is set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set
            {
                if (m_OverrideSprite == value)
                    return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        /// <summary>How much of the image is shown, from 0 to 1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (m_FillAmount == clamped)
                    return;
                m_FillAmount = clamped;
                SetVerticesDirty();
            }
        }
    }
}
