/*
 * Replaces the sharedMesh of one MeshFilter, or of every MeshFilter in the hierarchy, with m_mesh
 * on Play and restores the meshes recorded in Awake on Stop. m_isEnabled makes repeated Play or
 * Stop calls no-ops. ResetFX is simply Stop.
 */
namespace GameDesign
{
    using UnityEngine;

    [RequireComponent(typeof(MeshFilter))]
    public class GDModelFX : GDFX
    {
        [SerializeField]
        protected Mesh m_mesh;
        [SerializeField]
        protected bool m_applyToChildModels;

        protected bool m_isEnabled;
        protected MeshFilter[] m_meshFilters;
        protected Mesh[] m_initialMeshs;

        public override bool IsPlaying
        {
            get { return m_isEnabled; }
        }

        /// <summary>
        /// Returns the assigned mesh asset itself, not a copy.
        /// </summary>
        public Mesh Mesh
        {
            get { return m_mesh; }
        }

        public override void Play()
        {
            base.Play();

            if (!m_isEnabled)
            {
                for (int i = 0, l = m_meshFilters.Length; i < l; i++)
                {
                    // sharedMesh is used, so the mesh asset is referenced rather than instanced
                    // per filter.
                    m_meshFilters[i].sharedMesh = m_mesh;
                }

                m_isEnabled = true;
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (m_isEnabled)
            {
                for (int i = 0, l = m_meshFilters.Length; i < l; i++)
                {
                    // Restores by index, so m_initialMeshs must stay parallel to m_meshFilters.
                    m_meshFilters[i].sharedMesh = m_initialMeshs[i];
                }

                m_isEnabled = false;
            }
        }

        public override void Awake()
        {
            m_isEnabled = false;

            if (m_applyToChildModels)
            {
                // Includes this object's own MeshFilter but skips filters on inactive children.
                m_meshFilters = GetComponentsInChildren<MeshFilter>();
                m_initialMeshs = new Mesh[m_meshFilters.Length];

                for (int i = 0, l = m_meshFilters.Length; i < l; i++)
                {
                    m_initialMeshs[i] = m_meshFilters[i].sharedMesh;
                }
            }
            else
            {
                m_meshFilters = new MeshFilter[1];
                m_initialMeshs = new Mesh[1];
                m_meshFilters[0] = GetComponent<MeshFilter>();
                m_initialMeshs[0] = m_meshFilters[0].sharedMesh;
            }

            base.Awake();
        }

        public override void ResetFX()
        {
            Stop();
        }
    }
}
