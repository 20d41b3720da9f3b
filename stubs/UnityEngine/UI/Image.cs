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
            set { m_Sprite = value; }
        }

        /// <summary>A sprite shown in place of the sprite while it is set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set { m_OverrideSprite = value; }
        }

        /// <summary>How much of the image is shown, from 0 to 1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
