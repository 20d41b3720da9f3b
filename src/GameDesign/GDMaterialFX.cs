/*
 * Swaps a private copy of m_material onto one MeshRenderer or onto all renderers in the hierarchy
 * on Play, and puts the recorded originals back on Stop. Awake creates the copy and records the
 * originals in arrays indexed like the renderers. The Material property returns that shared copy,
 * so edits to it show on every renderer it is applied to.
 */
namespace GameDesign
{
    using UnityEngine;

    public class GDMaterialFX : GDFX
    {
        [SerializeField]
        protected Material m_material;
        [SerializeField]
        protected bool m_allowRestart;
        [SerializeField]
        protected bool m_applyToChildModels;

        protected bool m_isEnabled;
        protected MeshRenderer[] m_meshRenderers;
        protected Material[] m_initialMaterials;
        protected Material m_materialCopy;

        public override bool IsPlaying
        {
            get { return m_isEnabled; }
        }

        public Material Material
        {
            get { return m_materialCopy; }
        }

        public override void Play()
        {
            base.Play();

            // With m_allowRestart, repeated Play calls assign the copy again even while it is
            // already applied.
            if (!m_isEnabled || m_allowRestart)
            {
                for (int i = 0, l = m_meshRenderers.Length; i < l; i++)
                {
                    m_meshRenderers[i].material = m_materialCopy;
                }

                m_isEnabled = true;
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (m_isEnabled)
            {
                for (int i = 0, l = m_meshRenderers.Length; i < l; i++)
                {
                    // Restores by index, so m_initialMaterials must stay parallel to
                    // m_meshRenderers.
                    m_meshRenderers[i].material = m_initialMaterials[i];
                }

                m_isEnabled = false;
            }
        }

        public override void Awake()
        {
            m_isEnabled = false;
            // Copied so that changes made through the Material property do not touch the material
            // asset.
            m_materialCopy = new Material(m_material);
            PopulateInitialDataOnAwake();
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Virtual so that subclasses can choose which renderers are affected. The two arrays it
        /// fills must have equal length.
        /// </summary>
        protected virtual void PopulateInitialDataOnAwake()
        {
            if (m_applyToChildModels)
            {
                // GetComponentsInChildren includes this object and skips renderers on inactive
                // children, so those are never swapped.
                m_meshRenderers = GetComponentsInChildren<MeshRenderer>();
                m_initialMaterials = new Material[m_meshRenderers.Length];

                for (int i = 0, l = m_meshRenderers.Length; i < l; i++)
                {
                    // Renderer.material returns the renderer's own instance, and that instance is
                    // what Stop puts back.
                    m_initialMaterials[i] = m_meshRenderers[i].material;
                }
            }
            else
            {
                m_meshRenderers = new MeshRenderer[1];
                m_initialMaterials = new Material[1];
                m_meshRenderers[0] = GetComponent<MeshRenderer>();
                m_initialMaterials[0] = m_meshRenderers[0].material;
            }
        }

        public override void ResetFX()
        {
            Stop();
            base.ResetFX();
        }
    }
}
