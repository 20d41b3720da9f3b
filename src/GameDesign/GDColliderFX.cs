/*
 * Enables or disables a list of colliders on Play and does the reverse on Stop, as chosen by
 * m_actionOnPlay. m_isEnabled makes repeated Play or Stop calls no-ops. Awake records each
 * collider's enabled state so that ResetFX can restore those defaults rather than the Stop state.
 */
namespace GameDesign
{
    using UnityEngine;

    public class GDColliderFX : GDFX
    {
        [SerializeField]
        private GDColliderArray m_colliders = new GDColliderArray(1);
        [SerializeField]
        protected EActionOnPlay m_actionOnPlay = EActionOnPlay.EnableCollider;

        protected bool[] m_isEnabledByDefault;
        protected bool m_isEnabled;

        public override bool IsPlaying
        {
            get { return m_isEnabled; }
        }

        public override void Play()
        {
            base.Play();

            if (!m_isEnabled)
            {
                for (int i = 0, l = m_colliders.Length; i < l; i++)
                {
                    // With DisableCollider, Play turns every collider off and Stop turns them all
                    // on, whatever they were at Awake.
                    m_colliders[i].enabled = m_actionOnPlay == EActionOnPlay.EnableCollider;
                }

                m_isEnabled = true;
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (m_isEnabled)
            {
                for (int i = 0, l = m_colliders.Length; i < l; i++)
                {
                    m_colliders[i].enabled = m_actionOnPlay != EActionOnPlay.EnableCollider;
                }

                m_isEnabled = false;
            }
        }

        public override void Awake()
        {
            m_isEnabled = false;
            int numberOfColliders = m_colliders.Length;
            m_isEnabledByDefault = new bool[numberOfColliders];
            for (int i = 0; i < numberOfColliders; i++)
            {
                // Indices match m_colliders, and ResetFX relies on this when restoring.
                m_isEnabledByDefault[i] = m_colliders[i].enabled;
            }
            base.Awake();
        }

        public override void ResetFX()
        {
            for (int i = 0, l = m_colliders.Length; i < l; i++)
            {
                m_colliders[i].enabled = m_isEnabledByDefault[i];
            }

            m_isEnabled = false;
            base.ResetFX();
        }

        protected enum EActionOnPlay
        {
            EnableCollider,
            DisableCollider
        }
    }
}
