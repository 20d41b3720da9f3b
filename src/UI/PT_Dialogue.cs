/*
 * Dialogue popup trigger holding a title, body, three option texts and three option actions, plus
 * a set of handlers marked [UiActionable]. The handlers act on whichever singleton or page is
 * current. They quit or restart the game, launch or cancel the tutorial, accept or cancel video
 * changes, buy an unlock from the garage, and move on or quit after skirmish results. Page-bound
 * handlers first check that the expected page is current and, where tested, not switched off;
 * otherwise they do nothing.
 */
using System.Collections.Generic;
using Engine.UI;
using UnityEngine;
using UI;

namespace UI
{
    public class PT_Dialogue :  PopupTrigger
    {
        #region Public Properties
        public string TitleText
        {
            get { return m_titleText; }
            set { m_titleText = value; }
        }

        public string BodyText
        {
            get { return m_bodyText; }
            set { m_bodyText = value; }
        }

        public string Option1Text
        {
            get { return m_option1Text; }
            set { m_option1Text = value; }
        }

        public string Option2Text
        {
            get { return m_option2Text; }
            set { m_option2Text = value; }
        }

        public string Option3Text
        {
            get { return m_option3Text; }
            set { m_option3Text = value; }
        }

        public UiAction OnOption1Event
        {
            get { return m_onOption1Event; }
            set { m_onOption1Event = value; }
        }

        public UiAction OnOption2Event
        {
            get { return m_onOption2Event; }
            set { m_onOption2Event = value; }
        }

        public UiAction OnOption3Event
        {
            get { return m_onOption3Event; }
            set { m_onOption3Event = value; }
        }
        #endregion //Public Properties

        #region Actionable Methods - Dialogue Options

        [UiActionable]
        public virtual void OnQuitGame()
        {
            // In the tutorial lobby the tutorial is marked complete instead of quitting; outside
            // the tutorial and outside a game nothing happens.
            if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
            {
                Tutorials.TutorialModule.Instance().SetTutorialComplete();
            }
            else if (Engine.GameStateManager.Instance().InGame)
            {
                LevelLoadingContext.Instance().LoadNext = false;
                Engine.GameStateManager.Instance().TriggerFromGame(Engine.GameStateManager.Error.Quit);
            }

        }

        [UiActionable]
        public virtual void OnRestartGame()
        {
            // Backs out to MP_Game when a different page is current, before the level flow
            // restarts.
            if (Engine.UI.MenuSystem.Instance().GetCurrentPageId() != MP_Game.c_pageId)
            {
                Engine.UI.MenuSystem.Instance().Back(MP_Game.c_pageId, false);
            }

            Gameplay.LevelFlowSystem.Instance().RestartFlow();
        }

        [UiActionable]
        public virtual void OnQuitToDesktop()
        {
            // Application.Quit is ignored in the Unity editor, so this only ends a built player.
            Application.Quit();
        }

        [UiActionable]
        public virtual void OnTutorialTrigger()
        {
            Player.GameLobbyGroup lobbyGroup = Player.PersonaManager.Instance().GameLobby;
            // Activates and opens the game lobby only when needed, so with an active, open lobby
            // both steps are skipped.
            if (lobbyGroup.IsActive == false)
            {
                lobbyGroup.ActivateLobby(null);
            }
            if (lobbyGroup.IsOpen == false)
            {
                lobbyGroup.OpenLobby();
            }

            // The stage is set to RaceSetup before the tutorial race context is launched.
            Tutorials.TutorialModule.Instance().SetCurrentTutorialStageId(Tutorials.TutorialModule.ETutorialStage.RaceSetup);
            LevelLoadingContext.Instance().LaunchTutorialRaceContext();


            // Ensure the player doesn't get this popup again, and save these flags...
            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
            Player.DAOPlayerProgression progression = persona.GetDAO<Player.DAOPlayerProgression>();
            // TutorialComplete is set as soon as the tutorial launches, not when it finishes.
            progression.TutorialComplete = true;
            persona.TriggerCloudSave();
        }

