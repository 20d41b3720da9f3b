/*
 * Drives a start-sequence light animation from LevelFlow's countdown state. Each update sets
 * Animator booleans for the three lights, Go and Finished. A timer counts up while the state is
 * Go, and once it passes m_goTextDisplayDuration the countdown is marked finished. Updates then
 * stop until the flow returns to an earlier state or to the elimination countdown.
 * OnLevelFlowRestart and that re-entry both reset the animator to its default state.
 */
using Engine.UI;
using Gameplay;
using UnityEngine;

namespace UI
{
    public class CountdownClient : UiControl
    {
        private static class AnimationProperties
        {
            public const string c_animPropertyLightOne = "LightOne";
            public const string c_animPropertyLightTwo = "LightTwo";
            public const string c_animPropertyLightThree = "LightThree";
            public const string c_animPropertyGo = "Go";
            public const string c_animPropertyFinished = "Finished";
        }

        [ShowInUiEditor]
        public float m_goTextDisplayDuration = 1.0f;
        [ShowInUiEditor]
        public string m_animatorDefaultState = "Init";

        [ShowInUiEditor]
        public Animator m_stateAnimator;

        /// <summary>
        /// Seconds spent in the Go state. Any other state sets it back to zero.
        /// </summary>
        private float m_stateTimer = 0.0f;
        private bool m_finished = false;

        public void OnLevelFlowRestart()
        {
            m_finished = false;
            m_stateTimer = 0.0f;

            ResetAnimator();
        }

        public override void _Update()
        {
            base._Update();

            LevelFlow levelFlow = LevelFlow.Instance();
            if (levelFlow != null )
            {
                ELevelFlowState state = levelFlow.CurrentState;
                // Updates stop once the countdown has finished and the flow is at or past
                // Intro; the elimination countdown always restarts it.
                if ((state < ELevelFlowState.Intro) || (state == ELevelFlowState.EliminationCountdown) || (m_finished == false))
                {
                    // m_finished is only set here when a new countdown is starting, so the
                    // animator is rewound before the lights are set again.
                    if(m_finished)
                    {
                        ResetAnimator();
                        m_finished = false;
                    }

                    EStartSequenceLights countdownState = levelFlow.GetCountdownState();

                    switch (countdownState)
                    {
                        case EStartSequenceLights.Go:
                        {
                            // The check comes before the increment, so finishing takes one extra
                            // update. With a duration of 1.0 and 0.25 s frames, the timer reaches
                            // 1.0 after four Go frames and 1.25 after five, and the sixth sets
                            // m_finished.
                            if (m_stateTimer > m_goTextDisplayDuration)
                            {
                                m_finished = true;
                            }
                            else
                            {
                                m_stateTimer += Time.deltaTime;
                            }
                            break;
                        }
                        default:
                        {
                            m_stateTimer = 0.0f;
                            break;
                        }
                    }

                    //we do this out here because the sequence lets you miss some states if you update infrequently
                    //i.e. after it was set to 'go' and actually used to dispatch the event that the lobby sequence was done.
                    SetAnimationParameter(AnimationProperties.c_animPropertyLightOne, (countdownState >= EStartSequenceLights.Light1) && (m_finished == false));
                    // Only LightOne goes off once finished; the other lights and Go stay set, and
                    // Finished needs both Go and the finished flag. The >= tests keep a light on
                    // for any later state.
                    SetAnimationParameter(AnimationProperties.c_animPropertyLightTwo, (countdownState >= EStartSequenceLights.Light2));
                    SetAnimationParameter(AnimationProperties.c_animPropertyLightThree, (countdownState >= EStartSequenceLights.Light3));
                    SetAnimationParameter(AnimationProperties.c_animPropertyGo, (countdownState >= EStartSequenceLights.Go));
                    SetAnimationParameter(AnimationProperties.c_animPropertyFinished, (countdownState >= EStartSequenceLights.Go) && (m_finished));
                }
            }
        }

        /// <summary>
        /// we check m_stateAnimator here because Unity doesn't like setting animation properties 
        /// when the component doesn't exist
        /// </summary>
        private void SetAnimationParameter(string parameter, bool value)
        {
            if ((m_stateAnimator != null) && (m_stateAnimator.isInitialized))
            {
                m_stateAnimator.SetBool(parameter, value);
            }
        }

        private void ResetAnimator()
        {
            // Nothing happens without an initialized animator or a default state name. Update(0)
            // makes the Play take effect at once, before Rebind is called.
            if ((m_stateAnimator != null) && (m_stateAnimator.isInitialized) && (string.IsNullOrEmpty(m_animatorDefaultState) == false))
            {
                m_stateAnimator.Play(m_animatorDefaultState);
                m_stateAnimator.Update(0.0f);
                m_stateAnimator.Rebind();
            }
        }
    }
}
