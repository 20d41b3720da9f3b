/*
 * Drives the match clock on the HUD. Initialise reads the game mode, time limit and overtime
 * duration once. From VehicleSelection onward, each frame of _Update gets the time from
 * GetGameTimeRemaining and formats it with GetGameTimeText into a reused StringBuilder. Races
 * count elapsed time upward with hundredths, while other modes count down from the limit and show
 * nothing when there is no limit. The text takes the overtime colour while the level flow reports
 * overtime, and the image shows only while a clock is drawn. Initialise must run before _Update,
 * or the mode fields keep their defaults and the text stays empty.
 */
using System;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;
using Engine.UiCommon;

using Gameplay;

namespace UI
{
    public class TimeIndicator : UiControl
    {
        #region Class Constants

        /// <summary>
        /// Room for the formatted clock text, so the builder need not grow.
        /// </summary>
        private const int c_textCapacity = 64;

        #endregion
        #region Class Members

        [SerializeField]
        private UiText m_timeText;
        [SerializeField]
        private UiImage m_image;

        [SerializeField]
        private Color m_overtimeTextColor;
        private bool m_isRace;
        private float m_timeLimit;
        /// <summary>
        /// Last overtime state applied to the text colour; the colour is written only when
        /// LevelFlow.OvertimeActive differs from it.
        /// </summary>
        private bool m_overtimeActive;
        private float m_overtimeDuration;

        private StringBuilder m_textBuilder = new StringBuilder(c_textCapacity);

        private Color m_defaultColor = new Color();

        /// <summary>
        /// -1 truncates to -1, which no clamped remaining time can equal, so the first frame after
        /// Awake or Initialise always writes the text.
        /// </summary>
        private float m_timeRemainingLastFrame = -1f;

        /// <summary>
        /// Mirrors the image's active state so that _SetActive is called only on a change.
        /// </summary>
        private bool m_cachedImageActive = false;

        #endregion
        #region Public Functions

        public override void Awake()
        {
            base.Awake();

            m_overtimeActive = false;
            m_timeRemainingLastFrame = -1.0f;

            if (m_timeText != null)
            {
                // Kept so the colour can be restored when overtime ends.
                m_defaultColor = m_timeText.color;
            }
        }


        public void Initialise()
        {
            LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();
            m_isRace = (levelLoadingContext.GameMode == EGameMode.Race || levelLoadingContext.GameMode == EGameMode.TutorialRace);

            m_timeLimit = levelLoadingContext.TimeLimit;
            m_overtimeDuration = GameModeSpecificProperties.GetCurrentGameModeProperties().OvertimeDuration;

            m_timeRemainingLastFrame = -1.0f;

            if (m_image != null)
            {
                m_cachedImageActive = true;
                m_image._SetActive(true);
            }
        }

        public override void _Update()
        {
            base._Update();

            // Stays false, which hides the image, when there is no level flow, before
            // VehicleSelection, without a text, or without a limit outside races.
            bool imageActive = false;

            LevelFlow levelFlow = LevelFlow.Instance();
            if (levelFlow != null)
            {
                // Before VehicleSelection the text and image are left untouched except that the image is
                // hidden below.
                if (levelFlow.CurrentState >= ELevelFlowState.VehicleSelection)
                {
                    if (m_timeText != null)
                    {
                        // A non-race mode with a limit of zero or less has no clock, so its text
                        // is emptied.
                        if (m_timeLimit > 0 || m_isRace)
                        {
                            imageActive = true;

                            float timeRemaining = GetGameTimeRemaining(m_isRace, m_timeLimit, m_overtimeDuration);

                            bool updateTime = false;

                            // Races redraw every frame because the hundredths change. Other modes
                            // redraw only when the whole second changes: 59.9 and 59.2 both
                            // truncate to 59, so new text is written only on reaching 58.x. The
                            // minutes and seconds shown change only with the whole second anyway.
                            if(m_isRace || (int)timeRemaining != (int)m_timeRemainingLastFrame)
                            {
                                updateTime = true;
                                m_timeRemainingLastFrame = timeRemaining;
                            }

                            if(updateTime)
                            {
                                GetGameTimeText (timeRemaining, m_isRace, m_timeLimit, m_overtimeDuration, m_textBuilder);
                                m_timeText.text = m_textBuilder.ToString ();
                            }

                            bool isOvertimeCurrentlyActive = levelFlow.OvertimeActive;

                            // Colour is written only on a change of the overtime flag, not every
                            // frame.
                            if (m_overtimeActive != isOvertimeCurrentlyActive)
                            {
                                m_overtimeActive = isOvertimeCurrentlyActive;

                                if (isOvertimeCurrentlyActive)
                                {
                                    m_timeText.color = m_overtimeTextColor;
                                }
                                else
                                {
                                    m_timeText.color = m_defaultColor;
                                }
                            }
                        }
                        else
                        {
                            m_timeText.text = String.Empty;
                        }
                    }
                }
            }

            // Covers the hidden case too, so leaving the clock states hides the image once.
            if(m_image != null && m_cachedImageActive != imageActive)
            {
                m_cachedImageActive = imageActive;
                m_image._SetActive(imageActive);
            }

        }