        //Could be used for canceling at any point. Not just at the start
        [UiActionable]
        public virtual void OnTutorialCancel()
        {
            // Also marks the tutorial complete and saves, so cancelling counts the same as
            // launching for this flag.
            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
            Player.DAOPlayerProgression progression = persona.GetDAO<Player.DAOPlayerProgression>();
            progression.TutorialComplete = true;
            persona.TriggerCloudSave();

            PopupSystem.Instance().Remove();
            PopupSystem.Trigger(PopupSystem.Instance().TutorialCancelTrigger);
        }

        [UiActionable]
        public virtual void OnActionOne()
        {
            // Accepts the video settings only when MP_Settings_Video is the current page and not
            // in eState_Off; otherwise the option does nothing.
            MP_Settings_Video pageVideo = Engine.UI.MenuSystem.Instance().GetCurrentPage() as MP_Settings_Video;
            if (null != pageVideo && pageVideo.State != Engine.UI.UiPage.EState.eState_Off)
            {
                pageVideo.ChangesAccepted();
            }
        }
        [UiActionable]
        public virtual void OnActionTwo()
        {
            MP_Settings_Video pageVideo = Engine.UI.MenuSystem.Instance().GetCurrentPage() as MP_Settings_Video;
            if (null != pageVideo && pageVideo.State != Engine.UI.UiPage.EState.eState_Off)
            {
                pageVideo.ChangesCancelled();
            }
        }
        [UiActionable]
        public virtual void OnBuyItem()
        {
            // Buys the unlock stored on the current popup's data, and only while MP_Garage is the
            // current page; any null along the way ends the call silently.
            Engine.UI.PopupPage pPopup = Engine.UI.PopupSystem.Instance().Get();
            if (null != pPopup)
            {
                if (null != pPopup.Data)
                {
                    if (null != pPopup.Data.UnlockData)
                    {
                        Engine.UI.MenuSystem pMenu = Engine.UI.MenuSystem.Instance();
                        if (null != pMenu)
                        {
                            if (Engine.UI.MenuSystem.Instance().GetCurrentPageId() == MP_Garage.c_pageId)
                            {
                                // Looks the garage up by ID instead of using the current page
                                // object, after confirming the current page ID matches.
                                MP_Garage pGarage = pMenu.GetPageById(MP_Garage.c_pageId) as MP_Garage;
                                if (null != pGarage)
                                {
                                    pGarage.BuyUnlock(pPopup.Data.UnlockData);
                                }
                            }
                        }
                    }
                }
            }

        }

        [UiActionable]
        public virtual void SkirmishNextMatch()
        {
            // Forwards to the results page only if it is current and not off; SkirmishQuit uses
            // the same guard.
            MP_Results pPage = Engine.UI.MenuSystem.Instance().GetCurrentPage() as MP_Results;
            if (null != pPage && pPage.State != Engine.UI.UiPage.EState.eState_Off)
            {
                pPage.OnSkirmishNextMatch();
            }
        }

        [UiActionable]
        public virtual void SkirmishQuit()
        {
            MP_Results pPage = Engine.UI.MenuSystem.Instance().GetCurrentPage() as MP_Results;
            if (null != pPage && pPage.State != Engine.UI.UiPage.EState.eState_Off)
            {
                pPage.OnSkirmishQuit();
            }
        }

        #endregion //Actionable Methods - Dialogue Options

        #region Serialised Member Variables
        /// <summary>
        /// Serialized actions for the three options, exposed through the OnOption properties; none
        /// has a default.
        /// </summary>
        [SerializeField] private Engine.UI.UiAction m_onOption1Event;
        [SerializeField] private Engine.UI.UiAction m_onOption2Event;
        [SerializeField] private Engine.UI.UiAction m_onOption3Event;
        [SerializeField] private string m_titleText = string.Empty;
        [SerializeField] private string m_bodyText = string.Empty;
        [SerializeField] private string m_option1Text = string.Empty;
        [SerializeField] private string m_option2Text = string.Empty;
        [SerializeField] private string m_option3Text = string.Empty;
        #endregion //Serialised Member Variables
    }
}
