/*
 * Switches one MeshRenderer, or all renderers in the hierarchy, on or off according to
 * m_actionOnPlay, and does the reverse on Stop. Awake records each renderer's enabled state.
 * ResetFX restores those defaults, which can differ from the Stop state. For example, with
 * DisableMeshRenderer and a renderer hidden by default, Play hides it, Stop shows it, and ResetFX
 * hides it again.
 */
namespace GameDesign
{
    using UnityEngine;

    [RequireComponent(typeof(MeshFilter))]
    public class GDModelRendererFX : GDFX
    {
        [SerializeField]
        protected EActionOnPlay m_actionOnPlay = EActionOnPlay.EnableMeshRenderer;
        [SerializeField]
        protected bool m_applyToChildModelRenderers;

        protected bool[] m_isEnabledByDefault;
        protected bool m_isEnabled;
        protected MeshRenderer[] m_meshRenderers;

        public override bool IsPlaying
        {
            get { return m_isEnabled; }
        }

        public override void Play()
        {
            base.Play();

            // Only the first Play after a Stop or reset changes the renderers.
            if (!m_isEnabled)
            {
                for (int i = 0, l = m_meshRenderers.Length; i < l; i++)
                {
                    m_meshRenderers[i].enabled = m_actionOnPlay == EActionOnPlay.EnableMeshRenderer;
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
                    m_meshRenderers[i].enabled = m_actionOnPlay != EActionOnPlay.EnableMeshRenderer;
                }

                m_isEnabled = false;
            }
        }

        public override void Awake()
        {
            m_isEnabled = false;

            if (m_applyToChildModelRenderers)
            {
                // Skips renderers on inactive children, so those keep their state through Play,
                // Stop and ResetFX.
                m_meshRenderers = GetComponentsInChildren<MeshRenderer>();
            }
            else
            {
                m_meshRenderers = new MeshRenderer[] { GetComponent<MeshRenderer>() };
            }

            int numberOfRenderers = m_meshRenderers.Length;
            m_isEnabledByDefault = new bool[numberOfRenderers];
            for (int i = 0; i < numberOfRenderers; i++)
            {
                // Indices match m_meshRenderers, and ResetFX relies on this when restoring.
                m_isEnabledByDefault[i] = m_meshRenderers[i].enabled;
            }
            base.Awake();
        }

        public override void ResetFX()
        {
            for (int i = 0, l = m_meshRenderers.Length; i < l; i++)
            {
                m_meshRenderers[i].enabled = m_isEnabledByDefault[i];
            }

            m_isEnabled = false;
            base.ResetFX();
        }

        protected enum EActionOnPlay
        {
            EnableMeshRenderer,
            DisableMeshRenderer
        }
    }
}
