// Stand-in for the engine's UnityEngine.UI.SpriteState: the sprites a control swaps to in its
// highlighted, pressed and disabled states.
namespace UnityEngine.UI
{
    [System.Serializable]
    public struct SpriteState
    {
        [SerializeField]
        private Sprite m_HighlightedSprite;

        [SerializeField]
        private Sprite m_PressedSprite;

        [SerializeField]
        private Sprite m_DisabledSprite;

        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }

        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }

        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }
    }
}
