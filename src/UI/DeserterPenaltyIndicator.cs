/*
 * Shows the deserter penalty countdown. Each update reads the remaining time from
 * DeserterTrackingSubsystem and refreshes the whole-second text only when its value changes. It
 * toggles the animator's Visible flag only when the penalty starts or ends.
 */
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class DeserterPenaltyIndicator : UiControl
    {
        private enum EState
        {
            Off,
            TransitionOn,
            On,
            TransitionOff
        }

        private static class AnimationParameters
        {
            public const string c_visible = "Visible";
        }

        [SerializeField]
        private Animator    m_animator = null;
        [SerializeField]
        private UiText      m_timerText = null;

        /// <summary>
        /// Last whole-second value written, so the text is only rebuilt when it changes.
        /// </summary>
        private int         m_cachedDisplayTime = 0;
        /// <summary>
        /// Non-zero while a penalty was running on the last update, which allows one more text
        /// update after the penalty expires.
        /// </summary>
        private float       m_cachedTimeRemaining = 0.0f;
        /// <summary>
        /// Starts true so that the first update without a penalty still sends Visible false.
        /// </summary>
        private bool        m_cachedAnimProperty = true;

        public override void _Update()
        {
            base._Update();

            GameDesign.DeserterTrackingSubsystem tracking = GameDesign.DeserterTrackingSubsystem.Instance();
            if (tracking != null)
            {
                float timeRemaining = tracking.GetTimeRemaining();
                bool penaltyApplied = timeRemaining > 0.0f;

                if (penaltyApplied || m_cachedTimeRemaining > 0.0f)
                {
                    m_cachedTimeRemaining = Mathf.Max(timeRemaining, 0.0f);

                    if (m_timerText != null)
                    {
                        // Adds one before truncating: 2.3 s left shows 3, 0.4 s shows 1, and -0.2
                        // s after expiry shows 0.
                        float displayTime = Mathf.Max(timeRemaining + 1.0f, 0.0f);
                        int nextDisplayTime = (int)displayTime;
                        if (nextDisplayTime != m_cachedDisplayTime)
                        {
                            m_timerText.text = nextDisplayTime.ToString();
                            m_cachedDisplayTime = nextDisplayTime;
                        }
                    }
                }

                if (m_animator != null && m_animator.isInitialized)
                {
                    if (penaltyApplied != m_cachedAnimProperty)
                    {
                        m_cachedAnimProperty = penaltyApplied;
                        m_animator.SetBool(AnimationParameters.c_visible, m_cachedAnimProperty);
                    }
                }
            }
        }
    }
}
