/*
 * Drives the tutorial HUD on top of the base game-mode indicator. It switches the ability groups,
 * the standard race overlay and the wrong-way warning on or off from the tutorial game mode, the
 * level flow state and the current tutorial stage. It also slides a target panel, showing the
 * stage's message and score, in and out. Initilise and Shutdown set up and tear down the per-mode
 * elements. The OSD register calls route components to the ability group that matches the level
 * flow type. CustomUpdate runs an Off/TransitionOn/On/TransitionOff machine that adopts new stage
 * details only from Off, so a changed stage first retracts the old panel.
 */
using System.Text;
using Engine;
using Engine.UI;
using Gameplay;
using GameDesign;
using Tutorials;
using UnityEngine;


namespace UI
{
    public class GameModeIndicatorTutorial : GameModeIndicator
    {
        /// <summary>
        /// Number of multiplayer ability group slots. Initilise walks exactly this many, so the
        /// serialized array must keep at least this many entries.
        /// </summary>
        private const int c_maxEntrantCount = 4;                               

        [SerializeField]
        private TargetIndicator         m_targetIndicator       = null;

        [SerializeField]
        private NotificationSystem      m_tutorialMessages      = null;

        [SerializeField]
        private UiAbilityGroup      m_localAbilitiesGroup           = null;

        [SerializeField]
        private UiAbilityGroup      m_raceAbilityGroup              = null;

        [SerializeField]
        private GameModeIndicatorRace   m_standardRaceIndicatorRoot = null;

        [SerializeField]
        private WrongWayIndicator       m_initialWrongWayindicator  = null;


        [SerializeField]
        private UiAbilityGroupLocal[]   m_multiplayerAbilityGroups  = new UiAbilityGroupLocal[c_maxEntrantCount];


        /// <summary>
        /// Phases of the target panel, advanced by CustomUpdate. The panel object is activated on
        /// entering TransitionOn and switched off only when TransitionOff completes.
        /// </summary>
        private enum EState
        {
            Off,
            TransitionOn,
            On,
            TransitionOff
        }

        /// <summary>
        /// Inspector-assigned pieces of the target panel. m_animationDuration is the length of each
        /// slide in or out, measured in the same units as the frame delta that CustomUpdate adds to
        /// its timer.
        /// </summary>
        [System.Serializable]
        private class TargetIndicator
        {
            [SerializeField]
            private GameObject  m_root                  = null;

            [SerializeField]
            private Animator    m_animator              = null;

            [SerializeField]
            private UiText      m_messageText           = null;

            [SerializeField]
            private UiText      m_currentTarget           = null;

            [SerializeField]
            private UiImage     m_targetIcon            = null;

            [SerializeField]
            private float       m_animationDuration     = 0.5f;


            public GameObject Root { get { return m_root; } }
            public Animator StateAnimator { get { return m_animator; } }
            public UiText MessageText { get { return m_messageText; } }
            public UiText TargetText { get { return m_currentTarget; } }
            public UiImage TargetIcon { get { return m_targetIcon; } }
            public float AnimationDuration { get { return m_animationDuration; } }
        }


        /// <summary>
        /// Reused for the current/target score text, so each refresh clears and refills one builder
        /// instead of creating a new one.
        /// </summary>
        private StringBuilder                   m_targetTextBuilder     = new System.Text.StringBuilder(32);

        private EState                          m_animationState        = EState.Off;
        /// <summary>
        /// Time elapsed in the current transition. It is reset to zero on every state change except
        /// the TransitionOn to TransitionOff reversal, which mirrors it instead.
        /// </summary>
        private float                           m_animationstateTimer   = 0.0f;

        /// <summary>
        /// Progress-bar behaviour on the panel's animator, found lazily in CustomUpdate. While it
        /// is null the transition timing still runs, but no progress is written.
        /// </summary>
        private GDAnimationBehaviourProgressBar m_indicatorAnimation    = null;

        private TutorialModule                  m_tutorialModule        = null;
        /// <summary>
        /// Details the panel currently shows. They are only replaced while the machine is Off, and
        /// each frame they are compared against the stage's details to detect a change.
        /// </summary>
        private TutorialStage.OsdIndicatorDetails m_indicatorDetails    = null;


