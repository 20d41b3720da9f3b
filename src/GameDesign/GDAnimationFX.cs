namespace GameDesign
{
    using UnityEngine;

    /// <summary>
    /// FX driven by switching Animator Parameters. Can also change animator state.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class GDAnimationFX : GDFX
    {
        [SerializeField]
        private bool m_setParameterOnStop;

        [SerializeField]
        private bool m_forceStateOnPlay;

        [SerializeField]
        private bool m_allowRestart;

        [SerializeField]
        private bool m_waitUntilFinished;

        [SerializeField]
        private float m_animationSpeed = 1.0f;

        [SerializeField]
        private bool m_setParameterOnPlay = true;

        [SerializeField]
        private GDAnimationParameter m_onPlayParameter = new GDAnimationParameter(true);

        [SerializeField]
        private GDAnimationParameter m_onStopParameter = new GDAnimationParameter(false);

        [SerializeField]
        private string m_playStateName = string.Empty;

        protected Animator m_animator;
        bool m_isPlaying;
        int m_playState;
        int m_defaultStateHash;

        /// <summary>
        /// Check to see if this animation is playing - also returns true if the animation is not in its default state
        /// </summary>
        public override bool IsPlaying
        {
            // Also true while the animator is still away from its default state after Stop, so
            // callers see the FX as busy until the state machine has returned.
            get { return m_isPlaying || !IsInDefaultState; }
        }

        /// <summary>
        /// Get the animator associated with this FX
        /// </summary>
        public Animator Animator
        {
            get { return m_animator; }
        }

        /// <summary>
        /// Determine wether the current animation is in its default state
        /// </summary>
        public bool IsInDefaultState
        {
            // With no animator cached yet (before Awake), the FX counts as being in its default
            // state.
            get { return m_animator != null ? m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == m_defaultStateHash : true; }
        }

        /// <summary>
        /// Determine wether we should wait until this FX has been stopped before doing certain other actions
        /// </summary>
        public bool WaitUntilFinished
        {
            get { return m_waitUntilFinished; }
        }

        /// <summary>
        /// Indicates whether this FX is a looping animation
        /// </summary>
        public override bool IsALoop
        {
            // Only an FX that sets a parameter on Stop can count as a loop, since without it
            // nothing ends the animation when it is stopped.
            get { return m_setParameterOnStop ? !AutoStop : false; }
        }

        /// <summary>
        /// Check whether this FX can be culled based on a distance check
        /// </summary>
        public override bool IsCullable
        {
            get { return false; }
        }

        /// <summary>
        /// Start the animation
        /// </summary>
        public override void Play()
        {
            base.Play();

            // A second Play while playing is ignored unless restart is allowed, so parameters and
            // forced states are not re-applied mid-animation.
            if (!m_isPlaying || m_allowRestart)
            {
                // Parameters set on an inactive object's animator have no effect, so the object is
                // activated first.
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }

                m_animator.speed = m_animationSpeed;

                if (m_setParameterOnPlay)
                {
                    m_onPlayParameter.Set(m_animator);
                }

                if (m_forceStateOnPlay)
                {
                    // Starts the state at normalised time 0 on layer 0, whatever the current
                    // transitions are.
                    m_animator.Play(m_playState, 0, 0.0f); // forcefully start the state if we're overriding the state
                }

                m_isPlaying = true;
            }
        }

        /// <summary>
        /// Stop the animation
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (m_isPlaying)
            {
                // The stop parameter is skipped when the object is inactive, but the playing flag
                // is still cleared.
                if (gameObject.activeSelf && m_setParameterOnStop)
                {
                    m_onStopParameter.Set(m_animator);
                }

                m_isPlaying = false;
            }
        }

        /// <summary>
        /// Trigger an animation parameter change
        /// </summary>
        /// <param name="parameter">The animation parameter to set</param>
        public override void SetAnimationParameter(GDAnimationParameter parameter)
        {
            parameter.Set(m_animator);
        }

        /// <summary>
        /// Cache required references and do initialisation. Base implementation is required.
        /// </summary>
        public override void Awake()
        {
            m_animator = GetComponent<Animator>();

            // The state current at Awake is recorded as the default state; Clear and
            // IsInDefaultState both depend on it.
            m_defaultStateHash = m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            // An empty state name still hashes to a value, so force-state-on-play needs a real
            // state name to be useful.
            m_playState = Animator.StringToHash(m_playStateName);

            base.Awake();
        }

        /// <summary>
        /// Clear the effect and reset it back to a default state
        /// </summary>
        public override void Clear()
        {
            Debug.Assert(m_animator != null, "Animator is null. Has Awake been called?");

            base.Clear();

            // Jumps straight back to the recorded default state at time 0 instead of blending.
            m_animator.Play(m_defaultStateHash, 0, 0.0f);
            m_isPlaying = false;
        }

        public override void ResetFX()
        {
            m_isPlaying = false;
            base.ResetFX();
        }
    }
}
