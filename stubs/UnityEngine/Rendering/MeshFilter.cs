// Stand-in for the engine's MeshFilter: holds the mesh that the object's MeshRenderer draws.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_sharedMesh;
        private bool m_instanced;

        public Mesh sharedMesh
        {
            get { return m_sharedMesh; }
            set
            {
                m_sharedMesh = value;
                m_instanced = false;
            }
        }

        /// <summary>This filter's own copy of its mesh, made on first use (an empty one if it has none).</summary>
        public Mesh mesh
        {
            get
            {
                if (m_sharedMesh == null)
                {
                    m_sharedMesh = new Mesh();
                    m_instanced = true;
                }
                else if (!m_instanced)
                {
                    m_sharedMesh = m_sharedMesh.Copy();
                    m_instanced = true;
                }
                return m_sharedMesh;
            }
            set
            {
                m_sharedMesh = value;
                m_instanced = true;
            }
        }
    }
}