        public override void Initilise()
        {
            base.Initilise();

            EGameMode gameMode = LevelLoadingContext.Instance().GameMode;
            
            m_tutorialModule = TutorialModule.Instance();


            // Clearing the cached details and returning to Off makes the first CustomUpdate treat
            // any stage details as new and start a fresh slide-in.
            m_indicatorDetails = null;
            m_animationState = EState.Off;
            m_animationstateTimer = 0.0f;

            // Set up the per-gamemode ability elements 
            if (m_localAbilitiesGroup != null && gameMode == EGameMode.TutorialBattle)
            {
                m_localAbilitiesGroup._SetActive(true);
                m_localAbilitiesGroup.Initialise();
            }

            if (m_raceAbilityGroup != null && gameMode == EGameMode.TutorialRace)
            {
                m_raceAbilityGroup._SetActive(true);
                m_raceAbilityGroup.Initialise();
            }


            if (m_initialWrongWayindicator != null)
            {
                // Only the race tutorial starts with the wrong-way warning; CustomUpdate later
                // hides it from FirstLapComplete onward.
                m_initialWrongWayindicator._SetActive(gameMode == EGameMode.TutorialRace);
            }


            if (m_standardRaceIndicatorRoot != null)
            {
                m_standardRaceIndicatorRoot.Initilise();
            }



            if (m_tutorialMessages != null)
            {
                m_tutorialMessages._SetActive(true);
            }


            // Every assigned multiplayer ability slot is hidden here, and nothing in this class
            // shows them again.
            for (int a = 0; a < c_maxEntrantCount; ++a)
            {
                if (m_multiplayerAbilityGroups[a] != null)
                {
                    m_multiplayerAbilityGroups[a]._SetActive(false);
                }
            }
        }


        public override void Shutdown()
        {
            // Reads the game mode again and shuts down only the ability group that Initilise opens
            // for that mode.
            EGameMode gameMode = LevelLoadingContext.Instance().GameMode;


            if (m_raceAbilityGroup != null && gameMode == EGameMode.TutorialRace)
            {
                m_raceAbilityGroup.Shutdown();
                m_raceAbilityGroup._SetActive(false);
            }

            if (m_localAbilitiesGroup != null && gameMode == EGameMode.TutorialBattle)
            {
                m_localAbilitiesGroup.Shutdown();
                m_localAbilitiesGroup._SetActive(false);
            }

            if (m_standardRaceIndicatorRoot != null)
            {
                m_standardRaceIndicatorRoot.Shutdown();
            }


            // Base teardown runs after the derived elements, the reverse of Initilise, where the
            // base runs first.
            base.Shutdown();
        }


        public override void RegisterGDOsdComponent(GDOsdComponent component)
        {
            base.RegisterGDOsdComponent(component);

            // Here the ability group is chosen by the runtime type of the level flow, not by the
            // game mode. A flow of neither tutorial type passes the component only to the base.
            LevelFlow levelFlow = LevelFlow.Instance();

            if (m_localAbilitiesGroup != null && levelFlow is LevelFlowTutorialBattle)
            {
                m_localAbilitiesGroup.RegisterOsdComponent(component);
            }

            if (m_raceAbilityGroup != null && levelFlow is LevelFlowTutorialRace)
            {
                m_raceAbilityGroup.RegisterOsdComponent(component);
            }
        }


        public override void UnregisterGDOsdComponent(GDOsdComponent component)
        {
            // Uses the same type checks as RegisterGDOsdComponent. While the level flow is
            // unchanged, a component therefore leaves the group it was added to.
            base.UnregisterGDOsdComponent(component);

            LevelFlow levelFlow = LevelFlow.Instance();

            if (m_localAbilitiesGroup != null && levelFlow is LevelFlowTutorialBattle)
            {
                m_localAbilitiesGroup.UnregisterOsdComponent(component);
            }

            if (m_raceAbilityGroup != null && levelFlow is LevelFlowTutorialRace)
            {
                m_raceAbilityGroup.UnregisterOsdComponent(component);
            }
        }


        public override void OnGDEvent(ref GDEventData eventData)
        {
            // Events reach the tutorial messages only while that object's own active flag is set,
            // and before the base handles them.
            if (m_tutorialMessages != null && m_tutorialMessages.gameObject.activeSelf == true)
            {
                m_tutorialMessages.OnGDEvent(ref eventData);
            }

            base.OnGDEvent(ref eventData);
        }