        #endregion

        #region Static Public Functions

        /// <summary>
        /// Returns elapsed seconds in races or seconds left otherwise, clamped to zero. Before
        /// Intro the game time is zero; after Playing it stays frozen at the time spent in Playing.
        /// </summary>
        public static float GetGameTimeRemaining(bool isRace, float timeLimit, float overtimeDuration)
        {
            float remainingTime = 0;

            LevelFlow levelFlow = LevelFlow.Instance();

            if(levelFlow != null)
            {
                float gameTime = 0;
                
                ELevelFlowState currentState = levelFlow.CurrentState;
                if(currentState < ELevelFlowState.Intro)
                {
                    gameTime = 0;
                }
                else if(currentState == ELevelFlowState.Playing)
                {
                    gameTime = (float)levelFlow.CurrentStateTime;
                }
                else
                {
                    gameTime = (float)levelFlow.GetStateTime(ELevelFlowState.Playing);
                }

                if(isRace)
                {
                    // Max only clamps here; a race passes the elapsed Playing time through
                    // unchanged.
                    remainingTime = Mathf.Max(0.0f, gameTime);
                }
                else
                {
                    // Overtime extends the countdown. A limit of 180, overtime of 30 and 200
                    // seconds played leave 10; without overtime, 180 − 200 is clamped to 0.
                    float countdownTime = (levelFlow.OvertimeActive ? timeLimit + overtimeDuration : timeLimit);
                    remainingTime = Mathf.Max(0.0f, countdownTime - gameTime);
                }
            }

            return remainingTime;
        }

        /// <summary>
        /// Overload that first reads the remaining time from the level flow.
        /// </summary>
        public static void GetGameTimeText(bool isRace, float timeLimit, float overtimeDuration, StringBuilder stringBuilder)
        {
            float remainingTime = GetGameTimeRemaining(isRace, timeLimit, overtimeDuration);
            GetGameTimeText(remainingTime, isRace, timeLimit, overtimeDuration, stringBuilder);
        }

        public static void GetGameTimeText(float remainingTime, bool isRace, float timeLimit, float overtimeDuration, StringBuilder stringBuilder)
        {
            // Implementing this as a string is dog slow
            stringBuilder.Length = 0;
            // Example: 125.5 seconds gives minutes (int)(125.5/60) = 2 and seconds (int)5.5 = 5,
            // so "02:05"; {0:00} pads each field to at least two digits.
            stringBuilder.AppendFormatNoAlloc ("{0:00}:{1:00}", (int)(remainingTime / 60f), (int)(remainingTime % 60f));

            // Add an extra bit if race
            if(isRace)
            {
                // The race suffix is the fractional part in hundredths: 125.5 gives (int)(0.5*100)
                // = 50, making "02:05:50".
                stringBuilder.AppendFormatNoAlloc (":{0:00}", (int)((remainingTime - (int)remainingTime) * 100f));
            }
        }

        #endregion
    }
}
