/*
 * Drives the online sign-in sequence and the frontend lobby group as two state machines, each
 * moved forward once per Update call. A login flow (full sign-in, silent check or go-offline)
 * passes through platform check, CDN environment, server status, platform token, online-services
 * login and group creation. Each step marks itself running and starts an async call; the callback
 * marks it complete only if that step is still current, and Update then starts the next step.
 * Failures land in the Error state and either show a popup with continue or retry, or go straight
 * offline for silent flows. Requests that arrive while busy wait in a single queued slot ranked by
 * EFlow order, and the group machine waits for the login flow before joining or creating a lobby.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace UI
{
  /// <summary>
  /// Reached through Instance(); the constructor overwrites the static, so the last UiServer
  /// constructed is the one returned.
  /// </summary>
  public class UiServer
  {
    /// <summary>
    /// Failure recorded by the current flow. None at completion means success; any other value
    /// makes _FlowComplete mark the session Offline and pass false to the completion callback.
    /// </summary>
    public enum EError
    {
      None = 0,
      Failed_PlatformSignIn,
      Failed_PlatformOffline,
      Failed_DownloadCdn,
      Failed_DownloadServerStatus,
      Failed_ServerDown,
      Failed_PlatfromTokenRetrieval,
      Failed_PlatformTokenCreate,
      Failed_OnlineServicesLogin,
      Failed_OnlineServicesCreate,
      Failed_GroupCreate
    }
    /// <summary>
    /// Reasons passed to TriggerNetworkAutoQuitGame, each mapped there to a popup and a game-state
    /// error.
    /// </summary>
    public enum AutoQuitReason
    {
      ePlayerDataCheckFail,
      eFEGroupLeadHasQuit,
      eGameHostHasQuit,
      eNetworkError,
      eNetworkDisconnected,
      eInvalidGame
    }
    /// <summary>
    /// The numeric order is a priority: None &lt; GoOffline &lt; SilentCheck &lt; FullLogin. A
    /// request arriving while busy is queued only if it ranks above the flow currently running.
    /// </summary>
    public enum EFlow
    {
      None = 0,
      GoOffline,
      SilentCheck,
      FullLogin,
    }
    /// <summary>
    /// Steps of a login flow. Update advances PlatformCheck, DownloadCdn, DownloadServerStatus,
    /// PlatformTokenRetrieval, OnlineServicesLogin and GroupCreate in that order, moving on only
    /// when a step has been marked complete with success. Update takes no action in Error or Idle.
    /// </summary>
    public enum EFlowState
    {
      Uninitialised = 0,
      PlatformCheck,
      DownloadCdn,
      DownloadServerStatus,
      PlatformTokenRetrieval,
      PlatformTokenCreate,
      OnlineServicesLogin,
      OnlineServicesCreate,
      GroupCreate,
      Error,
      Idle,
    }
    /// <summary>
    /// Update turns each request state (Join, Create, CreateOffline) into its in-progress state
    /// (Joining, Creating, CreatingOffline) as it calls ActivateLobby. OnGroupCreate returns the
    /// machine to Idle on success.
    /// </summary>
    public enum EFrontendGroupState
    {
      Idle = 0,
      Join,
      Joining,
      Create,
      Creating,
      CreateOffline,
      CreatingOffline,
    }

    /// <summary>
    /// Filled by a successful online-services login and cleared by TriggerReset or a failed login;
    /// the season and event getters return defaults while these are null.
    /// </summary>
    private OnlineServices.Contracts.LoginDetails m_loginDetails = null;
    private OnlineServices.Contracts.ConfigurationResult m_configurationResult = null;
    /// <summary>
    /// Stored by the token retrieval callback and checked for null or empty at the start of the
    /// online-services login step.
    /// </summary>
    private string m_platformToken = null;
    private Engine.ServerDateTime m_serverDateTime = null;

    /// <summary>
    /// Copied from the downloaded server status; decides whether the Pritarel login runs after the
    /// online-services login.
    /// </summary>
    private bool m_enablePritarel = false;

    /// <summary>
    /// Queue priority of the sign-in and group error popups, the same as the other network error
    /// popups.
    /// </summary>
    private const int c_errorPopupPriority = 100;

    private static UiServer m_instance = null;

    public UiServer()
    {
      m_instance = this;
    }
    /// <summary>
    /// Online only when a frontend lobby exists and is not in offline mode, and both the connection
    /// and session monitors report Online. With no frontend lobby, result stays true, so the
    /// negated value makes this return false.
    /// </summary>
    public bool IsOnline()
    {
      bool result = true;

      Player.FrontendLobbyGroup FrontendLobby = Player.PersonaManager.Instance().FrontendLobby;
      if (FrontendLobby != null)
      {
        result = FrontendLobby.OfflineMode;
      }
      
      return !result && ConnectionStatus.Status == OnlineStatus.StatusType.Online && SessionStatus.Status == OnlineStatus.StatusType.Online;
    }

    /// <summary>
    /// True from a successful online-services login until a reset or failed login clears the
    /// details.
    /// </summary>
    public bool HasConnectedToGameServer()
    {
      return (m_loginDetails != null);
    }

    public OnlineStatus ConnectionStatus
    { 
      get { return m_connectionStatus; }
    }

    public OnlineStatus SessionStatus
    {
      get { return m_sessionStatus; }
    }

    /// <summary>
    /// Set when the connection drops during loading so that later code can react; this class only
    /// sets it.
    /// </summary>
    public bool StatusChangedToOffline
    {
      get { return m_statusChangedToOffline; }
      set { m_statusChangedToOffline = value; }
    }

    /// <summary>
    /// Guards the connection-lost, session-lost and invalid-game popups so only one of them is
    /// shown; Update clears it whenever the connection monitor reports Online.
    /// </summary>
    public bool HasShownConnectionLostMessage
    {
      get { return m_hasShownConnectionLostMessage; }
      set { m_hasShownConnectionLostMessage = value; }
    }

    private OnlineStatus m_connectionStatus = null;
    private OnlineStatus m_sessionStatus = null;
    private bool m_hasShownConnectionLostMessage = false;

    private bool m_statusChangedToOffline = false;

    public EFlowState GetState() { return m_flowState; }

    /// <summary>
    /// Entering a state always marks it running and unsuccessful, so Update does not move on until
    /// SetStateComplete reports success for this same state.
    /// </summary>
    public void SetState(EFlowState state) { m_flowState = state; m_stateRunning = true; m_stateSuccess = false; }

    /// <summary>
    /// Ignored unless the given state is still current, so a late callback from an abandoned step
    /// cannot advance a newer one.
    /// </summary>
    public void SetStateComplete(EFlowState state, bool success) { if (m_flowState == state) { m_stateRunning = false; m_stateSuccess = success; } }
    public bool IsUninitailsed() { return (m_flowState == EFlowState.Uninitialised); }
    /// <summary>
    /// Error counts as busy, so after a failure non-forced triggers are queued or dropped until a
    /// popup button forces the next flow.
    /// </summary>
    public bool IsBusy() { return m_flowState != EFlowState.Idle && m_flowState != EFlowState.Uninitialised; }
    public EFlow GetFlowCurrent() { return m_flowCurrent; }
    public EFlow GetFlowQueue() { return m_flowQueue; }
    public EError GetError() { return m_error; }

    public void SetError(EError id) { m_error = id; }
    public EFrontendGroupState GetGroupState() { return m_groupState; }
    public bool IsGroupBusy() { return m_groupState != EFrontendGroupState.Idle; }
    public string GetGroupLobbyId() { return m_groupLobbyId; }
    /// <summary>
    /// Stops Update from starting a frontend group while the connection is lost. Set on a drop in
    /// frontend or loading; cleared by a successful group create or a finished flow.
    /// </summary>
    public bool GroupCreationBlock
    {
        get { return m_groupCreationBlock; }
        set { m_groupCreationBlock = value; }
    }

    //------------------------------------------------------------------------------------------------------------------------
    //- Login FLows
    //------------------------------------------------------------------------------------------------------------------------

    private EFlow m_flowCurrent = EFlow.None;
    /// <summary>
    /// One pending flow and its callback; Update starts it once neither the login flow nor the
    /// group is busy. A later accepted request overwrites both.
    /// </summary>
    private EFlow m_flowQueue = EFlow.None;
    private EFlowState m_flowState = EFlowState.Uninitialised;
    /// <summary>
    /// Invoked once by _FlowComplete with true only when no error was recorded, then cleared.
    /// </summary>
    private Engine.UiCommon.BoolCallback m_onCompleteCallback = null;
    private Engine.UiCommon.BoolCallback m_queueOnCompleteCallback = null;
    private EError m_error = EError.None;

    /// <summary>
    /// A silent flow skips error popups and goes offline directly; it also lets _FlowGroupCreate
    /// keep an already active lobby instead of recreating it.
    /// </summary>
    private bool m_runningSilentFlow = false;
    /// <summary>
    /// One-shot override, consumed by the next _FlowGroupCreate, that forces group creation even
    /// during a silent flow.
    /// </summary>
    private bool m_forceGroupCreateWhileRunningSilentFlow = false;
    /// <summary>
    /// Set only by TriggerStart; decides whether retry restarts through TriggerStart and whether
    /// cancel calls the press-start page's OnCancel.
    /// </summary>
    private bool m_isFromStart = false;
    /// <summary>
    /// Handshake between async callbacks and Update: a step has finished when running is false, and
    /// Update advances only if success is also true.
    /// </summary>
    private bool m_stateRunning = false;
    private bool m_stateSuccess = false;

    //-----------------------------------------------------------------------------
    //- FrontendGroup
    //-----------------------------------------------------------------------------

    private EFrontendGroupState m_groupState = EFrontendGroupState.Idle;
    /// <summary>
    /// Lobby the player believes they belong to. SetGroupLobbyId keeps only the first non-empty id;
    /// OnGroupCreate compares it with the new lobby to detect having been moved out of a group.
    /// </summary>
    private string m_groupLobbyId = null;
    private bool m_groupCreationBlock = false;
    /// <summary>
    /// Set when a group start is asked for while a login flow is busy; Update's idle group case
    /// starts the group once the flow is done.
    /// </summary>
    private bool m_requiresGroupCreate = false;

    //------------------------------------------------------------------------------------------------------------------------

    public bool IsSeasonActive()
    {
      bool isSeasonActive = false;

      if (null != m_loginDetails)
      {
        isSeasonActive = m_loginDetails.GameInfo.SeasonInfo.IsSeasonActive;
      }
      return isSeasonActive;
    }

    public int GetSeasonIdForDisplay()
    {
      if (null != m_loginDetails)
      {
        int displayOffset = m_loginDetails.GameInfo.SeasonInfo.DisplayOffset;
        int currentSeasonId = m_loginDetails.GameInfo.ScoreInfo.CurrentSeasonID;
        // Integer division halves the combined id, rounding up: season id 5 with offset 0 gives (5
        // + 0 + 1) / 2 = 3, and id 6 gives 7 / 2 = 3 as well. Returns 0 before login.
        return (currentSeasonId + displayOffset + 1) / 2;
      }
      else
      {
        return 0;
      }
    }

    public System.DateTime GetActiveSeasonEnd()
    {
      // new DateTime() is DateTime.MinValue, which is returned while no configuration has been
      // received.
      System.DateTime dateTime = new System.DateTime();

      if (null != m_configurationResult)
      {
        // The active season ends at the configuration's next inactive-season date;
        // GetInactiveSeasonEnd mirrors this with the next active-season date.
        dateTime = m_configurationResult.NextInactiveSeasonDate;
      }

      return dateTime;
    }

    public System.DateTime GetInactiveSeasonEnd()
    {
      System.DateTime dateTime = new System.DateTime();

      if (null != m_configurationResult)
      {
        dateTime = m_configurationResult.NextActiveSeasonDate;
      }

      return dateTime;
    }

    public bool IsEventActive()
    {
      if (null != m_configurationResult)
      {
        // An event id of 0 means no current event.
        return (m_configurationResult.CurrentEvent.CurrentEvent.EventID != 0);
      }
      return false;
    }

    public OnlineServices.Contracts.Event GetEventData()
    {
      if (null != m_configurationResult)
      {
        return m_configurationResult.CurrentEvent.CurrentEvent;
      }
      return null;
    }

    public System.DateTime GetNextEventStart()
    {
      System.DateTime dateTime = new System.DateTime();

      if (null != m_configurationResult)
      {
        dateTime = m_configurationResult.CurrentEvent.NextEvent;
      }

      return dateTime;
    }

    //In some specific corner cases we want to create the group during the silent check.
    //Currently this is used to host an MP group while watching a replay
    public void ForceGroupCreateWhileRunningSilentFlow()
    {
      m_forceGroupCreateWhileRunningSilentFlow = true;
    }

    public OnlineServices.Contracts.ConfigurationResult ConfigurationResult
    {
        get { return m_configurationResult; }
    }

    public OnlineServices.Contracts.LoginDetails LoginDetails
    { 
      get { return m_loginDetails; }
    }

    public Engine.ServerDateTime ServerDateTime
    {
      get { return m_serverDateTime; }
    }

    public static UiServer Instance()
    {
      return m_instance;
    }

    //------------------------------------------------------------------------------------------------------------------------

    public void Initialise()
    {
      // Must run before Update or Shutdown, both of which use the two monitors created here.
      m_serverDateTime = new Engine.ServerDateTime();

      // The connection monitor polls Steam through CheckConnectionStatus and reacts to changes in
      // OnConnectionStatusChanged. The session monitor, built with 30 × 60 = 1800 as its first
      // argument against 15 here, only runs a silent login check through CheckSessionStatus.
      m_connectionStatus = new OnlineStatus(15.0f, OnlineStatus.Type.Connection);
      m_connectionStatus.DoCheck += CheckConnectionStatus;
      m_connectionStatus.OnStatusChanged += OnConnectionStatusChanged;

      m_sessionStatus = new OnlineStatus(30.0f * 60.0f, OnlineStatus.Type.Session);
      m_sessionStatus.DoCheck += CheckSessionStatus;

      // Steam persona notices feed SetOnlineStatus, so the connection state can change without
      // waiting for the next poll.
      Steam.Persona_Steam steamPersona = Steam.SteamModule.Instance().PersonaInterface;
      if (steamPersona != null)
      {
        steamPersona.OnPersonDataRetrievedDelegate += OnPersonaStatusChanged;
      }
    }

    //------------------------------------------------------------------------------------------------------------------------

    public void Shutdown()
    {
      // Unsubscribes in reverse of Initialise; the monitors are set to null, so Initialise must
      // run again before the next Update.
      Steam.Persona_Steam steamPersona = Steam.SteamModule.Instance().PersonaInterface;
      if (steamPersona != null)
      {
        steamPersona.OnPersonDataRetrievedDelegate -= OnPersonaStatusChanged;
      }

      m_sessionStatus.DoCheck -= CheckSessionStatus;
      m_sessionStatus = null;

      m_connectionStatus.DoCheck -= CheckConnectionStatus;
      m_connectionStatus.OnStatusChanged -= OnConnectionStatusChanged;
      m_connectionStatus = null;
    }

    //------------------------------------------------------------------------------------------------------------------------

    public void Update()
    {
      if (m_connectionStatus.Status == OnlineStatus.StatusType.Online)
      {
        // Resetting the flag here lets the next drop show a fresh connection-lost popup.
        m_hasShownConnectionLostMessage = false;
      }

      // Monitoring only runs with a signed-in lead persona. The session check is further limited
      // to an idle frontend with the session already Online, so a session marked Offline stays
      // that way until some flow completes.
      if (null != Player.PersonaManager.Instance().LocalLeadPersona)
      {
        if (
          Engine.GameStateManager.Instance().InFrontend
          || Engine.GameStateManager.Instance().InGame
          )
        {
          m_connectionStatus.Update();
        }

        if (
          Engine.GameStateManager.Instance().InFrontend
          && !IsBusy()
          && !IsGroupBusy()
          && m_sessionStatus.Status == OnlineStatus.StatusType.Online
        )
        {
          m_sessionStatus.Update();
        }
      }

      // The queued flow starts before the state switch below, so its first step is processed in
      // this same frame. Its trigger runs non-forced, but the busy checks here have just passed.
      if (m_flowQueue != EFlow.None && !IsBusy() && !IsGroupBusy())
      {
        switch (m_flowQueue)
        {
          case EFlow.FullLogin: TriggerSignIn(m_queueOnCompleteCallback); break;
          case EFlow.SilentCheck: TriggerCheck(m_queueOnCompleteCallback); break;
          case EFlow.GoOffline: TriggerGoOffline(m_queueOnCompleteCallback); break;
        }
        m_flowQueue = EFlow.None;
        m_queueOnCompleteCallback = null;
      }

      // Each case advances only when the current step has finished successfully.
      // PlatformTokenRetrieval also waits for the lead persona's cloud data, since the login step
      // reads the season DAO from it.
      switch (m_flowState)
      {
        case EFlowState.Uninitialised:
          break;
        case EFlowState.PlatformCheck:
          {
            if (!m_stateRunning && m_stateSuccess)
            {
              _FlowDownloadCdn();
            }
            break;
          }
        case EFlowState.DownloadCdn:
          {
            if (!m_stateRunning && m_stateSuccess)
            {
              _FlowDownloadServerStatus();
            }
            break;
          }
        case EFlowState.DownloadServerStatus:
          {
            if (!m_stateRunning && m_stateSuccess)
            {
              _FlowPlatformTokenRetrieval();
            }
            break;
          }
        case EFlowState.PlatformTokenRetrieval:
          {
            if (!m_stateRunning && m_stateSuccess)
            {
              Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
              if ((null != persona) && persona.CloudLoaded)
              {
                _FlowOnlineServicesLogin();
              }
            }
            break;
          }
        case EFlowState.OnlineServicesLogin:
          {
            if (!m_stateRunning && m_stateSuccess)
            {
              _FlowGroupCreate();
            }
            break;
          }
        case EFlowState.PlatformTokenCreate:
          break;
        case EFlowState.OnlineServicesCreate:
          break;
        case EFlowState.GroupCreate:
          {
            if (!m_stateRunning && m_stateSuccess)
            {
              _FlowComplete();
            }
            break;
          }
        case EFlowState.Error:
          break;
        case EFlowState.Idle:
          break;
      }

      // Group machine, one transition per frame. Example: Join with no pending invite moves to
      // Create on this frame, to Creating with an ActivateLobby call on the next, then waits for
      // OnGroupCreate.
      switch (m_groupState)
      {
        case EFrontendGroupState.Idle:
        default:
          {
            // An idle group is restarted only in the frontend after a flow has run, with no flow
            // running or queued and creation not blocked. It then starts if a deferred start was
            // asked for or the player is in no group.
            if (
              Engine.GameStateManager.Instance().InFrontend
              && !IsUninitailsed()
              && !IsBusy()
              && !m_groupCreationBlock
              && m_flowQueue == EFlow.None
            )
            {
              if (m_requiresGroupCreate)
              {
                TriggerGroupStart();
              }
              else
              {
                Player.FrontendLobbyGroup FrontendLobby = Player.PersonaManager.Instance().FrontendLobby;
                if (FrontendLobby.GroupState == Multiplayer.GroupState.NotInGroup)
                {
                  TriggerGroupStart();
                }
              }
            }
            break;
          }
        case EFrontendGroupState.Join:
          {
            // Each request state shuts the old frontend lobby down before activating a new one.
            Player.PersonaManager.Instance().FrontendLobby.ShutdownLobby(null);
            // A pending invite id from BootConfig is joined; without one, the request falls
            // through to creating an online lobby.
            if (!string.IsNullOrEmpty(BootConfig.Instance.LobbyToJoin))
            {
              SetGroupState(EFrontendGroupState.Joining);
              Player.PersonaManager.Instance().FrontendLobby.ActivateLobby(OnGroupCreate, BootConfig.Instance.LobbyToJoin);
            }
            else
            {
              TriggerGroupOnline();
            }
            break;
          }
        case EFrontendGroupState.Create:
          {
            Player.PersonaManager.Instance().FrontendLobby.ShutdownLobby(null);
            SetGroupState(EFrontendGroupState.Creating);
            Player.PersonaManager.Instance().FrontendLobby.ActivateLobby(OnGroupCreate, 0);
            break;
          }
        case EFrontendGroupState.CreateOffline:
          {
            Player.PersonaManager.Instance().FrontendLobby.ShutdownLobby(null);
            SetGroupState(EFrontendGroupState.CreatingOffline);
            // The extra true argument is the only difference from the online create above.
            Player.PersonaManager.Instance().FrontendLobby.ActivateLobby(OnGroupCreate, 0, true);
            break;
          }
        case EFrontendGroupState.Joining:
        case EFrontendGroupState.Creating:
        case EFrontendGroupState.CreatingOffline:
          break;
      }
    }

    /// <summary>
    /// Only changes for the local Steam user matter. The came-online bit is tested first, so when
    /// both bits are set the status becomes Online.
    /// </summary>
    public void OnPersonaStatusChanged(ulong steamId, int flags)
    {
      Steamworks.CSteamID localSteamId = Steamworks.SteamUser.GetSteamID();
      if (steamId == localSteamId.m_SteamID)
      {
        if ((flags & (int)Steamworks.EPersonaChange.k_EPersonaChangeComeOnline) > 0)
        {
          SetOnlineStatus(true);
        }
        else if ((flags & (int)Steamworks.EPersonaChange.k_EPersonaChangeGoneOffline) > 0)
        {
          SetOnlineStatus(false);
        }
      }
    }

    public void SetOnlineStatus(bool online)
    {
      // Calls made before Initialise or after Shutdown do nothing because the monitor is null.
      if (m_connectionStatus != null)
      {
        m_connectionStatus.Status = online ? OnlineStatus.StatusType.Online : OnlineStatus.StatusType.Offline;
      }
    }

    public void OnConnectionStatusChanged(OnlineStatus.StatusType newStatus)
    {
      // In the frontend a lost connection always blocks group creation, but the cleanup below runs
      // only when no login flow is busy. During loading the drop is only recorded. Regaining the
      // connection in the frontend starts a full sign-in.
      if (newStatus != OnlineStatus.StatusType.Online)
      {
        if (Engine.GameStateManager.Instance().InFrontend)
        {
          Player.PersonaManager personaManager = Player.PersonaManager.Instance();
          Player.Persona localLeadPersona = personaManager.LocalLeadPersona;
          if (localLeadPersona != null)
          {

             m_groupCreationBlock = true;
             if (!IsBusy())
             {
               // Closes the editable player info and group customise overlays and cancels any
               // matchmaking before going offline.
               OP_PlayerInfo opPlayerInfo = Engine.UI.OverlaySystem.Instance().GetPageById(OP_PlayerInfo.c_pageId) as OP_PlayerInfo;
               opPlayerInfo.CloseEditable();
               Engine.UI.OverlaySystem.Instance().Close(OP_PlayerGroupCustomiseButtons.c_pageId);

               if (UiMatchmaking.Instance().GetCurrentMMState() != UiMatchmaking.EMatchmakingStates.eIdle)
               {
                 UiMatchmaking.Instance().TriggerMatchmakingCancel();
               }

               int currentPageID = Engine.UI.MenuSystem.Instance().GetCurrentPageId();
               bool isInPctMenu = (currentPageID == MP_Rankings_Elite_Players.c_pageId || 
                                      currentPageID == MP_Rankings_Friends.c_pageId || 
                                      currentPageID == MP_Rankings_Your_Rank.c_pageId || 
                                      currentPageID == MP_Season_Prizes.c_pageId);

               bool isInLocalPlayMenu = (currentPageID == MP_Local_Play_Sign_In.c_pageId || 
                                            currentPageID == MP_Local_Play_Select_Options.c_pageId || 
                                            currentPageID == MP_Local_Play_Select_Mutators.c_pageId);

               // On ranking or season prize pages nothing further happens. Otherwise a busy group
               // defers going offline to the queue, because TriggerGoOffline drops a non-forced
               // request while busy.
               if (isInPctMenu == false) // User is not in PCT menu, do the stuff.
               {
                  if (IsGroupBusy())
                  {
                    m_flowQueue = EFlow.GoOffline;
                    m_queueOnCompleteCallback = null;
                  }
                  else
                  {
                    // Don't show error message if user is in local play menu sign in process, GoOffline will handle that.
                    if(!isInLocalPlayMenu)
                    {
                      ShowConnectionLost();
                    }
                    TriggerGoOffline();
                  }
               }
            }
          }
        }
        else if (Engine.GameStateManager.Instance().InLoading)
        {
          m_groupCreationBlock = true;
          m_statusChangedToOffline = true;
        }
      }
      else
      {
        if (Engine.GameStateManager.Instance().InFrontend)
        {
          Player.PersonaManager personaManager = Player.PersonaManager.Instance();
          Player.Persona localLeadPersona = personaManager.LocalLeadPersona;
          if (localLeadPersona != null)
          {
            // Not forced, so if a flow is running this queues a full sign-in unless a full sign-in
            // is already the current flow.
            TriggerSignIn();
          }
        }
      }
    }

    //------------------------------------------------------------------------------------------------------------------------

    public void ResetUiServerFlow()
    {
      OnErrorCancel();
    }

    //------------------------------------------------------------------------------------------------------------------------

    public void TriggerReset()
    {
      // Returns to Uninitialised, which stops Update's group machine from restarting a lobby and
      // makes _FlowComplete and OnGroupCreate treat late results as abandoned.
      // m_groupCreationBlock, m_requiresGroupCreate and the stored platform token keep their
      // values.
      m_loginDetails = null;
      m_configurationResult = null;
      m_serverDateTime.Set(null);

      m_groupLobbyId = null;

      m_onCompleteCallback = null;
      // Downloaded Local play playlists are left intact

      m_queueOnCompleteCallback = null;
      m_runningSilentFlow = false;
      m_isFromStart = false;
      m_flowCurrent = EFlow.None;
      m_flowQueue = EFlow.None;
      SetError(EError.None);
      SetState(EFlowState.Uninitialised);

      SetGroupState(EFrontendGroupState.Idle);
    }

    //-----------------------------------------------------------------------------

    public void TriggerStart(Engine.UiCommon.BoolCallback callback = null, bool force = false)
    {
      // Same as TriggerSignIn but also clears the remembered lobby id and marks the flow as
      // started from the press-start page. A forced call with no callback keeps the callback of
      // the flow it replaces, which is how retry preserves it.
      Engine.UI.OverlaySystem.Instance().Open(OP_Connecting.c_pageId);

      if (force && callback == null)
      {
        callback = m_onCompleteCallback;
      }
      if ((force || (!IsBusy() && !IsGroupBusy())))
      {
        m_groupLobbyId = null;

        m_flowCurrent = EFlow.FullLogin;
        m_onCompleteCallback = callback;
        // Downloaded Local play playlists are left intact
        m_runningSilentFlow = false;
        m_isFromStart = true;
        SetError(EError.None);

        _FlowPlatformCheck();
      }
      else if (m_flowCurrent < EFlow.FullLogin)
      {
        // Busy case: a full login is queued only if the current flow ranks lower; when a full
        // login is already running the request and its callback are dropped.
        m_flowQueue = EFlow.FullLogin;
        m_queueOnCompleteCallback = callback;
      }
    }

    //-----------------------------------------------------------------------------

    public void TriggerSignInWithCheck(Engine.UiCommon.BoolCallback callback = null)
    {
      // Plain alias of TriggerSignIn.
      TriggerSignIn(callback);
    }

    public void TriggerSignIn(Engine.UiCommon.BoolCallback callback = null, bool force = false)
    {
      // The connecting overlay opens even when the request ends up queued or dropped.
      Engine.UI.OverlaySystem.Instance().Open(OP_Connecting.c_pageId);

      if (force && callback == null)
      {
        callback = m_onCompleteCallback;
      }
      if ((force || (!IsBusy() && !IsGroupBusy())))
      {
        m_flowCurrent = EFlow.FullLogin;
        m_onCompleteCallback = callback;
        // Downloaded Local play playlists are left intact
        m_runningSilentFlow = false;
        m_isFromStart = false;
        SetError(EError.None);

        _FlowPlatformCheck();
      }
      else if (m_flowCurrent < EFlow.FullLogin)
      {
        m_flowQueue = EFlow.FullLogin;
        m_queueOnCompleteCallback = callback;
      }
    }

    //-----------------------------------------------------------------------------

    public void TriggerCheck(Engine.UiCommon.BoolCallback callback = null, bool force = false)
    {
      // Non-forced checks are silent. A forced call during a running flow inherits that flow's
      // silent flag and callback, so a forced check replacing a visible sign-in still shows
      // popups.
      bool isSilent = true;
      if (force && IsBusy())
      {
        if (callback == null)
        {
          callback = m_onCompleteCallback;
        }

        isSilent = m_runningSilentFlow;
      }
      if ((force || (!IsBusy() && !IsGroupBusy())))
      {
        m_flowCurrent = EFlow.SilentCheck;
        m_onCompleteCallback = callback;
        // Downloaded Local play playlists are left intact
        m_runningSilentFlow = isSilent;
        m_isFromStart = false;
        SetError(EError.None);

        _FlowPlatformCheck();
      }
      else if (m_flowCurrent < EFlow.SilentCheck)
      {
        // Queued only when the running flow is GoOffline or None, the ranks below SilentCheck.
        m_flowQueue = EFlow.SilentCheck;
        m_queueOnCompleteCallback = callback;
      }
    }

    //-----------------------------------------------------------------------------

    public void TriggerGoOffline(Engine.UiCommon.BoolCallback callback = null, bool force = false)
    {
      // Unlike the other triggers there is no queue path: a non-forced request while busy does
      // nothing.
      if (force && callback == null)
      {
        callback = m_onCompleteCallback;
      }
      if ((force || (!IsBusy() && !IsGroupBusy())))
      {
        m_flowCurrent = EFlow.GoOffline;
        m_onCompleteCallback = callback;
        // Downloaded Local play playlists are left intact
        m_runningSilentFlow = false;
        m_isFromStart = false;

        Player.PersonaManager personaManager = Player.PersonaManager.Instance();
        if (personaManager != null)
        {
          Player.GameLobbyGroup gameLobby = personaManager.GameLobby;
          if (gameLobby != null)
          {
          
            gameLobby.ShutdownLobby(null);
          }
        }

        // Records a failure when none exists so that _FlowComplete reports the session Offline and
        // passes false to the callback.
        if (m_error == EError.None)
        {
          SetError(EError.Failed_PlatformOffline);
        }

        // Jumps straight to the GroupCreate step; the offline lobby's successful OnGroupCreate
        // marks it complete and Update then finishes the flow.
        SetState(EFlowState.GroupCreate);
        TriggerGroupOffline();
      }
    }
    
    //-----------------------------------------------------------------------------

    private bool IsPlatformInitialised()
    {
      return Steam.SteamModule.Instance().IsInitialised;
    }

    private bool IsPlatformOnline()
    {
      return Steamworks.SteamUser.BLoggedOn();
    }

  #region RegularFlow

    private void _FlowPlatformCheck()
    {
      // First step. VerifyModules runs only when Steam is initialised; a logged-on user completes
      // the step at once and Update moves to the CDN step on its next call.
      SetState(EFlowState.PlatformCheck);

      if (IsPlatformInitialised())
      {
        Steam.SteamModule.VerifyModules();

        if (IsPlatformOnline())
        {
          SetStateComplete(EFlowState.PlatformCheck, true);
        }
        else
        {
          ShowPlatformNetworkError(EError.Failed_PlatformOffline, "Platform Offline");
        }
      }
      else
      {
        ShowPlatformInitialisedError(EError.Failed_PlatformSignIn);
      }
    }

    private void _FlowDownloadCdn()
    {
      // Only the CDN environment downloads a file naming the real environment; any other
      // configured environment is passed by name straight to the same callback, so both paths
      // share one parse.
      SetState(EFlowState.DownloadCdn);

      OnlineServices.ServerType serverEnvionment = BootConfig.Instance.ServerEnvionment;

      if (serverEnvionment == OnlineServices.ServerType.CDN)
      {
        OnlineServices.ServerStatusService.GetCDNEnvironmentFile(_OnDownloadCdn);
      }
      else
      {
        _OnDownloadCdn(true, null, serverEnvionment.ToString());
      }
    }

    private void _OnDownloadCdn(bool success, string error, string environment)
    {
      // Results arriving after the flow has moved on or been reset are ignored.
      if (m_flowState == EFlowState.DownloadCdn)
      {
        if (success)
        {
          // Feedback it back for CDN download
          try
          {
            // Case-insensitive parse of the environment name; an unknown name throws, is caught
            // below and becomes a Failed_DownloadCdn error.
            OnlineServices.ServerType serverEnvionment = (OnlineServices.ServerType)System.Enum.Parse(typeof(OnlineServices.ServerType), environment, true);
            OnlineServices.ServiceCaller.InitialiseServerEnvironment(serverEnvionment);
            SetStateComplete(EFlowState.DownloadCdn, true);
          }
          catch (System.Exception e)
          {
            ShowNetworkError(EError.Failed_DownloadCdn, "Failed to parse server environment from CDN file - " + e.Message);
          }
        }
        else
        {
          ShowNetworkError(EError.Failed_DownloadCdn, "CDN download failed");
        }
      }
    }

    private void _FlowDownloadServerStatus()
    {
      SetState(EFlowState.DownloadServerStatus);

      OnlineServices.ServerStatusService.GetServerStatus(_OnDownloadServerStatus);
    }

    private void _OnDownloadServerStatus(bool success, string error, OnlineServices.OnlineServiceStatus details)
    {
      if (m_flowState == EFlowState.DownloadServerStatus)
      {
        if (success)
        {
          // The Pritarel switch is stored even when the server is reported inaccessible.
          m_enablePritarel = details.Pritarel.enabled;

          // An inaccessible server shows the maintenance popup, whose only button continues
          // offline.
          if (!details.ServerStatus.accessible)
          {
            ShowServerDown(EError.Failed_ServerDown);
          }
          else
          {
            SetStateComplete(EFlowState.DownloadServerStatus, true);
          }
        }
        else
        {
          ShowNetworkError(EError.Failed_DownloadServerStatus, "Server status failed to download - " + error);
        }
      }
    }

    private void _FlowPlatformTokenRetrieval()
    {
      SetState(EFlowState.PlatformTokenRetrieval);
      Game.PlatformHelpers.GetPlatformToken(_OnPlatformTokenRetrieval);
    }

    private void _OnPlatformTokenRetrieval(string platformToken)
    {
      if (m_flowState == EFlowState.PlatformTokenRetrieval)
      {
        // This callback never fails the step; an empty token is caught by
        // _FlowOnlineServicesLogin.
        m_platformToken = platformToken;

        SetStateComplete(EFlowState.PlatformTokenRetrieval, true);
      }
    }

    private void _FlowOnlineServicesLogin()
    {
      SetState(EFlowState.OnlineServicesLogin);
      // A null or empty token fails the login step before any network call.
      if (string.IsNullOrEmpty(m_platformToken))
      {
        ShowNetworkError(EError.Failed_PlatfromTokenRetrieval, "Online Services Login: Invalid platform token - is Steam running? (PC-only) Are you signed in and online? (Consoles)");
      }
      else
      {
        // Reads the last validated season prize id from the lead persona's season DAO, which is
        // why Update waits for the cloud load before this step.
        Player.Persona localPlayer = Player.PersonaManager.Instance().LocalLeadPersona;
        Player.DAOPlayerSeason dao = localPlayer.GetDAO<Player.DAOPlayerSeason>();
        int lastValSeasonId = dao.LastValidatedSeasonPrizeSeasonID;

        OnlineServices.Account.Login(
          Game.PlatformHelpers.GetPlatformType(),
          m_platformToken,
          Game.PlatformHelpers.GetLoggedInUserName(),
          "lng_player_title_default",
          lastValSeasonId,
          _OnOnlineServicesLogin);
      }
    }

    private void SetServerTime(string serverTime)
    {
      // Clearing first means a missing or unparsable time leaves the server time unset rather than
      // stale. Only strings matching the exact pattern, read as UTC, are accepted.
      m_serverDateTime.Set(null);

      DateTime serverDateTime;
      if (serverTime != null && DateTime.TryParseExact(serverTime, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out serverDateTime))
      {
        m_serverDateTime.Set(serverDateTime);
      }
    }

    private void _OnOnlineServicesLogin(bool success, string error, OnlineServices.Contracts.LoginDetails details)
    {
      if (m_flowState == EFlowState.OnlineServicesLogin)
      {
        // Success needs non-null details; they feed the server configuration, server time,
        // progression, playlists and the event background sprite.
        if (success && details != null)
        {
          m_loginDetails = details;
          m_configurationResult = details.GameConfigurationData;
          OnlineServices.ServerConfiguration.Initialise(details.GameConfigurationData.ServerValues);
          SetServerTime(details.ServerTime);
          Gameplay.Progression.ProgressionSystem.Instance().OnLoginDataReceived(details);
          LevelLoadingContext.Instance().Playlists = details.GameConfigurationData.Playlists;

          GameUiModule.Instance().StartLoadingSpecialEventSprite(details.GameConfigurationData.CurrentEvent.CurrentEvent.BackgroundImageURL);

          // The step is completed in _OnPritarelLoginComplete whichever path is taken.
          if (m_enablePritarel)
          {
            OnlineServices.PritarelStats.Login(Game.PlatformHelpers.GetLoggedInUserName(), _OnPritarelLoginComplete);
          }
          else
          {
            _OnPritarelLoginComplete(false);
          }

        }
        else
        {
          // Failure clears everything a previous login stored, so the getters fall back to their
          // defaults.
          m_loginDetails = null;
          m_configurationResult = null;
          SetServerTime(null);
          LevelLoadingContext.Instance().Playlists = null;
          ShowNetworkError(EError.Failed_OnlineServicesLogin, "Login failed - " + error);
        }
      }
    }

    /// <summary>
    /// Login completes the same way whether the Pritarel login succeeds or fails, or is skipped.
    /// </summary>
    private void _OnPritarelLoginComplete(bool success)
    {
      SetStateComplete(EFlowState.OnlineServicesLogin, true);
    }

    private void _FlowGroupCreate()
    {
      // connectedToHostedGame is fixed at true, so a silent flow without the force flag skips
      // group creation exactly when the frontend lobby is already active, and goes straight to
      // completion.
      bool connectedToHostedGame = true;
      bool skipLobbyCreation = false;
      if (m_runningSilentFlow && !m_forceGroupCreateWhileRunningSilentFlow)
      {
        Player.FrontendLobbyGroup FrontendLobby = Player.PersonaManager.Instance().FrontendLobby;
        if (FrontendLobby != null)
        {
          skipLobbyCreation = FrontendLobby.IsActive == connectedToHostedGame;
        }
      }
      // The force flag is consumed here on either path.
      m_forceGroupCreateWhileRunningSilentFlow = false;

      if (!skipLobbyCreation)
      {
        SetState(EFlowState.GroupCreate);
        TriggerGroupStart();
      }
      else
      {
        _FlowComplete();
      }
    }

    private void _FlowComplete()
    {
      // A reset during the flow leaves the state Uninitialised, and a late completion then does
      // nothing.
      if (m_flowState != EFlowState.Uninitialised)
      {
        if (m_error != EError.None)
        {
          m_sessionStatus.Status = OnlineStatus.StatusType.Offline;
        }
        else
        {
          m_sessionStatus.Status = OnlineStatus.StatusType.Online;
        }

        // Monitor listeners are notified only after the session status has been set from the
        // error.
        m_sessionStatus.TriggerCallbacks();

        DLCModule.Instance.EnumerateDLC();
        Gameplay.Progression.CustomisationSystem.Instance().OnDLCChanged();

        // The callback runs before the state becomes Idle, so a trigger issued from inside it
        // still sees IsBusy() true and is queued or dropped.
        if (m_onCompleteCallback != null)
        {
          m_onCompleteCallback(m_error == EError.None);
          m_onCompleteCallback = null;
        }

        SetState(EFlowState.Idle);
        m_flowCurrent = EFlow.None;
        m_runningSilentFlow = false;
        // Finishing a flow lifts the group creation block set by a connection loss.
        m_groupCreationBlock = false;


        Engine.UI.OverlaySystem.Instance().Close(OP_Connecting.c_pageId);
      }
    }
    #endregion // RegularFlow

    #region ErrorHandling

    private void ShowPlatformInitialisedError(EError errorId)
    {
      // This popup is raised without the continue and retry handlers the other errors use, so the
      // flow stays in Error until something else starts or resets it.
      SetError(errorId);
      SetState(EFlowState.Error);

      Engine.UI.PopupSystem.TriggerError(c_errorPopupPriority, Engine.EErrorId.FailedToFindPlatfom);
    }

    private void ShowPlatformNetworkError(EError errorId, string error = null)
    {
      // Silent flows skip the popup and continue offline at once; otherwise continue goes offline
      // and retry restarts the login.
      SetError(errorId);
      SetState(EFlowState.Error);

      if (m_runningSilentFlow)
      {
        OnErrorContinue();
      }
      else
      {
        Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToConnectToPlatformNetwork);
        popupData.SetButton(0, "lng_continue", Engine.UI.UiInput.EInputType.A, OnErrorContinue);
        popupData.SetButton(1, "lng_retry", Engine.UI.UiInput.EInputType.B, OnErrorRetry);
        Engine.UI.PopupSystem.Trigger(popupData);
      }
    }

    private void ShowNetworkError(EError errorId, string error)
    {
      // Same pattern as ShowPlatformNetworkError with the game-network message.
      SetError(errorId);
      SetState(EFlowState.Error);

      if (m_runningSilentFlow)
      {
        OnErrorContinue();
      }
      else
      {
        Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToConnectToGameNetwork);
        popupData.SetButton(0, "lng_continue", Engine.UI.UiInput.EInputType.A, OnErrorContinue);
        popupData.SetButton(1, "lng_retry", Engine.UI.UiInput.EInputType.B, OnErrorRetry);
        Engine.UI.PopupSystem.Trigger(popupData);
      }
    }

    private void ShowServerDown(EError errorId)
    {
      // Maintenance offers only OK, which continues offline.
      SetError(errorId);
      SetState(EFlowState.Error);

      if (m_runningSilentFlow)
      {
        OnErrorContinue();
      }
      else
      {
        Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.ServerMaintenance);
        popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, OnErrorContinue);
        Engine.UI.PopupSystem.Trigger(popupData);
      }
    }

    private void ShowInvalidGame()
    {
      // Shares the once-only flag with the session-lost and connection-lost popups.
      if (!m_hasShownConnectionLostMessage)
      {
        Engine.UI.PopupSystem.TriggerError(c_errorPopupPriority, Engine.EErrorId.InvalidGame, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel, null, Engine.UI.UiInput.EInputType.A, null);
        m_hasShownConnectionLostMessage = true;
      }
    }
    private void ShowFollowingLeader()
    {
      // Checks the shared flag but does not set it.
      if (!m_hasShownConnectionLostMessage)
      {
        Engine.UI.PopupSystem.TriggerError(c_errorPopupPriority, Engine.EErrorId.FollowingLeader, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel, null, Engine.UI.UiInput.EInputType.A, null);
      }
    }

    private void ShowSessionLost()
    {
      if (!m_hasShownConnectionLostMessage)
      {
        // Skipped while matchmaking runs; otherwise also forgets the remembered lobby id.
        if (!UiMatchmaking.Instance().IsRunning())
        {
          Engine.UI.PopupSystem.TriggerError(c_errorPopupPriority, Engine.EErrorId.SessionLostConnection, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel, null, Engine.UI.UiInput.EInputType.A, null);
          m_groupLobbyId = null;

          m_hasShownConnectionLostMessage = true;
        }
      }
    }

    public void ShowConnectionLost()
    {
      // Clearing the remembered lobby id means OnGroupCreate will not treat the next lobby as a
      // change and show a left, kicked or disbanded popup.
      if (!m_hasShownConnectionLostMessage)
      {
        Engine.UI.PopupSystem.TriggerError(c_errorPopupPriority, Engine.EErrorId.PlatformNetworkLost, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel, null, Engine.UI.UiInput.EInputType.A, null);
        m_groupLobbyId = null;
        m_hasShownConnectionLostMessage = true;
      }
    }

    private void OnErrorCancel()
    {
      // Read before TriggerReset clears it.
      bool isFromStart = m_isFromStart;
      TriggerReset();

      if (isFromStart)
      {
        MP_PressStart pressStart = (Engine.UI.MenuSystem.Instance().GetCurrentPage() as MP_PressStart);
        if (pressStart != null)
        {
          pressStart.OnCancel();
        }
      }
      Engine.UI.OverlaySystem.Instance().Close(OP_Connecting.c_pageId);
    }

    private void OnErrorRetry()
    {
      // Forced restart of the same kind of flow with the same callback.
      if (m_isFromStart)
      {
        TriggerStart(m_onCompleteCallback, true);
      }
      else
      {
        TriggerSignIn(m_onCompleteCallback, true);
      }
    }

    private void OnErrorContinue()
    {
      // Forced so it replaces the flow sitting in Error.
      TriggerGoOffline(m_onCompleteCallback, true);
    }

  #endregion // ErrorHandling

  #region GroupServicesFlows
    public void TriggerGroupJoinRequest(string lobbyId)
    {
      // The id is stored first, so the Join state picks it up later even if this call returns
      // early.
      BootConfig.Instance.LobbyToJoin = lobbyId;

      if (Player.PersonaManager.Instance().LocalLeadPersona == null)
      {
        //GameStateManager will handle this later after the login has completed
        return;
      }  

      UiMatchmaking.Instance().TriggerMatchmakingCancel(null, true);

      // Outside the plain frontend, in a skirmish or in the tutorial, the invite goes through the
      // game state manager and a spinner popup that starts the group once back in the frontend.
      if (!Engine.GameStateManager.Instance().InFrontend)
      {
        Engine.GameStateManager.Instance().TriggerInvite();
        TriggerFrontendGroupJoining();
      }
      else if (Engine.GameStateManager.Instance().InFrontend && LevelLoadingContext.Instance().IsSkirmishActive())
      {
        Engine.GameStateManager.Instance().TriggerInvite();
        TriggerFrontendGroupJoining();
      }
      else if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
      {
        Engine.GameStateManager.Instance().TriggerInvite();
        TriggerFrontendGroupJoining();
      }
      else
      {
        // Directly in the frontend: drop the tutorial prompt and the game lobby, then start the
        // group, deferring if a login flow is busy.
        Engine.UI.PopupSystem popupSystem = Engine.UI.PopupSystem.Instance();
        if (popupSystem != null)
        {
          popupSystem.Remove(popupSystem.TutorialPromptTrigger);
        }

        Player.PersonaManager.Instance().GameLobby.ShutdownLobby(null);
        TriggerGroupStartWithCheck();
      }
    }

    public void OnGroupJoinRequestFailed()
    {
      Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToJoinFrontendGroup);
      popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel);
      Engine.UI.PopupSystem.Trigger(popupData);
    }

    public void TriggerGroupKill()
    {
      // In game the frontend lobby is shut and a silent check is set as the game state manager's
      // flow; in loading the lobby is only shut; otherwise a fresh group start is requested.
      if (Engine.GameStateManager.Instance().InGame)
      {
        Player.PersonaManager.Instance().FrontendLobby.ShutdownLobby(null);
        Engine.GameStateManager.Instance().FlowId = EFlow.SilentCheck;
      }
      else
      {
        if (Engine.GameStateManager.Instance().InLoading)
        {
          Player.PersonaManager.Instance().FrontendLobby.ShutdownLobby(null);
        }
        else
        {
          TriggerGroupStart();
        }
      }
    }

    public void TriggerGroupCancel()
    {
      // Sets Idle directly, abandoning an in-progress join or create without shutting the lobby.
      m_groupState = EFrontendGroupState.Idle;
    }

    public void TriggerGroupStartWithCheck()
    {
      // Defers while a login flow is busy; Update's idle group case starts the group afterwards.
      if (IsBusy())
      {
        m_requiresGroupCreate = true;
        return;
      }

      TriggerGroupStart();
    }

    public void TriggerGroupStart()
    {
      TriggerGroupJoin();
    }

    public void TriggerGroupJoin()
    {
      // Every group start goes through Join, which checks BootConfig for a pending invite before
      // falling back to creating.
      m_requiresGroupCreate = false;
      SetGroupState(EFrontendGroupState.Join);
    }

    public void TriggerGroupOnline()
    {
      SetGroupState(EFrontendGroupState.Create);
    }

    public void TriggerGroupOffline()
    {
      SetGroupState(EFrontendGroupState.CreateOffline);
    }
    private void SetGroupState(EFrontendGroupState state)
    {
      m_groupState = state;
    }

    public void SetGroupLobbyId(string id)
    {
      // Only the first id is kept until something clears m_groupLobbyId.
      if (string.IsNullOrEmpty(m_groupLobbyId))
      {
        m_groupLobbyId = id;
      }
    }

    private void OnGroupCreate(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
    {
      // Callback from ActivateLobby. After a reset both lobbies are shut instead; results for
      // other lobbies, or arriving when the group machine is already Idle, are ignored.
      if (m_flowState != EFlowState.Uninitialised)
      {
        if (groupInfo.GetLobbyID() == Player.PersonaManager.Instance().FrontendLobby.LobbyID)
        {
          if (m_groupState != EFrontendGroupState.Idle)
          {
            bool success = string.IsNullOrEmpty(error);
            if (success)
            {
              m_groupCreationBlock = false;
              if (m_groupState == EFrontendGroupState.Joining) //We have just successfully joined a lobby - our new lobby group is BootConfig.LobbyToJoin
              {
                m_groupLobbyId = BootConfig.Instance.LobbyToJoin;
              }
              else
              {
                // LobbyId has changed? - Inform User on next page...(Removed from group?)
                if (!string.IsNullOrEmpty(m_groupLobbyId))
                {
                  // The remembered id is parsed as a number and compared with the lobby now
                  // active; a mismatch means the old group was lost, and the kicked, left or
                  // disbanded popup is chosen from the lobby flags.
                  ulong prevLobbyId = Convert.ToUInt64(m_groupLobbyId);
                  //If the new lobby is NOT the same that we first thought we had joined... Inform user that he has left or been thrown out of his current lobby group...
                  if (prevLobbyId != Player.PersonaManager.Instance().FrontendLobby.LobbyID)
                  {
                    if (Player.PersonaManager.Instance().FrontendLobby.WasKicked)
                    {
                      Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.XB1UserKickedFromFrontendLobbyGroup);
                      popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel);
                      Engine.UI.PopupSystem.Trigger(popupData);
                    }
                    else if (Player.PersonaManager.Instance().FrontendLobby.HasLeft)
                    {
                      Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.GroupManagementLeft);
                      popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel);
                      Engine.UI.PopupSystem.Trigger(popupData);
                    }
                    else
                    {
                      Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.GroupManagementDisbanded);
                      popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, Engine.UI.PopupSystem.OnSimpleCancel);
                      Engine.UI.PopupSystem.Trigger(popupData);
                    }
                  }
                }
                // Cleared so the next SetGroupLobbyId records the new lobby.
                m_groupLobbyId = null;
              }

              // An offline lobby created outside a login flow also marks the session Offline.
              if (m_flowState == EFlowState.Idle && m_groupState == EFrontendGroupState.CreatingOffline)
              {
                SessionStatus.Status = OnlineStatus.StatusType.Offline;
              }

              Engine.UI.PopupSystem.Instance().Remove(Engine.EErrorId.GroupManagementKickPlayer);

              if (m_groupState != EFrontendGroupState.CreatingOffline)
              {
                Engine.UI.PopupSystem.Instance().Remove(Engine.UI.PopupSystem.Instance().TutorialCancelTrigger);

                MP_Play mpPlay = (Engine.UI.MenuSystem.Instance().GetPageById(MP_Play.c_pageId) as MP_Play);
                if (mpPlay != null)
                {
                  Engine.UI.PopupSystem.Instance().Remove(mpPlay.m_popupTriggerTutorial);
                }
              }

              // Flags are reset only after the popup choice above has read them.
              Player.PersonaManager.Instance().FrontendLobby.ResetFlags();

              SetGroupState(EFrontendGroupState.Idle);
              // The invite is consumed, so a later Join creates a lobby instead of rejoining.
              BootConfig.Instance.LobbyToJoin = null;

              Player.PersonaManager.Instance().FrontendLobby.OpenLobby();
              
              if (m_flowState == UiServer.EFlowState.GroupCreate || m_runningSilentFlow)
              {
                // Completes the GroupCreate step; SetStateComplete ignores this unless the flow is
                // actually in GroupCreate.
                SetStateComplete(EFlowState.GroupCreate, true);
              }
            }
            else
            {
              // On failure the group state stays Joining, Creating or CreatingOffline so the popup
              // handlers know which operation failed.
              TriggerFrontendGroupError(error, groupInfo);
            }
          }
        }
        else if (groupInfo.GetLobbyID() == Player.PersonaManager.Instance().GameLobby.LobbyID)
        {
        }
      }
      else
      {
        Player.PersonaManager.Instance().FrontendLobby.ShutdownLobby(null);
        Player.PersonaManager.Instance().GameLobby.ShutdownLobby(null);
      }
    }

    private void TriggerFrontendGroupError(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
    {
      switch (m_groupState)
      {
        case EFrontendGroupState.Joining:
          {
            // A full lobby offers only OK, which falls back to creating an online lobby.
            if (error == "ChatRoomEnterResponseFull")
            {
              Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToJoinFrontendGroupFull);
              popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, OnFrontendGroupErrorContinue);
              Engine.UI.PopupSystem.Trigger(popupData);
            }
            else
            {
              Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToJoinFrontendGroup);
              popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, OnFrontendGroupErrorContinue);
              popupData.SetButton(1, "lng_retry", Engine.UI.UiInput.EInputType.B, OnFrontendGroupErrorRetry);
              Engine.UI.PopupSystem.Trigger(popupData);
            }
            break;
          }
        case EFrontendGroupState.Creating:
          {
            Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToCreateFrontendGroupRecoverable);
            popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, OnFrontendGroupErrorContinue);
            popupData.SetButton(1, "lng_retry", Engine.UI.UiInput.EInputType.B, OnFrontendGroupErrorRetry);
            Engine.UI.PopupSystem.Trigger(popupData);
            break;
          }
        case EFrontendGroupState.CreatingOffline:
          {
            Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToCreateFrontendGroupFatal);
            // Offline creation failing offers only retry, which restarts the whole login flow.
            popupData.SetButton(0, "lng_retry", Engine.UI.UiInput.EInputType.A, OnErrorRetry);
            Engine.UI.PopupSystem.Trigger(popupData);
            break;
          }
      }
    }

    private void OnFrontendGroupErrorRetry()
    {
      // Retry requests the same kind of lobby operation again.
      switch (m_groupState)
      {
        case EFrontendGroupState.Joining: TriggerGroupJoin(); break;
        case EFrontendGroupState.Creating: TriggerGroupOnline(); break;
        case EFrontendGroupState.CreatingOffline: TriggerGroupOffline(); break;
      }
    }

    private void OnFrontendGroupErrorContinue()
    {
      // Continue steps down: a failed join creates online, a failed online create creates offline,
      // a failed offline create tries offline again. An online create failing during a login flow
      // records Failed_GroupCreate so the flow completes as failed.
      switch (m_groupState)
      {
        case EFrontendGroupState.Joining: TriggerGroupOnline(); break;
        case EFrontendGroupState.Creating:
          {
            if (IsBusy())
            {
              SetError(EError.Failed_GroupCreate);
            }
            TriggerGroupOffline();
            break;
          }
        case EFrontendGroupState.CreatingOffline: TriggerGroupOffline(); break;
      }
    }

    private void TriggerGameGroupError(string error, Multiplayer.IMultiplayerGroupInfo groupInfo)
    {
      Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.FailedToCreateGameGroup);
      popupData.SetButton(0, "lng_ok", Engine.UI.UiInput.EInputType.A, OnGameGroupErrorContinue);
      Engine.UI.PopupSystem.Trigger(popupData);
    }
    private void OnGameGroupErrorRetry() { }
    private void OnGameGroupErrorContinue() { }

    private void TriggerFrontendGroupJoining()
    {
      Engine.UI.PopupData popupData = Engine.UI.PopupSystem.GetError(c_errorPopupPriority, Engine.EErrorId.AcceptingInvite);
      popupData.UpdateCallback = OnFrontendGroupJoiningUpdate;
      popupData.AddFlags(Engine.UI.PopupSystem.EFlags.HasSpinner);
      Engine.UI.PopupSystem.Trigger(popupData);
    }
    private void OnFrontendGroupJoiningUpdate(Engine.UI.PopupPage page, Engine.UI.PopupData data)
    {
      // Runs while the invite popup is up. Once it is on, the game is back in the frontend and
      // local play sign-in is neither open nor in history, any skirmish is stopped, the popup
      // removed and the group start requested.
      if (
        page.State == Engine.UI.UiPage.EState.eState_On
        && Engine.GameStateManager.Instance().InFrontend
        && !Engine.UI.MenuSystem.Instance().GetPageIsActiveOrInHistory(MP_Local_Play_Sign_In.c_pageId)
        )
      {
        if (LevelLoadingContext.Instance().IsSkirmishActive())
        {
          LevelLoadingContext.Instance().StopSkirmishLobby();
        }

        Engine.UI.PopupSystem.Instance().Remove(data);
        TriggerGroupStartWithCheck();
      }
    }

  #endregion // GroupServicesFlows

    public void CheckSessionStatus()
    {
      // The session check is a silent login flow, queued or dropped if a flow is running.
      TriggerCheck();
    }

    public void CheckConnectionStatus()
    {
      bool loggedOn = true;  // default to online if the platform doesn't provide a method

      // Polls Steam's logged-on state and writes it into the connection monitor.
      loggedOn = Steamworks.SteamUser.BLoggedOn();

      m_connectionStatus.Status = loggedOn ? OnlineStatus.StatusType.Online : OnlineStatus.StatusType.Offline;
    }

    public void TriggerNetworkAutoQuitGame(AutoQuitReason reason)
    {
      Engine.GameStateManager gameStateManager = Engine.GameStateManager.Instance();
      // Acts only in loading or in game, and only while the recorded error ranks below
      // ForcedQuitFollowingHost.
      if (gameStateManager.InBoot)
      {
      }
      else if (gameStateManager.InFrontend)
      {
      }
      else if (gameStateManager.InLoading || gameStateManager.InGame)
      {
        // Only acts when no forced quit or later error is already recorded. Host and leader quits
        // are set as errors straight away and stop the network session.
        if (gameStateManager.ErrorId < Engine.GameStateManager.Error.ForcedQuitFollowingHost)
        {
          Engine.GameStateManager.Error errorType = Engine.GameStateManager.Error.None;

          switch (reason)
          {
            // Leader or host quits record their error at once, turn off the game lobby's error
            // checks and stop the network session.
            case AutoQuitReason.eFEGroupLeadHasQuit:
              errorType = Engine.GameStateManager.Error.ForcedQuitFollowingHost;
              gameStateManager.SetError(errorType);
              ShowFollowingLeader();
              Player.GameLobbyGroup gameLobby = Player.PersonaManager.Instance().GameLobby;

              gameLobby.EnableErrorChecks(false);
              Multiplayer.MMNetworkManager.StopMMNetworkGameSession(false);
              break;
            case AutoQuitReason.eGameHostHasQuit:
              errorType = Engine.GameStateManager.Error.ForcedQuitHostLeft;
              gameStateManager.SetError(errorType);
              ShowSessionLost();
              Player.GameLobbyGroup gameLobby1 = Player.PersonaManager.Instance().GameLobby;

              gameLobby1.EnableErrorChecks(false);
              Multiplayer.MMNetworkManager.StopMMNetworkGameSession(false);
              break;
            // Recoverable reasons show their popup; network errors, disconnections and invalid
            // games also set a silent check to run afterwards, player data failures do not.
            case AutoQuitReason.ePlayerDataCheckFail:
            case AutoQuitReason.eNetworkError:
              ShowSessionLost();
              if (reason == AutoQuitReason.eNetworkError)
              {
                Engine.GameStateManager.Instance().FlowId = UiServer.EFlow.SilentCheck;
              }

              errorType = Engine.GameStateManager.Error.Recoverable;
              break;
            case AutoQuitReason.eNetworkDisconnected:
              ShowConnectionLost();
              Engine.GameStateManager.Instance().FlowId = UiServer.EFlow.SilentCheck;
              errorType = Engine.GameStateManager.Error.Recoverable;
              break;
            case AutoQuitReason.eInvalidGame:
              ShowInvalidGame();
              Engine.GameStateManager.Instance().FlowId = UiServer.EFlow.SilentCheck;
              errorType = Engine.GameStateManager.Error.Recoverable;
              break;
          }

          // In game the error is handed to TriggerFromGame; in loading it is only recorded, so
          // host and leader quits set it a second time here.
          if (errorType != Engine.GameStateManager.Error.None)
          {
            if (gameStateManager.InGame)
            {
              gameStateManager.TriggerFromGame(errorType);
            }
            else
            {
              gameStateManager.SetError(errorType);
            }
          }
        }
      }
    }
  }
}
