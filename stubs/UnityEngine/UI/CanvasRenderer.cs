// Stand-in for the engine's CanvasRenderer: the part of a UI element that the canvas would draw.
// Plain: nothing is drawn; it keeps its colour and whether it is culled.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_color = Color.white;

        private CanvasRenderer()
        {
        }

        public bool cull { get; set; }

        public Color GetColor()
        {
            return m_color;
        }

        public void SetColor(Color color)
        {
            m_color = color;
        }
    }
}
