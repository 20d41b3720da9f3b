/*
 * Drives the in-game page. It opens the HUD overlay unless entered from the pause page, and on
 * leaving closes that overlay and any open abilities help overlay. Each input tick it polls local
 * human lobby members for Start to open pause and, while the tutorial finish notification is
 * visible, for its prompt button to dismiss it. Each update it consumes the engine's pending-pause
 * flag during Intro or Playing and pushes the notification state held in TutorialFinishElements
 * into its widgets. Vehicle status changes toggle a respawn overlay in online battles, and a UI
 * action opens abilities help.
 */
using System;
using Engine;
using Engine.UI;
using Gameplay;
using GameDesign;
using Player;
using Tutorials;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MP_Game : MenuPage
    {
        /// <summary>
        /// Holds the tutorial notification widgets together with the state written from outside
        /// (Visible, loctags, PromptButton). MP_Game.GameUpdate reads that state each frame and
        /// applies it to the widgets.
        /// </summary>
        [Serializable]
        public class TutorialFinishElements
        {
            [SerializeField] private RectTransform m_rootTransform;
            [SerializeField] private UiText m_messageText;
            [SerializeField] private UiText m_promptText;
            [SerializeField] private UiImage m_promptIcon;

            private bool m_visible = false;
            /// <summary>
            /// Starts true so that the first SetActive(false), made in Initialise, actually applies
            /// the zero scale.
            /// </summary>
            private bool m_wasActive = true;

            private string m_messageLoctag = string.Empty;
            private string m_promptLoctag = string.Empty;

            /// <summary>
            /// BUTTON_MAX means no prompt: GameUpdate then clears the prompt text and hides the
            /// icon.
            /// </summary>
            private CommonGamePad.CommonButtons m_promptButton = CommonGamePad.CommonButtons.BUTTON_MAX;

            public UiText MessageText
            {
                get { return m_messageText; }
            }
            public UiText PromptText
            {
                get { return m_promptText; }
            }
            public UiImage PromptIcon
            {
                get { return m_promptIcon; }
            }

            public bool Visible
            {
                get { return m_visible; }
                set { m_visible = value; }
            }

            public string MessageLoctag
            {
                get { return m_messageLoctag; }
                set { m_messageLoctag = value; }
            }
            public string PromptLoctag
            {
                get { return m_promptLoctag; }
                set { m_promptLoctag = value; }
            }
            public CommonGamePad.CommonButtons PromptButton
            {
                get { return m_promptButton; }
                set { m_promptButton = value; }
            }

            /// <summary>
            /// Changes the scale only when the requested state differs from the last one applied.
            /// </summary>
            public void SetActive(bool active)
            {
                if (m_wasActive != active)
                {
                    m_wasActive = active;

                    // Using scale rather than camera layers because for mobile you need input to still be captured when hidden.
                    Vector3 scale = active == true ? Vector3.one : Vector3.zero;

                    m_rootTransform.localScale = scale;
                }
            }
        }

        [ShowInUiEditor] public TutorialFinishElements m_tutorialFinishElements = new TutorialFinishElements();

        public static readonly int c_pageId = HashUtils.HashString("MP_Game");

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Initialise()
        {
            base.Initialise();

            // The notification starts hidden.
            m_tutorialFinishElements.SetActive(false);
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // If we are opening from pause screen, dont want to attempt to open the hud overlay.
            if (originatorPage == null || originatorPage.GetPageId() != MP_Pause.c_pageId)
            {
                OverlaySystem.Instance().Open(OP_HUD.c_pageId, this);
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            OverlaySystem overlaySystem = OverlaySystem.Instance();

            // If we are closing to pause screen, dont want to attempt to close the hud overlay.
            if (causativePage.GetPageId() != MP_Pause.c_pageId)
            {
                overlaySystem.Close(OP_HUD.c_pageId, this, false);
            }

            if (overlaySystem.IsPageOpen(OP_AbilitiesHelp.c_pageId))
            {
                overlaySystem.Close(OP_AbilitiesHelp.c_pageId, this, false);
            }

            base.Close(causativePage, force);
        }

        public override void GameHandleInput(Persona persona)
        {
            // Visible is read once, so every member in this tick is checked against the same
            // value. Only local, non-NPC members are polled. Several members pressing Start in one
            // tick each call OnButtonPause, which forwards only while the pause page is off.
            base.GameHandleInput(persona);

            bool bWellFuckinah = m_tutorialFinishElements.Visible;
            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup lobbyGroup = personaManager.GameLobby;

            int numberOfMembers = lobbyGroup.MemberCount;
            for (int i = 0; i < numberOfMembers; ++i)
            {
                Persona member = lobbyGroup.GetMemberByArrayIndex(i);
                if(member.IsLocal && (!member.IsNPC))
                {
                    UiGamePad controller = member.InputCollector.UiGamePad;
                    if (controller._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_START_BUTTON))
                    {
                        EngineUiModule.Instance().CurrentPlayer = member;
                        OnButtonPause();
                    }
                    if (bWellFuckinah)
                    {
                        HandleTutorialInput(controller);
                    }
                }
            }
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            if (m_state == EState.eState_Off)
                return;

            if (m_state == EState.eState_On)
            {
                // The flag is cleared only when the pause is forwarded; in other level flow states
                // it stays set and is checked again on later updates.
                if (Engine.GameStateManager.RequiresPause == true)
                {
                    ELevelFlowState currentLevelFlowState = LevelFlow.Instance().CurrentState;
                    if (currentLevelFlowState == ELevelFlowState.Intro || currentLevelFlowState == ELevelFlowState.Playing)
                    {
                        EngineUiModule.Instance().CurrentPlayer = PersonaManager.Instance().LocalLeadPersona;

                        MenuSystem.Instance().Forward(MP_Pause.c_pageId, false);
                        Engine.GameStateManager.RequiresPause = false;
                    }
                }
            }

            if (m_tutorialFinishElements != null)
            {
                // Visible is applied as scale every frame; SetActive does nothing when the state
                // is unchanged.
                m_tutorialFinishElements.SetActive(m_tutorialFinishElements.Visible);
                if (m_tutorialFinishElements.Visible)
                {
                    bool isPromptValid = !(m_tutorialFinishElements.PromptButton == CommonGamePad.CommonButtons.BUTTON_MAX);
                    if (m_tutorialFinishElements.MessageText != null)
                    {
                        // The loctag strings are assigned to the texts as they stand.
                        m_tutorialFinishElements.MessageText.text = m_tutorialFinishElements.MessageLoctag;
                    }

                    if (m_tutorialFinishElements.PromptText != null)
                    {
                        string displayText = string.Empty;
                        if (isPromptValid)
                        {
                            displayText = m_tutorialFinishElements.PromptLoctag;
                        }
                        m_tutorialFinishElements.PromptText.text = displayText;
                    }

                    if (m_tutorialFinishElements.PromptIcon != null)
                    {
                        Sprite buttonIcon = null;
                        if (isPromptValid)
                        {
                            // If no icon data or sprite is found, the icon is still shown but with
                            // a null sprite.
                            UiKeyIconData tutorialButtonIcon = UiInputProperties.GetButtonIcon(null, m_tutorialFinishElements.PromptButton);
                            if (tutorialButtonIcon != null && tutorialButtonIcon.IconSprite != null)
                            {
                                buttonIcon = tutorialButtonIcon.IconSprite;
                            }
                        }

                        m_tutorialFinishElements.PromptIcon._SetActive(isPromptValid);
                        m_tutorialFinishElements.PromptIcon.sprite = buttonIcon;
                    }
                }
            }
        }

        private void HandleTutorialInput(UiGamePad playerController)
        {
            // Any polled player pressing the prompt button dismisses through the current tutorial
            // stage; a missing stage is only logged.
            if (playerController.GetButtonPressed(m_tutorialFinishElements.PromptButton))
            {
                TutorialStage currentStage = TutorialModule.Instance().GetCurrentTutorialStage();
                if (currentStage != null)
                {
                    currentStage.OnNotificationDismissed();
                }
                else
                {
                    Engine.DebugLog.LogError("UI error: current stage tutorial is null when trying to dismiss a notification.");
                }
            }
        }

        public void OnGamePauseStateChanged(bool pauseState)
        {
            // Only a change into pause acts, and only while this page is on or turning on.
            if (pauseState == true)
            {
                if (State == EState.eState_On || State == EState.eState_TransitionOn)
                {
                    MenuSystem.Instance().Forward(MP_Pause.c_pageId, false);
                }
            }
        }

        public void OnVehicleStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            // Opens the respawn overlay on destruction only when this page is on and the game is a
            // non-local Battle. Becoming Active closes it in any mode.
            if (newStatus == GDObjectStatus.Destroyed)
            {
                if (m_state == EState.eState_On && LevelLoadingContext.Instance().LobbyType != ELobbyType.Local && LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Battle)
                {
                    OverlaySystem.Instance().Open(OP_Respawn.c_pageId, this);
                }
            }
            else if (newStatus == GDObjectStatus.Active)
            {
                OverlaySystem.Instance().Close(OP_Respawn.c_pageId, this, false);
            }
        }

        public void OnButtonPause()
        {
            LevelFlow levelController = LevelFlow.Instance();
            // Pause is forwarded only during Intro or Playing and only while the pause page is
            // off, so repeated presses in one tick do not forward it twice.
            if (levelController.CurrentState == ELevelFlowState.Intro || levelController.CurrentState == ELevelFlowState.Playing)
            {
                UiPage pausePage = MenuSystem.Instance().GetPageById(MP_Pause.c_pageId);
                if (pausePage.State == EState.eState_Off)
                {
                    MenuSystem.Instance().Forward(MP_Pause.c_pageId, false);
                }
            }
        }

        [UiActionable]
        public void OnButtonAbilites()
        {
            OverlaySystem oSystem = OverlaySystem.Instance();
            LevelFlow levelController = LevelFlow.Instance();

            // Opens abilities help only in a non-local Battle during Playing, when the local lead
            // entrant has a vehicle and the overlay is not already open. It is opened with no
            // originator page, while Close closes it with this page.
            if (LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Battle)
            {
                if (LevelLoadingContext.Instance().LobbyType != ELobbyType.Local) // Battle is not usable in splitscreen
                {
                    if (levelController.CurrentState == ELevelFlowState.Playing)
                    {
                        GDEntrantObject entrant = EntrantSystem.Instance().LocalLeadEntrant;
                        if (entrant != null && entrant.Vehicle != null)
                        {
                            if (!oSystem.IsPageOpen(OP_AbilitiesHelp.c_pageId))
                            {
                                oSystem.Open(OP_AbilitiesHelp.c_pageId, null);
                            }
                        }
                    }
                }
            }
        }
    }
}
