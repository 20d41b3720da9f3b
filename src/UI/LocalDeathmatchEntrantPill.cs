/*
 * Shows one entrant's Deathmatch score badge, tinted with the entrant's colour, and animates score
 * gains. Each frame _Update compares the level flow's points with the score already counted. A
 * rise is held as a pending increment and played over the configured duration, while a fall is
 * applied at once on the next frame. The badge shows only for a valid entrant after
 * SetVisible(true), applied by scaling the root between zero and one when that changes.
 */
using Engine;
using Engine.UI;
using GameDesign;
using Gameplay;
using UnityEngine;


namespace UI
{
    public class LocalDeathmatchEntrantPill : UiControl
    {
        [System.Serializable]
        private class AnimationProperties
        {
            [SerializeField]
            private Animator    m_animator              = null;

            [SerializeField]
            private float       m_duration              = 0.0f;

            /// <summary>
            /// Animation progress above which the displayed number switches from the old score to
            /// the new one.
            /// </summary>
            [SerializeField]
            private float       m_scoreUpdateTween      = 0.5f;


            public Animator Animation { get { return m_animator; } }
            public float Duration { get { return m_duration; } }
            public float ScoreUpdateTween { get { return m_scoreUpdateTween; } }
        }


        private enum EAnimState
        {
            Off,
            On
        }


        [SerializeField]
        private RectTransform                   m_rootTransform             = null;

        [SerializeField]
        private AnimationProperties             m_scoreAnimProperties       = new AnimationProperties();

        [SerializeField]
        private UiText                          m_scoreText                 = null;

        [SerializeField]
        private UiText                          m_scoreIncrementText        = null;

        [SerializeField]
        private UiImageArray                    m_coloredComponents         = new Engine.UI.UiImageArray(3);


        /// <summary>
        /// Last number written to the score text. Starting at -1 forces the first write unless the
        /// displayed value is itself -1.
        /// </summary>
        private int                             m_scoreLastFrame            = -1;

        /// <summary>
        /// Score already counted as shown. The pending m_incrementValue is added to it when its
        /// animation ends, or straight away if negative.
        /// </summary>
        private int                             m_cachedScore               = 0;
        private GDEntrantObject                 m_entrant                   = null;

        private GDAnimationBehaviourProgressBar m_scoringAnimation          = null;
        private EAnimState                      m_animState                 = EAnimState.Off;
        private float                           m_animTimer                 = 0.0f;
        /// <summary>
        /// Difference between the level flow's points and m_cachedScore. It is set at the end of
        /// each update and consumed by the state machine on the next one.
        /// </summary>
        private int                             m_incrementValue            = 0;

        private bool                            m_visible                   = false;
        /// <summary>
        /// Visibility last applied to the root scale, so the scale is only written when visibility
        /// changes.
        /// </summary>
        private bool                            m_wasActive                 = false;
        
        
        
        public void SetVisible(bool visible)
        {
            m_visible = visible;
        }


        public void SetEntrant(GDEntrantObject entrant)
        {
            // Slight hack to get this to update once for the final state in the intro of Deathmatch
            m_wasActive = false;
            if (m_rootTransform != null)
            {
                m_rootTransform.localScale = Vector3.zero;
            }

            if (m_entrant != entrant)
            {
                m_entrant = entrant;
                if (m_entrant != null)
                {
                    Color color = m_entrant.Persona.GetColorFromGameModeProperties();
                    // Each image keeps its own alpha and takes the red, green and blue of the
                    // entrant colour.
                    for (int a = m_coloredComponents.Length, i = 0; i < a; ++i)
                    {
                        color.a = m_coloredComponents[i].color.a;
                        m_coloredComponents[i].color = color;
                    }

                    // Only a change of entrant resets the animation; passing the same entrant just
                    // hides the root again.
                    m_animState = EAnimState.Off;
                    m_animTimer = 0.0f;
                }
            }
        }


