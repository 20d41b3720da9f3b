using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Sits on the object whose mesh a renderable builds, and has it build the mesh for each
    /// camera just before that camera draws the object.
    /// </summary>
    public class GDRenderComponent : MonoBehaviour
    {
        private IGDRenderable m_renderable;

        public IGDRenderable Renderable
        {
            get { return m_renderable; }
            set { m_renderable = value; }
        }

        private void OnWillRenderObject()
        {
            if (m_renderable != null)
            {
                m_renderable.PrepareRender();
            }
        }
    }
}
