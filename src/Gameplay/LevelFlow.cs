/*
 * Runs a level as a state machine whose states are LevelFlowState objects, stored in an array
 * indexed by ELevelFlowState. The constructor publishes the object as the static instance.
 * Initialise sizes the array and lets the subclass register its states, and Start enters Init.
 * RequestStateChange holds a single pending transition, which the next Update applies after the
 * current state's OnUpdate; on the host it is also broadcast, and peers apply received changes at
 * once. Each change stamps timings, fires OnStateChanged and drives the game camera. Overtime
 * follows the same host-then-broadcast pattern.
 */
using UnityEngine;
using Engine;
using Engine.Audio;
using GameDesign;
using Player;
using Engine.UI;
using UI;
using Engine.Graphics;

namespace Gameplay
{
    public abstract class LevelFlow
    {
        //---------------------------------------------------------------
        // Types

        struct StateEntry
        {
            /// <summary>
            /// Null when the subclass registered no state for this id; every caller here checks or
            /// casts before using it.
            /// </summary>
            public LevelFlowState State;
            /// <summary>
            /// Stamped from GameTime.Time on entry; with StateEndTime it lets GetStateTime report
            /// how long an earlier state lasted.
            /// </summary>
            public double StateStartTime;
            /// <summary>
            /// Zeroed on entry and stamped with the transition time when the state is left.
            /// </summary>
            public double StateEndTime;
        }

        public enum EUiNotification
        {
            /// <summary>
            /// Cast to int and raised as a game-mode notification by ActivateOvertimeInternal.
            /// </summary>
            OvertimeActivated,

            Last
        }

        public delegate void OnStateChangedDelegate(ELevelFlowState previousState, ELevelFlowState newState);
        public delegate void OnEntrantFinishedDelegate(GDEntrantObject entrant);



        //---------------------------------------------------------------
        // Data

        private static LevelFlow s_instance;

        /// <summary>
        /// Supplies host and network status and sends the state-change and overtime messages.
        /// </summary>
        private LevelFlowSystem m_system = null;
        private StateEntry[] m_stateEntries = null;
        private ELevelFlowState m_currentState = ELevelFlowState.Invalid;
        /// <summary>
        /// Pending transition, where Invalid means none is queued. RequestStateChange accepts a
        /// request only while this is Invalid, and Update clears it after applying it, so at most
        /// one transition happens per Update.
        /// </summary>
        private ELevelFlowState m_requestedNewState = ELevelFlowState.Invalid;
        private OnStateChangedDelegate m_onStateChangedDelegate;
        private OnStateChangedDelegate m_onStateCancelledDelegate;
        private OnEntrantFinishedDelegate m_onEntrantFinishedDelegate;
        /// <summary>
        /// Payload stored with the pending request; Update copies it into m_reader before the next
        /// state's OnEnter reads it.
        /// </summary>
        private NetworkUtils.Writer m_requestedNewStateData = null;
        private NetworkUtils.Reader m_reader = null;
        /// <summary>
        /// Reused buffer handed out by StartStateChangeData and cleared on every call, so its
        /// contents last only until the next call.
        /// </summary>
        private NetworkUtils.Writer m_writer = null;

        protected CameraLogic m_introCameraLogic = null;
        protected CameraTransition m_smoothTransition = null;
        protected PostProcessLogic m_cameraPostProcessLogicTemplate = null;

        // Game mode props
        protected GameModeProperties m_gameModeProperties;

        /// <summary>
        /// Cleared by Initialise, Start and Restart, and set only by ActivateOvertimeInternal.
        /// </summary>
        protected bool m_overtimeActivated;


        //---------------------------------------------------------------
        // Interface

        protected abstract void RegisterLevelFlowStates();

		/// <summary>
		/// Custom code subscribes here; Initialise also subscribes the camera handler, which
		/// OnDestroy removes again.
		/// </summary>
		public event OnStateChangedDelegate OnStateChanged
        {
            add { m_onStateChangedDelegate += value; }
            remove { m_onStateChangedDelegate -= value; }
        }

        /// <summary>
        /// Raised only by DoStateCancelInternal, which Restart uses instead of a normal transition.
        /// </summary>
        public event OnStateChangedDelegate OnStateCancelled
        {
            add { m_onStateCancelledDelegate += value; }
            remove { m_onStateCancelledDelegate -= value; }
        }

