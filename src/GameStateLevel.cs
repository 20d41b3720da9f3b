/*
 * Runs an in-level game session from activation to teardown. Activation resets the finish flags,
 * initialises the level subsystem groups and hooks LevelFlow's entrant-finished event. For Quick,
 * Ranked and Event lobbies it also seeds the menu history, and activation completes once LevelFlow
 * is past its intro. While active, UpdateActive advances a results sequence of finish, victory and
 * results pages, watches for lost connections and invalid ranked games, and hands any pending
 * error to GameStateManager. Fading waits for the fade before switching to
 * GameStateUnloadingLevel. Pausing is reference counted through SetGamePaused, and deactivation
 * releases every pause, unhooks the event and destroys the subsystem groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Gameplay;
using UI;

public class GameStateLevel
    : GameStateCommon
{
    public enum EState
    {
        Idle,
        Fading
    }
    public enum EResults
    {
        Idle,
        Debug,
        Finish,
        Victory,
        Results,
    }

    public delegate void OnGamePauseStateChangedDelegate(bool paused);
    /// <summary>
    /// Raised only when the pause state actually flips, not on every SetGamePaused call.
    /// </summary>
    public event OnGamePauseStateChangedDelegate OnGamePauseStateChanged;
    public bool IsGamePaused
    {
        // True whenever the status is not Active, such as while activating, so the game reads as
        // paused there even with no requests.
        get { return CurrentStatus != GameState.Status.Active || m_pauseRequestCount > 0; }
    }
    /// <summary>
    /// Number of outstanding pause requests; each SetGamePaused(true) adds one and each
    /// SetGamePaused(false) removes one, never going below zero.
    /// </summary>
    private int m_pauseRequestCount = 0;

    private EState m_state = EState.Idle;
    public EState State
    {
        get { return m_state; }
        set { m_state = value; }
    }

    /// <summary>
    /// Position in the end-of-race sequence: Finish, then Victory, then Results, then back to Idle;
    /// Debug is set for debug lobbies and UpdateActive does nothing with it.
    /// </summary>
    private EResults m_results = EResults.Idle;
    public EResults Results
    {
        get { return m_results; }
    }
    /// <summary>
    /// Set true only by TriggerResults; while false, UpdateActive keeps running its connection and
    /// validity checks.
    /// </summary>
    private bool m_hasFinished = false;
    public bool HasFinished
    {
        get { return m_hasFinished; }
    }
    /// <summary>
    /// Not cleared on deactivation, so it can still be read after the level ends; it is reset when
    /// the state next activates.
    /// </summary>
    private bool m_quitDueToInvalidGame = false;
    public bool QuitDueToInvalidGame
    {
        get { return m_quitDueToInvalidGame; }
    }

    //

    public override bool InGame()
    {
        return true;
    }

    public override string GetName()
    {
        return "GameStateLevel";
    }

    public override string GetUpdateState()
    {
        return m_state.ToString();
    }

    //

    private static GameStateLevel s_instance = null;
    public GameStateLevel()
    {
        s_instance = this;
    }
    public static GameStateLevel Instance()
    {
        return s_instance;
    }

    //

    public override void OnStartActivating(GameState previousState)
    {
        // Reset here so nothing from a previous activation of this instance carries over.
        m_state = EState.Idle;
        m_results = EResults.Idle;
        m_hasFinished = false;
        m_quitDueToInvalidGame = false;

        // Now that all DLL's should have been activate, activate VerifyModules
        Steam.SteamModule.VerifyModules();

        // Make sure to throttle for the game
        Engine.Graphics.QualityManager.Instance().SetThrottleMode(Engine.Graphics.QualityManager.EThrottleMode.Playing);

        // If we came from the Gamestate where we where in the process of changing to offline, then make sure we actually got there 
        if (UiServer.Instance().StatusChangedToOffline)
        {
            UiServer.Instance().OnConnectionStatusChanged(OnlineStatus.StatusType.Offline);
        }
        UiServer.Instance().StatusChangedToOffline = false;

        // Setup player input effects
        Player.PersonaManager.Instance().SetupInputEffects();

        // Initialize the level subsystem group, and the networked level group when networking is active
        GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Level);

        // The NetworkedLevel group is created only when Unity's NetworkManager reports networking
        // active; deactivation destroys it regardless.
        if(UnityEngine.Networking.NetworkManager.singleton.isNetworkActive)
        {
            GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.NetworkedLevel);
        }

        // PlayingGame replaces the Loading status that GameStateFrontend sends when it
        // deactivates.
        Player.FrontendLobbyGroup.SendStatus(Player.FrontendLobbyGroup.LobbyStatus.PlayingGame);

        // Hook up events
        Gameplay.LevelFlow.Instance().OnEntrantFinished += OnEntrantFinish;
    }
    public override void OnFinishedActivating(GameState previousState)
    {
        switch (LevelLoadingContext.Instance().LobbyType)
        {
        case Gameplay.ELobbyType.Quick:
        case Gameplay.ELobbyType.Ranked:
        case Gameplay.ELobbyType.Event:
            {
                // For Quick, Ranked and Event lobbies the history is replaced with Boot,
                // PressStart and Home, which gives the frontend's error handling its MP_PressStart
                // and MP_Home pages to go back to; other lobby types keep the existing history.
                List<Engine.UI.MenuPageHistory> menuHistory = new List<Engine.UI.MenuPageHistory>();
                menuHistory.Add(new Engine.UI.MenuPageHistory(MP_Boot.c_pageId));
                menuHistory.Add(new Engine.UI.MenuPageHistory(MP_PressStart.c_pageId));
                menuHistory.Add(new Engine.UI.MenuPageHistory(MP_Home.c_pageId));
                Engine.UI.MenuSystem.Instance().SetMenuPageHistory(menuHistory);
            }
            break;
        }

        // The game page is forwarded after the history is set, so it sits on top of the seeded
        // pages.
        Engine.UI.MenuSystem.Instance().Forward(MP_Game.c_pageId, true);

        GameDesign.GDObjectRegistry.OnLevelStart();

        // The fade turns off only after the game page and the level start notification are in
        // place.
        Engine.UI.EngineUiModule.Instance().TriggerUIFadeOff();
    }
    public override void UpdateActivating(GameState previousState)
    {
        // LevelFlow may not exist yet, in which case activation keeps waiting; once its state is
        // past Intro, the state is marked as finished activating.
        if(Gameplay.LevelFlow.Instance() != null)
        {
            if(Gameplay.LevelFlow.Instance().CurrentState > Gameplay.ELevelFlowState.Intro)
            {
                HasFinishedActivating = true;
            }
        }
    }

    /// <summary>
    /// Every outstanding pause request is released here, so the count returns to zero.
    /// </summary>
    public override void OnStartDeactivating(GameState nextState)
    {
        // Reset game pause and audio flow
        while (m_pauseRequestCount > 0)
            SetGamePaused(false);

        // Remove events
        Gameplay.LevelFlow.Instance().OnEntrantFinished -= OnEntrantFinish;

        // Notify on level stop
        GameDesign.GDObjectRegistry.OnLevelStop();
        Player.PersonaManager.Instance().GameLobby.OnLevelStop();

        // Notify through network space if we should
        SendQuitMessage();

        // Disable network sync mode
        Engine.GameTime.Instance().SetNetworkSyncMode(Engine.GameTime.ENetSyncMode.Disabled);

        // If active, teardown the NetworkedLevel subsystem group
        GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.NetworkedLevel);

        // Remove level and streaming subsystems
        GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Level);
        GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.VehicleSpawning);

        // Close down networking
        GameSubsystemManager.Instance().StopNetworking();

        // Loading is reported as the level tears down, matching the status GameStateFrontend sends
        // when it deactivates.
        Player.FrontendLobbyGroup.SendStatus(Player.FrontendLobbyGroup.LobbyStatus.Loading);

        // Send PritaRel Stats
        OnlineServices.PritarelStats.SendPendingData();

        // Reset results
        m_results = EResults.Idle;
        m_hasFinished = false;
    }

    public override void OnFinishedDeactivating(GameState nextState)
    {
        base.OnFinishedDeactivating(nextState);

        // Switch throttling back to the frontend
        Engine.Graphics.QualityManager.Instance().SetThrottleMode(Engine.Graphics.QualityManager.EThrottleMode.FE);
    }

    public override void UpdateActive()
    {
        switch(m_state)
        {
                
            case EState.Idle:

                // Only one results step runs per frame, and each step waits for its page to be on
                // and ready before moving on, so the sequence advances over several frames.
                switch (m_results)
                {

                case EResults.Idle:

                    // Check if we've gotten disconnected from the game lobby   
                    Player.GameLobbyGroup pGameLobby = Player.PersonaManager.Instance().GameLobby;

                    // While no results are pending, an inactive game lobby ends the game with a
                    // network error.
                    if (!pGameLobby.IsActive)
                    {
                        UiServer.Instance().TriggerNetworkAutoQuitGame(UiServer.AutoQuitReason.eNetworkError);
                    }

                     break;

                case EResults.Debug: break;

                case EResults.Finish:
                    {
                        MP_Finish pageFinish = Engine.UI.MenuSystem.Instance().GetPageById(MP_Finish.c_pageId) as MP_Finish;
                        // Victory waits for level flow to reach the outro, so the finish
                        // page stays up until the race is winding down.
                        if (pageFinish != null && pageFinish.State == Engine.UI.UiPage.EState.eState_On && pageFinish.IsReady() && Gameplay.LevelFlow.Instance().CurrentState >= Gameplay.ELevelFlowState.Outro)
                        {
                            m_results = EResults.Victory;
                            Engine.UI.EngineUiModule.Instance().TriggerUIFadeOn();
                            Engine.UI.MenuSystem.Instance().Forward(MP_Victory.c_pageId, false);
                        }
                    }
                    break;

                case EResults.Victory:
                    {
                        // After the finish page, Victory moves on to Results only when its page is
                        // ready and ProgressionSystem reports the event complete; until then the
                        // victory page stays up.
                        MP_Victory pageVicotry = Engine.UI.MenuSystem.Instance().GetPageById(MP_Victory.c_pageId) as MP_Victory;
                        if (pageVicotry != null && pageVicotry.State == Engine.UI.UiPage.EState.eState_On && pageVicotry.IsReady() && Gameplay.Progression.ProgressionSystem.Instance().IsEventComplete)
                        {
                            m_results = EResults.Results;
                            Engine.UI.EngineUiModule.Instance().TriggerUIFadeOn();
                            Engine.UI.MenuSystem.Instance().Forward(MP_Results.c_pageId, false);
                        }
                    }
                    break;

                case EResults.Results:
                    {
                        MP_Results pageResults = Engine.UI.MenuSystem.Instance().GetPageById(MP_Results.c_pageId) as MP_Results;
                        if (pageResults != null && pageResults.State == Engine.UI.UiPage.EState.eState_On && pageResults.IsReady())
                        {
                            // Resetting to Idle before the trigger means a later frame does not
                            // call TriggerFromGame again from this step.
                            m_results = EResults.Idle;
                            Engine.GameStateManager.Instance().TriggerFromGame(Engine.GameStateManager.Error.Finished);
                        }
                    }
                    break;

                }

                // Only do timeouts etc before you've finished the race
                if (m_hasFinished == false)
                {

                    // Check if we've lost the online connection during an online game
                    if (Engine.GameStateManager.Instance().ErrorId == GameStateManager.Error.None && LevelLoadingContext.Instance().LobbyType != ELobbyType.Local && LevelLoadingContext.Instance().LobbyType != ELobbyType.Debug && LevelLoadingContext.Instance().LobbyType != ELobbyType.Tutorial)
                    {
                        // Only online lobby types are checked, and only while no error is pending;
                        // losing the online status before the finish raises a disconnect error on
                        // the game lobby.
                        if (UiServer.Instance().ConnectionStatus.Status != UI.OnlineStatus.StatusType.Online)
                        {
                            Player.GameLobbyGroup oGameLobby = Player.PersonaManager.Instance().GameLobby;
                            oGameLobby.TriggerError(UiServer.AutoQuitReason.eNetworkDisconnected);
                        }
                    }

                    // If the game's invalid, trigger an exit
                    if (Engine.GameStateManager.Instance().ErrorId == GameStateManager.Error.None && IsGameValid() == false)
                    {
                        // The invalid-game exit also records m_quitDueToInvalidGame for readers of
                        // QuitDueToInvalidGame.
                        Player.GameLobbyGroup oGameLobby = Player.PersonaManager.Instance().GameLobby;
                        oGameLobby.TriggerError(UiServer.AutoQuitReason.eInvalidGame);
                        m_quitDueToInvalidGame = true;
                    }

                }
                // If you have finished then set the state.
                else
                {
                    // After finishing, a dropped connection raises no error; it only sets
                    // StatusChangedToOffline, which the next OnStartActivating of this state or
                    // GameStateFrontend consumes by reporting the offline status.
                    if (Engine.GameStateManager.Instance().ErrorId == GameStateManager.Error.None && LevelLoadingContext.Instance().LobbyType != ELobbyType.Local && LevelLoadingContext.Instance().LobbyType != ELobbyType.Debug && LevelLoadingContext.Instance().LobbyType != ELobbyType.Tutorial)
                    {
                        if (UiServer.Instance().ConnectionStatus.Status != UI.OnlineStatus.StatusType.Online)
                        {
                            UiServer.Instance().StatusChangedToOffline = true;
                        }
                    }
                }


                // Trigger transitions due to game status
                switch (Engine.GameStateManager.Instance().ErrorId)
	                {
                        // Any pending Invite, Recoverable or Critical error, whether raised above
                        // or elsewhere, ends the level through TriggerFromGame with that same
                        // error id; other ids such as None are ignored.
                        case Engine.GameStateManager.Error.Invite:
                        case Engine.GameStateManager.Error.Recoverable:
                        case Engine.GameStateManager.Error.Critical:
                            {
                                // Make sure results are abandoned
                                LevelLoadingContext.Instance().LoadNext = false;

                                // if this was a tutorial complete it as failed
                                if(LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
                                {
                                    Tutorials.TutorialModule TutModule = Tutorials.TutorialModule.Instance();
                                    // A tutorial left through an error is marked complete only up
                                    // to the QuitOrContinue stage.
                                    if(TutModule.GetCurrentTutorialStageId() <= Tutorials.TutorialModule.ETutorialStage.QuitOrContinue )
                                    {
                                        Tutorials.TutorialModule.Instance().SetTutorialComplete();
                                    }   
                                }

                                // Because LoadNext is now false, a later Fading step waits only
                                // for the fade, not for a level image.
                                Engine.GameStateManager.Instance().TriggerFromGame(Engine.GameStateManager.Instance().ErrorId);

                                break;
                            }
                    }

                break;

            // Fade to unload level
            case EState.Fading:

                // The next level's image is only waited for when LoadNext is set; otherwise the
                // fade alone decides.
                bool bReady = true;

                bReady &= Engine.UI.EngineUiModule.Instance().IsUIFadeFullyOn();
                if(LevelLoadingContext.Instance().LoadNext)
                {
                    bReady &= LevelLoadingContext.Instance().GetLevelImageLoaded();
                }
                
                if(bReady)
                {

                    // Go to unload
                    GameState.TriggerStateChange<GameStateUnloadingLevel>();
                    Engine.UI.PopupSystem.Instance().TriggerCloseOnTransitionFromGame();

					// Close overlay pages
					Engine.UI.OverlaySystem.Instance().Close(OP_CarSelect.c_pageId, null, true);
                    Engine.UI.OverlaySystem.Instance().Close(OP_HUD.c_pageId, null, true);
					Engine.UI.OverlaySystem.Instance().Close(OP_AbilitiesHelp.c_pageId, null, true);
                    Engine.UI.OverlaySystem.Instance().Close(OP_Respawn.c_pageId, null, true);
                    Engine.UI.OverlaySystem.Instance().Close(OP_RespawnTimer.c_pageId, null, true);

                    // Close game loading page
                    Engine.UI.MenuSystem.Instance().Back(MP_Loading.c_pageId, true);

                    // Zeroing the shared loading timer before returning to Idle lets the following
                    // loading state count from zero.
                    s_loadingTimer = 0.0f;

                    m_state = EState.Idle;

                }

                break;
        }
    }



    public void SetGamePaused(bool paused, bool triggeredByNotification = false)
    {
        // Example: two SetGamePaused(true) calls give a count of 2 and only the first flips the
        // state. The first SetGamePaused(false) drops it to 1 with no effect, and the second to 0,
        // which resumes audio and raises the event. A false call with a count of zero changes
        // nothing.
        bool wasPaused = m_pauseRequestCount > 0;
        if(paused)
        {
            ++m_pauseRequestCount;
        }
        else if(wasPaused)
            --m_pauseRequestCount;
        bool isPaused = m_pauseRequestCount > 0;
        if(wasPaused != isPaused)
        {
            Gameplay.ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
            // Tutorial, Local and Debug lobbies count as offline: they also freeze Unity's time
            // scale and GameTime, while other lobby types only pause the audio flow.
            bool offlineMode = lobbyType == Gameplay.ELobbyType.Tutorial || lobbyType == Gameplay.ELobbyType.Local || lobbyType == Gameplay.ELobbyType.Debug;
            if(isPaused)
            {
                Engine.Audio.AudioSystem.Instance().m_flowManager.Pause(true, !offlineMode, triggeredByNotification);
                if(offlineMode)
                {
                    UnityEngine.Time.timeScale = 0.0f;
                    Engine.GameTime.Instance().SetPaused(true);
                }
            }
            else
            {
                Engine.Audio.AudioSystem.Instance().m_flowManager.Pause(false, !offlineMode, triggeredByNotification);
                if(offlineMode)
                {
                    UnityEngine.Time.timeScale = 1.0f;
                    Engine.GameTime.Instance().SetPaused(false);
                }
            }
            if(OnGamePauseStateChanged != null)
                OnGamePauseStateChanged(isPaused);
        }
    }

    public void OnEntrantFinish(GameDesign.GDEntrantObject entrant)
    {
        // Finishes are ignored outside the Active status, in tutorials and while the lap tool is
        // activated; otherwise the local lead entrant finishing always triggers the finish.
        if(CurrentStatus == GameState.Status.Active && LevelLoadingContext.Instance().LobbyType != ELobbyType.Tutorial && !LapToolModule.Instance().Activated)
        {
            if(entrant == EntrantSystem.Instance().LocalLeadEntrant)
            {
                TriggerFinish();
            }
            else
            {
                Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();
                // Another entrant finishing ends the race for the local player only once level
                // flow is past Finishing, in the outro.
                if(levelFlow.CurrentState > Gameplay.ELevelFlowState.Finishing)
                {
                    TriggerFinish();
                }
            }
        }
    }

    public void PromptQuit()
    {
        if(CurrentStatus == GameState.Status.Active)
        {
            // Set when some frontend lobby member other than the local lead persona is also in the
            // game lobby, matched by PlatformID; both loops stop as soon as one is found.
            bool requiresTransition = false;
            // check if we should warn against exit
            Player.FrontendLobbyGroup frontLobby = Player.PersonaManager.Instance().FrontendLobby;
            Player.GameLobbyGroup gameLobby = Player.PersonaManager.Instance().GameLobby;
            Player.Persona localPersona = Player.PersonaManager.Instance().LocalLeadPersona;
            // With one frontend lobby member or fewer the scan is skipped and requiresTransition
            // stays false.
            if(frontLobby.MemberCount > 1)
            {
                for(int i1 = 0, numMembers1 = frontLobby.MemberCount; i1 < numMembers1 && !requiresTransition; ++i1)
                {
                    for(int i2 = 0, numMembers2 = gameLobby.MemberCount; i2 < numMembers2 && !requiresTransition; ++i2)
                    {
                        if( frontLobby.GetMemberByArrayIndex(i1).PlatformID == gameLobby.GetMemberByArrayIndex(i2).PlatformID && frontLobby.GetMemberByArrayIndex(i1).PlatformID != localPersona.PlatformID )
                        {
                            requiresTransition = true;
                        }
                    }
                }
            }

            // Example: the local player and a friend are in the frontend lobby and both are in the
            // game lobby, so the friend's PlatformID matches. The leader or client quit popup is
            // then chosen by the frontend lobby's GroupState.
            if(requiresTransition)
            {
                if(frontLobby.GroupState == Multiplayer.GroupState.Leader)
                {
                    Engine.UI.PopupSystem.Trigger(Engine.UI.PopupSystem.Instance().QuitLeaderTrigger, null);
                }
                else
                {
                    Engine.UI.PopupSystem.Trigger(Engine.UI.PopupSystem.Instance().QuitClientTrigger, null);
                }
            }
            else
            {
                // Without shared party members, an unfinished competitive game warns of desertion,
                // while any other lobby type, or a finished game, gets the standard quit popup.
                if(!m_hasFinished)
                {
                    // Check if this is a competitive lobby
                    if(LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Quick || 
                        LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Ranked || 
                        LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Event)
                    {
                        // Game is not complete, so warn against desertion
                        Engine.UI.PopupSystem.Trigger(Engine.UI.PopupSystem.Instance().QuitDeserterTrigger, null);
                    }
                    else
                    {
                        // Otherwise, use the regular quit dialog
                        Engine.UI.PopupSystem.Trigger(Engine.UI.PopupSystem.Instance().QuitStdTrigger, null);
                    }
                }
                else
                {
                    // Game is complete, so exit without warning or delay
                    Engine.UI.PopupSystem.Trigger(Engine.UI.PopupSystem.Instance().QuitStdTrigger, null);
                }
            }
        }
    }

    /// <summary>
    /// Marks the race finished before TriggerFinish, so UpdateActive stops raising disconnect and
    /// invalid-game errors; OnEntrantFinish calls TriggerFinish without setting this flag.
    /// </summary>
    public void TriggerResults()
    {
        if(CurrentStatus == GameState.Status.Active)
        {
            m_hasFinished = true;
            TriggerFinish();
        }
    }

    /// <summary>
    /// Does nothing unless Active. The page guards stop a repeated call, for example from both
    /// TriggerResults and OnEntrantFinish, from forwarding the same page twice or resetting
    /// m_results.
    /// </summary>
    public void TriggerFinish()
    {
        if(CurrentStatus == GameState.Status.Active)
        {
            Engine.UI.PopupSystem.Instance().Remove(Engine.UI.PopupSystem.Instance().InactivityWarningTrigger, null);

            Engine.UI.OverlaySystem.Instance().Close(OP_AbilitiesHelp.c_pageId, null, false);
            Engine.UI.OverlaySystem.Instance().Close(OP_CarSelect.c_pageId, null, false);
            Engine.UI.OverlaySystem.Instance().Close(OP_HUD.c_pageId, null, true);

            LevelLoadingContext context = LevelLoadingContext.Instance();
            Gameplay.ELobbyType lobbyType = context.LobbyType;
            // Debug lobbies show MP_ResultsRace and park m_results at Debug, tutorials show
            // nothing, and every other lobby type shows MP_Finish and starts the Finish step that
            // UpdateActive advances.
            switch(lobbyType)
            {
                case Gameplay.ELobbyType.Debug:
                    if(!Engine.UI.MenuSystem.Instance().GetPageIsActiveOrNext(MP_ResultsRace.c_pageId))
                    {
                        m_results = EResults.Debug;
                        Engine.UI.MenuSystem.Instance().Forward(MP_ResultsRace.c_pageId, false);
                    }
                    break;
                case Gameplay.ELobbyType.Tutorial: break;
                default:
                    if(!Engine.UI.MenuSystem.Instance().GetPageIsActiveOrNext(MP_Finish.c_pageId))
                    {
                        m_results = EResults.Finish;
                        Engine.UI.MenuSystem.Instance().Forward(MP_Finish.c_pageId, false);
                    }
                    break;
            }
        }
    }

    /// <summary> 
    ///   Verifies that the current game is valid,
    ///   returns true if valid, false otherwise
    /// </summary>
    public bool IsGameValid()
    {
        bool bGameValid = true;

        // Check ranked case
        if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Ranked)
        {        
            // Get main game lobby
            Player.GameLobbyGroup oGameLobby = Player.PersonaManager.Instance().GameLobby;

            // If there is no game, exit early
            if (oGameLobby == null || oGameLobby.IsActive == false)
            {
                // Only Ranked lobbies are checked; every other lobby type, and a ranked game with
                // no active lobby, counts as valid.
                bGameValid = true;
            }
            // If there is only one member in the game, it is invalid
            else if (oGameLobby.MemberCount == 1)
            {
                bGameValid = false;
            }
            // Otherwise, tally up the members in the game
            else if(LevelLoadingContext.Instance().TeamsEnabled)
            {
                // Members without a persona or DAOLobby are not counted, and any team choice other
                // than TeamA counts toward nSoulTeamCount. Example: three members all on TeamA
                // give counts 3 and 0, so the game is invalid. Ranked games without teams and with
                // two or more members stay valid.
                int nBladeTeamCount = 0;
                int nSoulTeamCount = 0;

                for (int i = 0, c = oGameLobby.MemberCount; i < c; ++i)
                {
                    Player.Persona oPersonaCur = oGameLobby.GetMemberByArrayIndex(i);
                    if (oPersonaCur != null)
                    {
                        Player.DAOLobby pDAOLobby = oPersonaCur.GetDAO<Player.DAOLobby>();
                        if (pDAOLobby != null)
                        {
                            if (pDAOLobby.TeamChoice == Gameplay.TeamManager.TeamID.TeamA)
                            {
                                ++nBladeTeamCount;
                            }
                            else
                            {
                                ++nSoulTeamCount;
                            }
                        }
                    }
                }

                // Invalid if any team has zero members
                if (nBladeTeamCount == 0 || nSoulTeamCount == 0)
                {
                    bGameValid = false;
                }
            }
        }


        return bGameValid;
    }
}
