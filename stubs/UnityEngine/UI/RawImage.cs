// Stand-in for the engine's UnityEngine.UI.RawImage: a graphic that shows a texture through a
// rectangle of its UV space. Plain: nothing is drawn; it keeps what it is given.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        [SerializeField]
        private Rect m_UVRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        protected RawImage()
        {
        }

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }
    }
}
