/*
 * Activates or deactivates its own GameObject on Play and does the opposite on Stop, as chosen by
 * m_action. Awake records the starting active state, and ResetFX restores it.
 */
namespace GameDesign
{
    using UnityEngine;

    public class GDObjectActivationFX : GDFX
    {
        [SerializeField]
        private Action m_action;

        bool m_activeByDefault;

        public override bool IsPlaying
        {
            // Derived from activeSelf, so changes made by other code also change the result.
            get { return m_action == Action.EnableOnPlay ? gameObject.activeSelf : !gameObject.activeSelf; }
        }

        public override void Play()
        {
            base.Play();
            gameObject.SetActive(m_action == Action.EnableOnPlay);
        }

        public override void Stop()
        {
            base.Stop();
            gameObject.SetActive(m_action != Action.EnableOnPlay);
        }

        public override void Awake()
        {
            m_activeByDefault = gameObject.activeSelf;
            base.Awake();
        }

        public override void ResetFX()
        {
            var mygameObject = gameObject;
            // The active state is written only when it differs from the default.
            if (mygameObject.activeSelf != m_activeByDefault)
            {
                mygameObject.SetActive(m_activeByDefault);
            }

            base.ResetFX();
        }

        enum Action
        {
            /// <summary>
            /// First member, so a newly added component defaults to disabling on Play.
            /// </summary>
            DisableOnPlay,
            EnableOnPlay
        }
    }
}