        public event OnEntrantFinishedDelegate OnEntrantFinished
        {
            add { m_onEntrantFinishedDelegate += value; }
            remove { m_onEntrantFinishedDelegate -= value; }
        }

        /// <summary>
        /// Returns the most recently constructed flow, or null once that flow's OnDestroy has run.
        /// </summary>
        public static LevelFlow Instance()
        {
            return s_instance;
        }

        public LevelFlow(LevelFlowSystem system)
        {
            // Constructing another flow replaces the object every Instance() caller sees.
            s_instance = this;
            m_system = system;
            m_reader = new NetworkUtils.Reader();
            m_writer = new NetworkUtils.Writer();
        }

        /// <summary>
        /// The camera handler is unsubscribed before the camera logics are destroyed, so no state
        /// change fired later reaches destroyed logic; the static instance is cleared last.
        /// </summary>
        public virtual void OnDestroy()
        {
            OnStateChanged -= UpdateCameraForStateChange;
            DestroyCameras();
            s_instance = null;
        }

        public bool IsHost { get { return m_system.IsHost; } }

        public ELevelFlowState CurrentState
        {
            get { return m_currentState; }
        }

        public double CurrentStateTime
        {
            // Needs Initialise to have run, since the state table is created there. Example: a
            // state entered at 10.0 with GameTime.Time at 12.5 gives 2.5.
            get { return GameTime.Time - m_stateEntries[(int)m_currentState].StateStartTime; }
        }

        public ELevelFlowState RequestedState
        {
            get { return m_requestedNewState; }
        }

        public virtual bool OvertimeActive
        {
            get { return m_overtimeActivated; }
        }
        public LevelFlowSystem System { get { return m_system; } }

        public PostProcessLogic PostProcesLogicTemplate
        {
            get { return m_cameraPostProcessLogicTemplate; }
        }

        public LevelFlowState GetState(ELevelFlowState stateId)
        {
            return m_stateEntries[(int)stateId].State;
        }

        /// <summary>
        /// For the current state the value keeps growing each frame; for a state already left it is
        /// the span between its last entry and exit. A state never entered reads 0 - 0 = 0.
        /// </summary>
        public double GetStateTime(ELevelFlowState stateId)
        {
            if (m_currentState == stateId)
            {
                // Current state
                return GameTime.Time - m_stateEntries[(int)stateId].StateStartTime;
            }
            else
            {
                // Previous state
                return m_stateEntries[(int)stateId].StateEndTime - m_stateEntries[(int)stateId].StateStartTime;
            }
        }

        // Function: GetTeamScore
        // Description: Returns the number of points that team has for this level flow
        //              0 if it does not have a team element
        public virtual int GetTeamScore(TeamManager.TeamID teamID)
        {
            return 0;
        }

        // Function: GetEntrantRank
        // Description: Returns the rank of the given entrant object
        //              0 if it does not have a rank element
        public virtual int GetEntrantRank(GDEntrantObject entrant)
        {
            return 0;
        }

        // Function: GetEntrantPoints
        // Description: Gets the points that the given entrant has for this level flow
        //              0 if it does not have a points element
        public virtual int GetEntrantPoints(GDEntrantObject entrant)
        {
            return 0;
        }

        public virtual GDWeaponEntry GetCustomWeapon()
        {
            // Reads the properties cached by Initialise, so it is meaningful only after
            // Initialise.
            return m_gameModeProperties.CustomWeapon;
        }

        public virtual UiWeapon GetCustomWeaponProperties()
        {
            return m_gameModeProperties.CustomWeaponProperties;
        }

        protected void RegisterState(ELevelFlowState stateId, LevelFlowState state)
        {
            // Writes into the table that Initialise allocates just before it calls
            // RegisterLevelFlowStates, so subclasses call this from there or later.
            m_stateEntries[(int)stateId].State = state;
        }

        public virtual PlayerFlow CreatePlayerFlow( GDPlayerFlowComponent component )
        {
            // Default player flow; subclasses can return a mode-specific one.
            return new PlayerFlowDefault( component );
        }

        public virtual void Initialise()
        {
            // Get game mode properties of current game mode
            m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();
            m_overtimeActivated  = false;

            // Create the state entries (as many as the # states we have)
            m_stateEntries = new StateEntry[EnumUtils.Count<ELevelFlowState>()];
            // Must follow the allocation above, because RegisterState writes into the array.
            RegisterLevelFlowStates();
            InitialiseCameras();
            // Subscribed after the cameras exist, so the handler never runs before the intro
            // camera logic is created.
            OnStateChanged += UpdateCameraForStateChange;
        }

