/*
 * Runs the frontend menu state. On activation it clears any pending error and pause, resets
 * matchmaking and opens the frontend scene and matchmaking overlay. When there is a current page
 * other than MP_PressStart, it also starts frontend audio. It then tidies up leftover offline and
 * tutorial state. While Idle, it resolves a pending error by backing the menu to MP_PressStart or
 * MP_Home and clearing it. Once m_state is set to Fading through State, it waits for the fade and
 * level image, then closes the frontend UI and scene and switches to GameStateUnloadingFrontend.
 */
using System.Linq;
using Engine;
using UI;

public class GameStateFrontend
    : GameStateCommon
{
    public enum EState
    {
        Idle,
        Fading
    }

    private EState m_state = EState.Idle;
    public EState State
    {
        get { return m_state; }
        set { m_state = value; }
    }

    /// <summary>
    /// Set by each construction, so Instance returns the most recently constructed frontend state,
    /// or null before any exists.
    /// </summary>
    private static GameStateFrontend s_instance = null;
    public GameStateFrontend()
    {
        s_instance = this;
    }
    public static GameStateFrontend Instance()
    {
        return s_instance;
    }

    //

    public override bool InFrontend()
    {
        return true;
    }

    public override string GetName()
    {
        return "GameStateFrontend";
    }

    public override string GetUpdateState()
    {
        return m_state.ToString();
    }

    //

    public override void OnStartActivating(GameState previousState)
    {
        base.OnStartActivating(previousState);

        GameStateManager.Instance().ErrorClear();
        GameStateManager.RequiresPause = false;

        LevelLoadingContext.Instance().LoadNext = false;

        UiMatchmaking.Instance().Reset();

        Engine.UI.FrontendWorldSceneSystem.Instance().OpenSceneBasedOnCurrentLevel();

        Engine.UI.MenuPage page = Engine.UI.MenuSystem.Instance().GetCurrentPage();
        // With no current page, neither the camera nor the frontend music and flow are started
        // here.
        if (page)
        {
            page.SetCamera(true);

            // Start the regular fe music and flow (Start Screen has its own, custom sound cues)
            if(!(page is MP_PressStart))
            {
                Engine.Audio.AudioSystem.Instance().m_musicManager.StartMusic(Engine.Audio.MusicType.FrontEnd, false);
                Engine.Audio.AudioSystem.Instance().m_flowManager.StartFlow(Engine.Audio.FlowType.FrontEnd);
            }
        }

        Engine.UI.OverlaySystem.Instance().Open(OP_Matchmaking.c_pageId, null);

        Player.FrontendLobbyGroup.SendStatus(Player.FrontendLobbyGroup.LobbyStatus.Idle);

        // If we came from the GameState where we where in the process of changing to offline, then make sure we actually got there 
        if (UiServer.Instance().StatusChangedToOffline)
        {
            UiServer.Instance().OnConnectionStatusChanged(OnlineStatus.StatusType.Offline);
        }
        // Reset unconditionally so the offline transition is completed at most once;
        // GameStateLevel sets this flag when the connection drops after the race is finished.
        UiServer.Instance().StatusChangedToOffline = false;

        // If we come out of a Tutorial (be it due to quit, invite, or win), then ensure we are removed from the game lobby
        if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
        {
            Player.GameLobbyGroup gameLobby = Player.PersonaManager.Instance().GameLobby;
            if (gameLobby.IsOpen)
            {
                gameLobby.CloseLobby();
            }
            if (gameLobby.IsActive)
            {
                gameLobby.ShutdownLobby(null);
            }
            // and return to Quickmatch mode for the frontend
            LevelLoadingContext.Instance().LobbyType = Gameplay.ELobbyType.Quick;
        }


    }
    public override void OnStartDeactivating(GameState nextState)
    {
        // The Loading status is sent before base deactivation, mirroring the Idle status sent on
        // activation.
        Player.FrontendLobbyGroup.SendStatus(Player.FrontendLobbyGroup.LobbyStatus.Loading);

        base.OnStartDeactivating(nextState);

        Engine.UI.OverlaySystem.Instance().Close(OP_Matchmaking.c_pageId, null, false);
    }

    public override void UpdateActive()
    {
        switch(m_state)
        {
            case EState.Idle:

                // Only Critical, Recoverable and Invite are acted on; other error ids fall through
                // untouched. If the target page is neither current nor in the menu history, the
                // error stays set and the check repeats each frame.
                switch (GameStateManager.Instance().ErrorId)
                {
                case GameStateManager.Error.Critical:
                        // Example: with history Boot, PressStart, Home and Home showing, a
                        // Critical error backs the menu to MP_PressStart, cancels matchmaking if
                        // it is running, then clears the error; GameStateLevel seeds that history
                        // for Quick, Ranked and Event lobbies.
                        if(Engine.UI.MenuSystem.Instance().GetCurrentPageId() != MP_PressStart.c_pageId && Engine.UI.MenuSystem.Instance().GetPageIsInHistory(MP_PressStart.c_pageId))
                        {
                            Engine.UI.MenuSystem.Instance().Back(MP_PressStart.c_pageId, false);
                    
                            // If this was a Matchmaking error, cancel matchmaking
                            if(UI.UiMatchmaking.Instance().GetCurrentMMState() == UI.UiMatchmaking.EMatchmakingStates.eRunning)
                            {
                                UiMatchmaking.Instance().TriggerMatchmakingCancel(null,true);
                            }

                            GameStateManager.Instance().ErrorClear();
                        }    
                        else if(Engine.UI.MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId)
                        {
                            // If this was a Matchmaking error, cancel matchmaking
                            if(UI.UiMatchmaking.Instance().GetCurrentMMState() == UI.UiMatchmaking.EMatchmakingStates.eRunning)
                            {
                                UiMatchmaking.Instance().TriggerMatchmakingCancel(null,true);
                            }

                            GameStateManager.Instance().ErrorClear();
                        }
                    break;
                    
                case Engine.GameStateManager.Error.Recoverable:
                case Engine.GameStateManager.Error.Invite:
                        // Recoverable and Invite errors follow the same pattern as Critical but
                        // return only to MP_Home and leave matchmaking alone.
                        if(Engine.UI.MenuSystem.Instance().GetCurrentPageId() != MP_Home.c_pageId && Engine.UI.MenuSystem.Instance().GetPageIsInHistory(MP_Home.c_pageId))
                        {
                            Engine.UI.MenuSystem.Instance().Back(MP_Home.c_pageId, false);
                            GameStateManager.Instance().ErrorClear();
                        }
                        else if(Engine.UI.MenuSystem.Instance().GetCurrentPageId() == MP_Home.c_pageId)
                        {
                            GameStateManager.Instance().ErrorClear();
                        }
                    break;

                }

                break;

            // Fade to unload frontend
            case EState.Fading:

                // Nothing in this class sets Fading; it is entered through the State setter, and
                // the step then waits until the UI fade is fully on and the next level's image is
                // loaded.
                bool bReady = true;

                bReady &= Engine.UI.EngineUiModule.Instance().IsUIFadeFullyOn();
                bReady &= LevelLoadingContext.Instance().GetLevelImageLoaded();

                if (bReady)
                {
                    // Clear popups
                    Engine.UI.PopupSystem.Instance().TriggerCloseOnTransitionToGame();

                    // Close overlay pages
                    CloseOverlayPages();
                    
                    // Close matchmaking overlay
                    Engine.UI.OverlaySystem.Instance().Close(OP_Matchmaking.c_pageId, null, true);

                    // Close player info overlay
                    Engine.UI.OverlaySystem.Instance().Close(OP_PlayerInfo.c_pageId, null, true);

                    // Open game loading page
                    Engine.UI.MenuSystem.Instance().Forward(MP_Loading.c_pageId, true);

                    // Unload scene systems
                    Engine.UI.FrontendWorldSceneSystem.Instance().CloseScene();

                    // Go to unload
                    GameState.TriggerStateChange<GameStateUnloadingFrontend>();
                    // Returning to Idle and zeroing s_loadingTimer leaves this instance ready for
                    // its next activation and lets a loading state that counts the timer, such as
                    // GameStateLoadingFrontend against its five-second minimum, start from zero.
                    m_state = EState.Idle;
                    s_loadingTimer = 0.0f;
                }

                break;
        }
    }
    /// <summary>
    /// Static so callers outside an active frontend state can close the same three overlays; each
    /// is closed with the same arguments the fade step uses.
    /// </summary>
    public static void CloseOverlayPages()
    {
        Engine.UI.OverlaySystem.Instance().Close(OP_AbilitiesHelp.c_pageId, null, true);
        Engine.UI.OverlaySystem.Instance().Close(OP_PlayerGroupCustomiseButtons.c_pageId, null, true);
        Engine.UI.OverlaySystem.Instance().Close(OP_DebugSettings.c_pageId, null, true);
    }

}
