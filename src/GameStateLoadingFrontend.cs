/*
 * Loads the frontend behind a loading screen. Activation suspends lobby keep-alives and starts
 * loading the frontend UI groups and audio banks. When not coming from boot, it also starts
 * loading audio and resumes any pending server flow or invite. UpdateActive waits in Loading until
 * s_loadingTimer reaches five seconds and the UI, audio and server work is done, then fades the UI
 * on and, once fully faded, switches to GameStateFrontend. On finishing deactivation it collects
 * garbage, resets the camera to single player, restores the frontend lobby's keep-alives and
 * switches a tutorial lobby type to Quick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UI;

public class GameStateLoadingFrontend
    : GameStateCommon
{
    public enum EState
    {
        Idle,
        Loading,
        Fading
    }

    private static GameStateLoadingFrontend s_instance = null;
    /// <summary>
    /// Stays Idle until OnStartActivating sets Loading, so UpdateActive does nothing before
    /// activation has started its loads.
    /// </summary>
    private EState m_state = EState.Idle;
    public GameStateLoadingFrontend()
    {
        s_instance = this;
    }
    public static GameStateLoadingFrontend Instance()
    {
        return s_instance;
    }

    //

    public override bool InLoading()
    {
        return true;
    }

    public override string GetName()
    {
        return "GameStateLoadingFrontend";
    }

    public override string GetUpdateState()
    {
        return m_state.ToString();
    }

    public override void OnStartActivating(GameState previousState)
    {
        Player.PersonaManager.Instance().GameLobby.SetKeepAlivesEnabled(false);
        Player.PersonaManager.Instance().FrontendLobby.SetKeepAlivesEnabled(false);

        Engine.UI.EngineUiModule.Instance().LoadGroups(Engine.UI.UiLoadingGroup.ELoadGroup.Frontend);

        Engine.Audio.AudioSystem.Instance().m_bankManager.RequestDynamicBankLoading();

        // Coming from boot skips the loading audio and the error and flow handling below.
        if (previousState != GameStateBoot.Instance())
        {
            Engine.Audio.AudioSystem.Instance().m_flowManager.StartFlow(Engine.Audio.FlowType.LoadingFrontEnd);
            Engine.Audio.AudioSystem.Instance().m_musicManager.StartMusic(Engine.Audio.MusicType.LoadingToFE, false);

            // If we are coming from an error handling 
            if (GameStateManager.Instance().ErrorId == GameStateManager.Error.Invite || GameStateManager.Instance().ErrorId == GameStateManager.Error.Recoverable || GameStateManager.Instance().ErrorId == GameStateManager.Error.Critical)
            {
                // Stop/shutdown skirmish lobby
                if (LevelLoadingContext.Instance().IsSkirmishActive())
                {
                    LevelLoadingContext.Instance().StopSkirmishLobby();
                }
            }

            // A pending server flow takes precedence: the invite branch below runs only when
            // FlowId is None. Example: FlowId GoOffline with an Invite error stops the skirmish
            // lobby above, then triggers going offline rather than the group start.
            if (GameStateManager.Instance().FlowId != UiServer.EFlow.None)
            {
                // Close the popup from the initial frontend errors
                Engine.UI.PopupSystem.Instance().Remove(Engine.EErrorId.AcceptingInvite);

                switch(GameStateManager.Instance().FlowId)
                {
                    case UiServer.EFlow.SilentCheck:
                        UI.UiServer.Instance().TriggerCheck(null, false);
                    break;

                    case UiServer.EFlow.FullLogin:
                        UI.UiServer.Instance().TriggerSignIn(null,false);
                    break;

                    case UiServer.EFlow.GoOffline:
                        UI.UiServer.Instance().TriggerGoOffline(null, false);
                    break;
                }                    
            }
            else if (GameStateManager.Instance().ErrorId == GameStateManager.Error.Invite)
            {
                // Close the popup from the initial frontend errors
                Engine.UI.PopupSystem.Instance().Remove(Engine.EErrorId.AcceptingInvite);
                UiServer.Instance().TriggerGroupStart();
            }
        }

        m_state = EState.Loading;
    }

    public override void OnFinishedDeactivating(GameState nextState)
    {
        System.GC.Collect();

        Engine.CameraManager.Instance().SetSplitScreenMode(Engine.SplitScreenMode.SinglePlayer);
        Engine.CameraManager.Instance().DisableBootCamera();

        // Keep-alives were disabled on activation; only the frontend lobby's are turned back on
        // here.
        Player.PersonaManager.Instance().FrontendLobby.SetKeepAlivesEnabled(true);
        Player.PersonaManager.Instance().FrontendLobby.RefreshLobbyMembers(Multiplayer.LobbyRefreshReason.AuthoritativeUpdate);

        // The same tutorial-to-Quick switch that GameStateFrontend performs on activation, done
        // here with a null check on the context.
        if(LevelLoadingContext.Instance() != null && LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
        {
            LevelLoadingContext.Instance().LobbyType = Gameplay.ELobbyType.Quick;
        }

        Engine.GameStateManager.Instance().TriggerToFrontend();
    }

    public override void UpdateCommon()
    {
        // s_loadingTimer is not reset in this class; GameStateFrontend and GameStateLevel zero it
        // before leaving, so it counts from that point.
        s_loadingTimer += UnityEngine.Time.deltaTime;
    }
    public override void UpdateActive()
    {
        switch(m_state)
        {
            case EState.Idle: break;

            // Fade to load the front end
            case EState.Loading:
                bool bReady = true;

                // Example: if the frontend groups finish loading after two seconds, the state
                // still waits until the timer reaches 5.0; the server busy checks apply only when
                // a local lead persona exists.
                bReady &= s_loadingTimer >= 5.0f;
                bReady &= Engine.UI.EngineUiModule.Instance().AreGroupsInLoadState(Engine.UI.UiLoadingGroup.ELoadGroup.Frontend, Engine.UI.UiLoadingGroup.ELoadState.eLoaded);
                bReady &= !Engine.Audio.AudioSystem.Instance().m_bankManager.isBusy();
                if(Player.PersonaManager.Instance().LocalLeadPersona != null)
                {
                    bReady &= (!UI.UiServer.Instance().IsBusy() && !UI.UiServer.Instance().IsGroupBusy());
                }
                    
                if(bReady)
                {
                    // Switching to Fading here means the audio transition and fade are triggered
                    // once; the Fading case then only polls the fade.
                    MP_Loading.TriggerTransitionOffAudio();
                    Engine.UI.EngineUiModule.Instance().TriggerUIFadeOn();
                    m_state = EState.Fading;
                }
                    
                break;

            case EState.Fading:
                if(Engine.UI.EngineUiModule.Instance().IsUIFadeFullyOn())
                {
                    GameState.TriggerStateChange<GameStateFrontend>();
                    m_state = EState.Idle;
                }
                
                break;
        }
    }
}