        public virtual void Start()
        {
            m_overtimeActivated = false;
            // Entered directly rather than through RequestStateChange, so no host check applies
            // and no network message is sent.
            DoStateChangeInternal(ELevelFlowState.Init, null);
        }

        public virtual void Restart()
        {
            m_overtimeActivated = false;
            // Uses the cancel path: the current state gets OnCancelled instead of OnLeave,
            // OnStateCancelled fires instead of OnStateChanged, and the lobby is not notified.
            DoStateCancelInternal(ELevelFlowState.Init, null);
            for( int i = 1, c = m_stateEntries.Length; i<c; i++) // Skip uninitialised state.
            {
                m_stateEntries[i].StateStartTime = 0.0f;
                m_stateEntries[i].StateEndTime = 0.0f;
            }
        }

        public virtual void RequestFinish()
        {
            // Notify the finish request only if we're actually running a level
            if (m_currentState == ELevelFlowState.Playing)
            {
                // The state reacts first; the base LevelFlowState.OnRequestFinish itself requests
                // Finishing when this peer is host.
                LevelFlowState currentState = m_stateEntries[(int)m_currentState].State;
                if (currentState != null)
                {
                    currentState.OnRequestFinish();
                }

                // Only change level flow to the Finished state if we haven't already
                if (m_requestedNewState == ELevelFlowState.Invalid)
                {
                    // Skipped when any transition is already pending, including one the state has
                    // just queued in OnRequestFinish.
                    RequestStateChange(ELevelFlowState.Finishing);
                }
            }
        }

        public virtual void Update()
        {
            // Update current state
            LevelFlowState currentState = m_stateEntries[(int)m_currentState].State;
            if(currentState != null)
            {
                currentState.OnUpdate();
            }

            // Change state if needed
            if (m_requestedNewState != ELevelFlowState.Invalid)
            {
                // The payload is copied into the reusable reader, so OnEnter receives a Reader as
                // it does for a change received over the network.
                if (m_requestedNewStateData != null)
                {
                    m_reader.ReplaceDataWithWriter(m_requestedNewStateData);
                    DoStateChangeInternal(m_requestedNewState, m_reader);
                }
                else
                {
                    DoStateChangeInternal(m_requestedNewState, null);
                }
                // The pending value stays set until this line, so a RequestStateChange made from
                // inside OnEnter or a state-changed handler returns early and is not queued.
                m_requestedNewState = ELevelFlowState.Invalid;
                m_requestedNewStateData = null;
            }

            // Update camera logic
            UpdateCameraForState(m_currentState);
        }

        /// <summary>
        /// Callers fill the returned writer and pass it to RequestStateChange, which keeps a
        /// reference to this same shared buffer.
        /// </summary>
        public NetworkUtils.Writer StartStateChangeData()
        {
            m_writer.Clear();
            return m_writer;
        }

        /// <summary>
        /// Accepts the request when this peer is host or when the current state lets clients drive
        /// the transition, and drops it otherwise. Example: a client in a host-controlled state
        /// keeps its state and changes only when the host's broadcast arrives.
        /// </summary>
        public void RequestStateChange(ELevelFlowState newState, NetworkUtils.Writer stateChangeData = null)
        {
            // Skip state transition if one is being requested already or we're already at the requested state
            if (m_requestedNewState != ELevelFlowState.Invalid || newState == m_currentState)
            {
                return;
            }

            // Check if the change is controlled by the host, or the client has control over the transition
            LevelFlowState currentState = m_stateEntries[(int)m_currentState].State;
            // With no registered current state, as before Start, the transition counts as
            // host-controlled.
            bool isTransitionControlledByHost = currentState == null || currentState.IsTransitionControlledByHost();
            bool isHost = m_system.IsHost;
            if (isHost || !isTransitionControlledByHost)
            {
                // Request the transition
                m_requestedNewState = newState;
                m_requestedNewStateData = stateChangeData;

                // Let everybody know about the transition
                if (m_system.IsNetworkActive && isHost && isTransitionControlledByHost)
                {
                    // Only host-controlled transitions are broadcast; client-driven ones stay
                    // local. The message carries the state id followed by any payload.
                    NetworkUtils.Writer writer = m_system.StartLevelFlowStateChangeMessage(newState);
                    if (m_requestedNewStateData != null)
                    {
                        writer.Write(m_requestedNewStateData);
                    }
                    m_system.SendLevelFlowStateChange(writer);
                }
            }
        }