        public override void CustomUpdate(UiTimeDelta timeDelta)
        {
            base.CustomUpdate(timeDelta);

            EGameMode gameMode = LevelLoadingContext.Instance().GameMode;

            // The stage comparisons below rely on the declared order of the ETutorialStage values.
            TutorialModule.ETutorialStage currentTutorialId = m_tutorialModule.GetCurrentTutorialStageId();

            LevelFlow currentLevelflow = LevelFlow.Instance();
            // The standard race overlay is only changed in Intro and Finishing; in other level
            // states it keeps whatever was last set.
            if (currentLevelflow != null  &&  currentLevelflow.CurrentState == ELevelFlowState.Intro)
            {
                // Example: in TutorialRace, at a stage ordered at or after FirstLapComplete, the
                // overlay shows during Intro; in TutorialBattle it stays hidden at any stage.
                bool showStandardRaceOverlay = gameMode == EGameMode.TutorialRace && currentTutorialId >= TutorialModule.ETutorialStage.FirstLapComplete;

                m_standardRaceIndicatorRoot._SetActive(showStandardRaceOverlay);
            }
            else if (currentLevelflow != null  &&  currentLevelflow.CurrentState == ELevelFlowState.Finishing)
            {
                // Finishing hides the overlay whatever the mode or stage.
                bool showStandardRaceOverlay = false;

                m_standardRaceIndicatorRoot._SetActive(showStandardRaceOverlay);
            }

            if (m_raceAbilityGroup != null)
            {
                // Battle tutorials never show the race group, and race tutorials consider it only
                // from RaceRestart onward.
                bool showAbilityUi = gameMode == EGameMode.TutorialRace && currentTutorialId >= TutorialModule.ETutorialStage.RaceRestart;
                if (showAbilityUi == true)
                {
                    TutorialStage currentStage = m_tutorialModule.GetCurrentTutorialStage();
                    TutorialStageWeaponTutorial weaponTutorialStage = currentStage as TutorialStageWeaponTutorial;
                    // Even past RaceRestart, the race abilities show only during a weapon stage
                    // whose message has fired.
                    showAbilityUi &= weaponTutorialStage != null && weaponTutorialStage.MessageTriggered;
                }

                m_raceAbilityGroup._SetActive(showAbilityUi);
            }


            if (m_initialWrongWayindicator != null)
            {
                // The wrong-way warning is only for early race stages; from FirstLapComplete the
                // standard overlay takes over.
                bool showUi = gameMode == EGameMode.TutorialRace && currentTutorialId < TutorialModule.ETutorialStage.FirstLapComplete;
                m_initialWrongWayindicator._SetActive(showUi);
            }


            // When there is no current stage, the panel keeps its details and any running
            // transition still advances below.
            TutorialStage currentTutorialStage  = m_tutorialModule.GetCurrentTutorialStage();
            if (currentTutorialStage != null)
            {
                TutorialStage.OsdIndicatorDetails details = currentTutorialStage.GetOsdIndicatorDetails();
                // A change of details is handled by state. Off adopts them; On and TransitionOn
                // start retracting; TransitionOff ignores them until it reaches Off, and the next
                // frame then adopts the newest details.
                if (m_indicatorDetails != details)
                {
                    switch (m_animationState)
                    {
                        case EState.Off:
                        {
                            // Adopting null here keeps the machine in Off, so a stage without
                            // details shows no panel.
                            m_indicatorDetails = details;

                            if (details != null)
                            {
                                m_animationState = EState.TransitionOn;
                                m_animationstateTimer = 0.0f;

                                if (m_indicatorAnimation != null)
                                {
                                    // Zeroed so the slide-in starts from the value its sine curve
                                    // begins at, not from whatever progress was left before.
                                    m_indicatorAnimation.Progress = 0.0f;
                                }

                                // Fills the panel from the details just cached, so this call must
                                // follow the assignment above.
                                InitialiseIndicator();
                            }

                            break;
                        }

                        case EState.On:
                        {
                            // The new details are not taken yet; they are picked up from Off once
                            // the retract finishes.
                            m_animationState = EState.TransitionOff;
                            m_animationstateTimer = 0.0f;
                            break;
                        }

                        case EState.TransitionOn:
                        {
                            m_animationState = EState.TransitionOff;

                            // Mirroring the timer reverses the slide without a jump. Example:
                            // duration 0.5 with 0.2 elapsed gives t = 0.4; the new timer 0.3 gives
                            // t = 0.6 in TransitionOff, whose curve uses 1 - 0.6 = 0.4, the same
                            // progress.
                            m_animationstateTimer = m_targetIndicator.AnimationDuration - m_animationstateTimer;
                            break;
                        }

                        default:
                        {
                            break;
                        }
                    }
                }
                else if (m_indicatorDetails != null)
                {
                    // Unchanged details only refresh the score text; the message and icon are set
                    // once, when the panel opens.
                    UpdateIndicator();
                }
            }

            // The behaviour is looked up only while this object is active in the hierarchy, and
            // the lookup is retried every frame until found. Once found, Off and On get their
            // resting progress here, while the transition states are set by the switch below in
            // the same frame.
            if (m_indicatorAnimation == null && gameObject.activeInHierarchy == true)
            {
                m_indicatorAnimation = m_targetIndicator.StateAnimator.GetBehaviour<GDAnimationBehaviourProgressBar>();
                if (m_indicatorAnimation != null)
                {
                    switch (m_animationState)
                    {
                        case EState.Off:
                        {
                            m_indicatorAnimation.Progress = 0.0f;
                            break;
                        }

                        case EState.On:
                        {
                            m_indicatorAnimation.Progress = 1.0f;
                            break;
                        }
                    }
                }
            }



            switch (m_animationState)
            {
                case EState.TransitionOn:
                {
                    // Advances by the unscaled frame delta.
                    m_animationstateTimer += timeDelta.m_unscaledDeltaTime;
                    float normalisedAnimationTime = GenericUtils.Clamp(m_animationstateTimer / m_targetIndicator.AnimationDuration, 0.0f, 1.0f);

                    if (m_indicatorAnimation != null)
                    {
                        // Sine ease-out: progress = sin(t * pi / 2), so t = 0.5 gives about 0.71
                        // and t = 1 gives 1.
                        float progress = Mathf.Sin(normalisedAnimationTime * Mathf.PI * 0.5f);
                        m_indicatorAnimation.Progress = progress;
                    }

                    // On completion the timer restarts at zero for the next transition.
                    if (normalisedAnimationTime >= 1.0f)
                    {
                        m_animationState = EState.On;
                        m_animationstateTimer = 0.0f;
                    }

                    break;
                }

                case EState.TransitionOff:
                {
                    m_animationstateTimer += timeDelta.m_unscaledDeltaTime;
                    float normalisedAnimationTime = GenericUtils.Clamp(m_animationstateTimer / m_targetIndicator.AnimationDuration, 0.0f, 1.0f);

                    if (m_indicatorAnimation != null)
                    {
                        // The same curve played backwards: t = 0 gives 1, t = 0.5 about 0.71, and
                        // t = 1 gives 0.
                        float progress = Mathf.Sin((1.0f - normalisedAnimationTime) * Mathf.PI * 0.5f);
                        m_indicatorAnimation.Progress = progress;
                    }

                    if (normalisedAnimationTime >= 1.0f)
                    {
                        // The panel object is deactivated only at the end of the retract, after
                        // its progress has reached zero.
                        ShutdownIndicator();

                        m_animationState = EState.Off;
                        m_animationstateTimer = 0.0f;
                    }
                    break;
                }

                default:
                {
                    break;
                }
            }
        }