        public void OnPageOpened()
        {
            if (m_scoreAnimProperties.Animation != null)
            {
                m_scoringAnimation = m_scoreAnimProperties.Animation.GetBehaviour<GDAnimationBehaviourProgressBar>();
                if (m_scoringAnimation != null)
                {
                    m_scoringAnimation.Progress = 0.0f;
                }
            }
        }


        public override void _Update()
        {
            base._Update();

            bool active = false;

            if (m_entrant != null && m_entrant.IsValid)
            {
                active = m_visible;

                float scoreIncrementAnimPercentage = 0.0f;

                if (m_scoreAnimProperties.Animation != null && m_scoringAnimation == null)
                {
                    m_scoringAnimation = m_scoreAnimProperties.Animation.GetBehaviour<GDAnimationBehaviourProgressBar>();
                }

                switch (m_animState)
                {
                    case EAnimState.Off:
                    {
                        // Losses skip the animation and are applied at once.
                        if (m_incrementValue < 0)
                        {
                            m_cachedScore += m_incrementValue;
                            m_incrementValue = 0;
                        }
                        else if (m_incrementValue > 0)
                        {
                            m_animState = EAnimState.On;
                            m_animTimer = 0.0f;
                        }
                        break;
                    }

                    case EAnimState.On:
                    {
                        // The increment is re-derived every frame, so if the points fall back to
                        // or below the cached score during a gain, the change is applied now and
                        // the animation stops.
                        if (m_incrementValue <= 0)
                        {
                            m_cachedScore += m_incrementValue;
                            m_incrementValue = 0;
                            m_animState = EAnimState.Off;
                            m_animTimer = 0.0f;
                        }
                        else
                        {
                            m_animTimer += Time.deltaTime;
                            if (m_scoreIncrementText != null)
                            {
                                m_scoreIncrementText.text = m_incrementValue.ToString();
                            }

                            // Example: cached 5 and points 8 give an increment of 3. With a tween
                            // of 0.5, the badge shows 5 until the progress passes 0.5, then 8. At
                            // progress 1 the 3 is folded into the cached score.
                            scoreIncrementAnimPercentage = GenericUtils.Clamp(m_animTimer / m_scoreAnimProperties.Duration, 0.0f, 1.0f);

                            if (scoreIncrementAnimPercentage >= 1.0f)
                            {
                                m_animTimer = 0.0f;
                                m_animState = EAnimState.Off;
                                m_cachedScore += m_incrementValue;
                                m_incrementValue = 0;
                            }
                        }

                        break;
                    }

                    default:
                    {
                        break;
                    }
                }

                if (m_scoringAnimation != null)
                {
                    m_scoringAnimation.Progress = scoreIncrementAnimPercentage;
                }

                int score = 0;

                LevelFlow levelFlow = LevelFlow.Instance();
                // Points are read only after Init; until then the badge aims for zero.
                if (levelFlow != null && levelFlow.CurrentState > ELevelFlowState.Init)
                {
                    score = levelFlow.GetEntrantPoints(m_entrant);
                }

                if (m_cachedScore != score)
                {
                    // Recomputed every frame while a gain plays, so more points during the
                    // animation enlarge the same increment instead of starting a new one.
                    m_incrementValue = score - m_cachedScore;
                }

                // Outside a running gain the progress is 0, so the cached score is shown.
                int visualScoreToDisplay = scoreIncrementAnimPercentage > m_scoreAnimProperties.ScoreUpdateTween ? score : m_cachedScore;
                if (visualScoreToDisplay != m_scoreLastFrame)
                {
                    m_scoreText.text = visualScoreToDisplay.ToString();
                    m_scoreLastFrame = visualScoreToDisplay;
                }
            }

            // Lazy evaluation
            if (m_rootTransform != null && m_wasActive != active)
            {
                Vector3 scale = active ? Vector3.one : Vector3.zero;

                m_rootTransform.localScale = scale;
                m_wasActive = active;
            }
        }
    }
}