        public void NotifyEntrantFinished(GDEntrantObject entrant)
        {
            // Pass the notification to the custom logic, if any
            if (m_onEntrantFinishedDelegate != null)
            {
                m_onEntrantFinishedDelegate(entrant);
            }

            // Notify local game design
            GDEventSystem eventSys = GDEventSystem.Instance();
            GDEntrantObject param = entrant;
            eventSys.RegisterLevelFlowNotification((int)LevelFlowNotification.EntrantFinished, 0, param);

            // Play the results audio when the only local player finishes
            if (entrant == EntrantSystem.Instance().LocalLeadEntrant && PersonaManager.Instance().LocalPersonaCount <= 1)
            {
                // Plays only when the finishing entrant is the local lead and at most one local
                // persona exists.
                AudioSystem.Instance().m_flowManager.OnEventResults();
            }
        }

        public virtual void OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context)
        {
            LevelFlowState currentState = m_stateEntries[(int)m_currentState].State;
            if (currentState != null)
            {
                currentState.OnCustomEventTriggered(type, ref context);
            }
        }

        public virtual void ActivateOvertime()
        {
            if (IsHost)
            {
                // Clients cannot start overtime themselves; they receive it through
                // OnNotifyActivateOvertime.
                ActivateOvertimeInternal();
                if (m_system.IsNetworkActive)
                {
                    m_system.SendLevelFlowOvertimeActivate();
                }
            }
        }

        public virtual void OnReceiveRosterUpdate(NetworkUtils.Reader reader)
        {
        }

        /// <summary>
        /// Defaults to Go from Intro onwards; the state's own countdown service, if it has one,
        /// overrides the result.
        /// </summary>
        public virtual EStartSequenceLights GetCountdownState()
        {
            EStartSequenceLights countdownStateId = EStartSequenceLights.Go;
            // Before Intro, or when Invalid, the countdown lights are hidden by default. A
            // state that implements the countdown service overrides this value.
            if (m_currentState < ELevelFlowState.Intro || m_currentState == ELevelFlowState.Invalid)
            {
                countdownStateId = EStartSequenceLights.Hidden;
            }

            LevelFlowState state = GetState(m_currentState);
            // The interface test is also false for an unregistered, null state, which keeps the
            // default.
            if (state is CountdownService.ILevelFlowStateCountdownService)
            {
                var flowState = state as CountdownService.ILevelFlowStateCountdownService;
                countdownStateId = flowState.GetCountdownState();
            }
            return countdownStateId;
        }

        protected virtual void InitialiseCameras()
        {
            // The post-process template is looked up after the intro camera logic is created;
            // DestroyCameras releases both.
            CameraManager cameraManager = CameraManager.Instance();
            m_introCameraLogic = cameraManager.CreateCameraLogic<CameraLogicOrbitalIntro>();
            m_smoothTransition = new SmootherCameraTransition("IntroCamTransition");
            InitialisePostProcessCameraTemplate();
        }

        protected virtual void InitialisePostProcessCameraTemplate()
        {
            CameraManager cameraManager = CameraManager.Instance();
            // Takes the first camera whose name starts with the loaded level's name, ends with
            // Art_Game_Camera and is a SceneCamera. The loop stops at that camera even when it has
            // no usable post-process logic, and the template then stays null.
            string currentLevelName=LevelManager.Instance().GetCurrentLevel().name;
            for( int i=0; i<cameraManager.GetCameraCount(); ++i ) {
                IRenderCamera camera = cameraManager.GetCamera( i );
                if( camera.GetName().StartsWith( currentLevelName ) && camera.GetName().EndsWith( "Art_Game_Camera" ) && camera is SceneCamera ) {
                    SceneCamera sceneCamera = camera as SceneCamera;
                    if( sceneCamera.AttachedPostProcessLogic != null && sceneCamera.AttachedPostProcessLogic.PostProcessSettings != null ) {
                        m_cameraPostProcessLogicTemplate = sceneCamera.AttachedPostProcessLogic;
                    }
                    break;
                }
            }
        }