        public override void Awake()
        {
            base.Awake();
        }


        /// <summary>
        /// Activates the panel and fills it from m_indicatorDetails, which must be non-null. Each
        /// text or image that is not assigned is skipped.
        /// </summary>
        private void InitialiseIndicator()
        {
            if (m_targetIndicator.Root.activeSelf != true)
            {
                m_targetIndicator.Root.SetActive(true);
            }

            if (m_targetIndicator.MessageText != null)
            {
                m_targetIndicator.MessageText.text = m_indicatorDetails.GetMessageLoctag();
            }

            if (m_targetIndicator.TargetText != null)
            {
                m_targetTextBuilder.Length = 0;
                // Writes the current and target scores as current/target; for example, 3 of 10
                // gives 3/10.
                StringBuilderExtensions.AppendFormatNoAlloc(m_targetTextBuilder, "{0}/{1}",
                                                            m_indicatorDetails.GetCurrentScore(), m_indicatorDetails.GetTargetScore());
                m_targetIndicator.TargetText.text = m_targetTextBuilder.ToString();
            }

            if (m_targetIndicator.TargetIcon != null)
            {
                Sprite iconImage = m_indicatorDetails.GetTargetIcon();
                // The icon image is hidden when the details supply no sprite.
                m_targetIndicator.TargetIcon._SetActive(iconImage != null);
                m_targetIndicator.TargetIcon.sprite = iconImage;
            }
        }


        /// <summary>
        /// Only deactivates the panel root. Its text and icon keep their last values until
        /// InitialiseIndicator overwrites them.
        /// </summary>
        private void ShutdownIndicator()
        {
            if (m_targetIndicator.Root.activeSelf == true)
            {
                m_targetIndicator.Root.SetActive(false);
            }
        }


        /// <summary>
        /// Per-frame refresh while the details are unchanged; it rewrites only the score text, in
        /// the same format InitialiseIndicator uses.
        /// </summary>
        private void UpdateIndicator()
        {
            if (m_targetIndicator.TargetText != null)
            {
                m_targetTextBuilder.Length = 0;
                StringBuilderExtensions.AppendFormatNoAlloc(m_targetTextBuilder, "{0}/{1}",
                                                            m_indicatorDetails.GetCurrentScore(), m_indicatorDetails.GetTargetScore());
                m_targetIndicator.TargetText.text = m_targetTextBuilder.ToString();
            }
        }


        /// <summary>
        /// The tutorial turns off the emote, kill and player-action feeds of the base indicator.
        /// </summary>
        protected override bool EmotesFeedEnabled()     { return false; }
        protected override bool KillFeedEnabled()       { return false; }
        protected override bool PlayerActionFeedEnabled() { return false; }
    }
}