        protected virtual void DestroyCameras()
        {
            CameraManager cameraManager = CameraManager.Instance();
            // Post-process logic is destroyed only when the lookup found a template.
            cameraManager.DestroyCameraLogic(m_introCameraLogic);
            if (m_cameraPostProcessLogicTemplate != null)
            {
                cameraManager.DestroyPostProcessLogic(m_cameraPostProcessLogicTemplate);
            }

            m_introCameraLogic = null;
            m_smoothTransition = null;
            m_cameraPostProcessLogicTemplate = null;
        }

        protected virtual void UpdateCameraForStateChange(ELevelFlowState previousState, ELevelFlowState newState)
        {
            // Runs on each OnStateChanged. Intro switches at once to the orbital intro camera and
            // the local lead's post-process, while Playing and Outro blend to the lead's camera
            // over 1.5 seconds through the smoothing transition.
            switch (newState)
            {
                case ELevelFlowState.Intro:
                    {
                        CameraManager cameraManager = CameraManager.Instance();
                        cameraManager.SetCameraLogic(CameraID.GameCamera0, m_introCameraLogic, null, 0.0f, true);
                        PostProcessLogic playerPostProcesseLogic = SelectLocalLeadPostProcessLogic();
                        if( playerPostProcesseLogic != null ) {
                            cameraManager.SetPostProcessLogic( CameraID.GameCamera0, playerPostProcesseLogic );
                        }

                        // The intro sequence starts only if the created logic also derives from
                        // CameraLogicIntro.
                        var introCameraLogic = m_introCameraLogic as CameraLogicIntro;
                        if (introCameraLogic != null)
                        {
                            introCameraLogic.StartIntroSequence();
                        }
                    }
                    break;
                case ELevelFlowState.Playing:
                    {
                        CameraLogic gameCameraLogic = SelectMainPlayingCamera();
                        CameraManager cameraManager = CameraManager.Instance();
                        cameraManager.SetCameraLogic(CameraID.GameCamera0, gameCameraLogic, m_smoothTransition, 1.5f, true);
                    }
                    break;
                case ELevelFlowState.Outro:
                    {
                        CameraLogic gameCameraLogic = SelectMainPlayingCamera();
                        CameraManager cameraManager = CameraManager.Instance();
                        cameraManager.SetCameraLogic(CameraID.GameCamera0, gameCameraLogic, m_smoothTransition, 1.5f, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Called each Update. During Intro it hands over to the player camera once the intro
        /// timeline reaches its GameCamera entry.
        /// </summary>
        protected virtual void UpdateCameraForState(ELevelFlowState state)
        {
            switch (state)
            {
                case ELevelFlowState.Intro:
                    {
                        var currentState = GetState(ELevelFlowState.Intro) as LevelFlowStateCommonIntro;
                        if (currentState != null)
                        {
                            IntroSequencePropertiesEntry introProps    = currentState.IntroSequenceEntry;
                            float currentTime                          = (float)currentState.ElapsedTime;
                            EStartSequenceIntroCamera currentCamera    = (EStartSequenceIntroCamera)introProps.IntroCameraTimes.GetStateAtTime(currentTime);
                            if (currentCamera == EStartSequenceIntroCamera.GameCamera)
                            {
                                CameraManager cameraManager = CameraManager.Instance();
                                // Keeps the handover from repeating each frame: once the game
                                // camera is set, the current logic no longer equals the intro
                                // logic.
                                if (cameraManager.GetCurrentCameraLogic(CameraID.GameCamera0) == m_introCameraLogic)
                                {
                                    // Select camera manager.
                                    CameraLogic gameCameraLogic = SelectMainPlayingCamera();

                                    // Set up smooth transition.
                                    cameraManager.SetCameraLogic(
                                        CameraID.GameCamera0,
                                        gameCameraLogic,
                                        m_smoothTransition,
                                        introProps.IntroCameraTimes.TransitionDuration,
                                        false);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The default follows the local lead entrant's player flow; subclasses override it to pick
        /// a different camera.
        /// </summary>
        protected virtual CameraLogic SelectMainPlayingCamera()
        {
            return EntrantSystem.Instance().LocalLeadEntrant.PlayerFlow.PlayerCameraLogic;
        }

        protected virtual PostProcessLogic SelectLocalLeadPostProcessLogic()
        {
            return EntrantSystem.Instance().LocalLeadEntrant.PlayerFlow.PlayerPostProcessLogic;
        }

        public void OnReceiveLevelFlowStateChange(ELevelFlowState newState, NetworkUtils.Reader stateChangeData)
        {
            // Applies a broadcast change at once, bypassing the pending request and the host
            // checks of RequestStateChange.
            DoStateChangeInternal(newState, stateChangeData);
        }

        public void OnNotifyActivateOvertime()
        {
            // Receiving side of ActivateOvertime; it applies overtime without the host check and
            // without sending anything back.
            ActivateOvertimeInternal();
        }

        /// <summary>
        /// Order of steps: OnLeave on the old state, its end time stamped, the new state's start
        /// stamped and end zeroed, OnEnter with the payload, then OnStateChanged and the lobby.
        /// Handlers therefore already see CurrentState as the new state.
        /// </summary>
        private void DoStateChangeInternal(ELevelFlowState requestedState, NetworkUtils.Reader stateChangeData)
        {
            // Get all info needed for the transition
            LevelFlowState currentState = m_stateEntries[(int)m_currentState].State;
            LevelFlowState nextState = m_stateEntries[(int)requestedState].State;
            double transitionTime = GameTime.Time;

            // Leave current state
            if (currentState != null)
            {
                currentState.OnLeave();
            }

            // Update current state's end time
            m_stateEntries[(int)m_currentState].StateEndTime = transitionTime;

            // Update state tracking
            ELevelFlowState oldState = m_currentState;
            m_currentState = requestedState;
            m_stateEntries[(int)requestedState].StateStartTime = transitionTime;
            m_stateEntries[(int)requestedState].StateEndTime = 0.0f;

            // Enter next state
            if (nextState != null)
            {
                nextState.OnEnter(stateChangeData);
            }

            // Notify the custom level code about the change
            if (m_onStateChangedDelegate != null)
            {
                m_onStateChangedDelegate(oldState, requestedState);
            }

            // Notify the network code of the change
            var playerManager = PersonaManager.Instance();
            playerManager.GameLobby.OnLevelFlowStateChanged(oldState, requestedState);
        }

        /// <summary>
        /// Follows the same steps as DoStateChangeInternal, but calls OnCancelled instead of
        /// OnLeave, raises OnStateCancelled and does not notify the lobby.
        /// </summary>
        private void DoStateCancelInternal(ELevelFlowState requestedState, NetworkUtils.Reader stateChangeData)
        {
            // Get all info needed for the transition
            LevelFlowState currentState = m_stateEntries[(int)m_currentState].State;
            LevelFlowState nextState = m_stateEntries[(int)requestedState].State;
            double transitionTime = GameTime.Time;

            // Leave current state
            if (currentState != null)
            {
                currentState.OnCancelled();
            }

            // Update current state's end time
            m_stateEntries[(int)m_currentState].StateEndTime = transitionTime;

            // Update state tracking
            ELevelFlowState oldState = m_currentState;
            m_currentState = requestedState;
            m_stateEntries[(int)requestedState].StateStartTime = transitionTime;
            m_stateEntries[(int)requestedState].StateEndTime = 0.0f;

            // Enter next state
            if (nextState != null)
            {
                nextState.OnEnter(stateChangeData);
            }

            // Notify the custom level code about the cancellation
            if (m_onStateCancelledDelegate != null)
            {
                m_onStateCancelledDelegate(oldState, requestedState);
            }
        }

        /// <summary>
        /// The overtime notifications are raised in every mode, but the overtime and timer-started
        /// action lists run only outside Elimination, both with one new GDContext.
        /// </summary>
        protected virtual void ActivateOvertimeInternal()
        {
            // Notify game design
            m_overtimeActivated = true;
            GDEventSystem.Instance().RegisterGameModeNotification((int)EUiNotification.OvertimeActivated, 0, null);
            GDEventSystem.Instance().RegisterLevelFlowNotification((int)LevelFlowNotification.Overtime, 0, null);

            // Execute the rest of the custom logic
            LevelLoadingContext context = LevelLoadingContext.Instance();
            if (context.GameMode != EGameMode.Elimination && m_gameModeProperties != null)
            {
                GDContext gdContext = new GDContext();
                if (m_gameModeProperties.OvertimeTriggeredActions != null)
                {
                    m_gameModeProperties.OvertimeTriggeredActions.Execute(ref gdContext);
                }

                if (m_gameModeProperties.TimerStartedActions != null)
                {
                    m_gameModeProperties.TimerStartedActions.Execute(ref gdContext);
                }
            }
        }
    }
}
