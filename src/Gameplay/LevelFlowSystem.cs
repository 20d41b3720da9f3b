/*
 * Game subsystem that creates a level flow object for the loaded game mode, updates it each frame,
 * and passes its state changes on to listeners and to every registered game object. Restart and
 * finish are run by the host. The host applies them locally and notifies clients. A networked
 * client only sends a request; the host then runs the action and broadcasts the matching notify
 * command back to clients. The level flow builds state-change, overtime and roster messages
 * through this class, and payloads received for them are handed back to it. The flow starts only
 * after the level game state reports it has finished activating.
 */
using GameDesign;
using Engine;
using Gameplay;
using Engine.UI;

namespace Gameplay
{
    public class LevelFlowSystem : GameSubsystem
    {
        /// <summary>
        /// Assigned by the constructor and cleared in OnDestroy, so the most recently constructed
        /// instance wins and Instance() returns null once it is destroyed.
        /// </summary>
        private static LevelFlowSystem s_instance;

        /// <summary>
        /// Chosen in Initialise from the game mode. A mode with no case leaves it null, and every
        /// later member of this class dereferences it without a check.
        /// </summary>
        private LevelFlow m_levelFlow;

        public delegate void OnRestartFlowDelegate();
        /// <summary>
        /// Invoked by RestartFlowInternal after the level flow has restarted and before registered
        /// objects and the HUD are told.
        /// </summary>
        private OnRestartFlowDelegate m_restartFlowDelegate;
        public event OnRestartFlowDelegate OnRestartFlow
        {
            add { m_restartFlowDelegate += value; }
            remove { m_restartFlowDelegate -= value; }
        }

        public delegate void OnEntrantFinishDelegate(GDEntrantObject entrant);

        public delegate void OnEnterStateDelegate();
        /// <summary>
        /// The enter-state delegates are raised from OnStateChangedDelegate and set to null in
        /// OnDestroy, which drops any handlers still attached.
        /// </summary>
        private OnEnterStateDelegate m_onEnterIntro;
        public event OnEnterStateDelegate OnEnterIntro
        {
            add { m_onEnterIntro += value; }
            remove { m_onEnterIntro -= value; }
        }

        /// <summary>
        /// Raised only on entering ELevelFlowState.EliminationCountdown.
        /// </summary>
        private OnEnterStateDelegate m_onEnterCountdown;
        public event OnEnterStateDelegate OnEnterCountdown
        {
            add { m_onEnterCountdown += value; }
            remove { m_onEnterCountdown -= value; }
        }

        private OnEnterStateDelegate m_onEnterPlaying;
        public event OnEnterStateDelegate OnEnterPlaying
        {
            add { m_onEnterPlaying += value; }
            remove { m_onEnterPlaying -= value; }
        }

        private OnEnterStateDelegate m_onEnterOutro;
        public event OnEnterStateDelegate OnEnterOutro
        {
            add { m_onEnterOutro += value; }
            remove { m_onEnterOutro -= value; }
        }

        private OnEnterStateDelegate m_onEnterVehicleSelection;
        public event OnEnterStateDelegate OnEnterVehicleSelection
        {
            add { m_onEnterVehicleSelection += value; }
            remove { m_onEnterVehicleSelection -= value; }
        }

        public LevelFlowSystem()
        {
            s_instance = this;
        }

        public static LevelFlowSystem Instance()
        {
            return s_instance;
        }

        public LevelFlow LevelFlow { get { return m_levelFlow; } }
        public ELevelFlowState GetCurrentState() { return m_levelFlow.CurrentState; }
        public double GetCurrentStateTime() { return m_levelFlow.CurrentStateTime; }

        // Actions.

        public void RestartFlow()
        {
            // On the host the restart runs immediately, and clients are told only when networking
            // is active.
            if (IsHost)
            {
                RestartFlowInternal();
                if (IsNetworkActive) SendNetworkMessageToClients((uint)ENetCommand.NotifyRestartFlow);                
            }
            else if (IsNetworkActive)
            {                
                // The client does not restart here. Its restart arrives later as NotifyRestartFlow
                // from the host, and without an active network the call does nothing.
                SendNetworkMessageToHost((uint)ENetCommand.RequestRestartFlow);
            }            
        }
        
        public void FinishFlow()
        {
            if (IsHost)
            {
                FinishFlowInternal();
                if (IsNetworkActive) SendNetworkMessageToClients((uint)ENetCommand.NotifyFinishFlow);
            }
            else if (IsNetworkActive)
            {
                SendNetworkMessageToHost((uint)ENetCommand.RequestFinishFlow);
            }
        }

        /// <summary>
        /// Numeric values follow declaration order and travel as command IDs, so inserting or
        /// reordering members changes what each ID means to a peer.
        /// </summary>
        private enum ENetCommand : byte
        {
            RequestRestartFlow,
            NotifyRestartFlow,
            RequestFinishFlow,
            NotifyFinishFlow,
            LevelFlowStateChange,
            NotifyActivateOvertime,
            NotifyRosterUpdate
        }

        public override void Initialise()
        {
            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
            EGameMode gm = loadingContext.GameMode;
            switch (gm)
            {
                case EGameMode.Race:
                    m_levelFlow = new LevelFlowRace(this);
                    break;
                case EGameMode.TeamDeathmatch:
                    m_levelFlow = new LevelFlowTeamDeathmatch(this);
                    break;
                case EGameMode.Bounty:
                    m_levelFlow = new LevelFlowBounty(this);
                    break;
                case EGameMode.CaptureTheFlag:
                    m_levelFlow = new LevelFlowCaptureTheFlag(this);
                    break;
                case EGameMode.BombDelivery:
                    m_levelFlow = new LevelFlowBombDelivery(this);
                    break;
                case EGameMode.Territory:
                    m_levelFlow = new LevelFlowTerritory(this);
                    break;
                case EGameMode.Debug:
                    m_levelFlow = new LevelFlowDebug(this);
                    break;
                case EGameMode.Elimination:
                    m_levelFlow = new LevelFlowElimination(this);
                    break;
                case EGameMode.LocalDeathmatch:
                    m_levelFlow = new LevelFlowLocalDeathmatch(this);
                    break;
                case EGameMode.TutorialRace:
                    m_levelFlow = new LevelFlowTutorialRace(this);
                    break;
                case EGameMode.TutorialBattle:
                    m_levelFlow = new LevelFlowTutorialBattle(this);
                    break;
            }

            // The flow is initialised before this class subscribes to it, so any state change
            // raised during its Initialise does not reach OnStateChangedDelegate.
            m_levelFlow.Initialise();
            m_levelFlow.OnStateChanged += OnStateChangedDelegate;

            GameStateLevel levelState = GameStateLevel.Instance();
            if (levelState != null)
            {
                // Start is deferred to this callback. If GameStateLevel has no instance, nothing
                // here ever starts the flow.
                levelState.OnAfterFinishedActivating += OnLevelStateFinishedInitialising;
            }
        }

        public override void OnDestroy()
        {
            GameStateLevel levelState = GameStateLevel.Instance();
            if (levelState != null)
            {
                levelState.OnAfterFinishedActivating -= OnLevelStateFinishedInitialising;
            }

            // Unsubscribe before the flow is destroyed so that state changes raised during its
            // teardown do not reach this class.
            m_levelFlow.OnStateChanged -= OnStateChangedDelegate;

            m_onEnterIntro = null;
            m_onEnterCountdown = null;
            m_onEnterPlaying = null;
            m_onEnterOutro = null;
            m_onEnterVehicleSelection = null;

            m_levelFlow.OnDestroy();

            s_instance = null;
        }

        public override void Update()
        {
            m_levelFlow.Update();
        }

        public override GDUpdateType GetRequiredUpdates()
        {
            return GDUpdateType.Update;
        }

        public NetworkUtils.Writer StartLevelFlowStateChangeMessage(ELevelFlowState newState)
        {
            NetworkUtils.Writer writer = StartNetworkMessage();

            // The state byte comes first, matching the ReadByte in the LevelFlowStateChange case
            // of OnReceiveNetworkMessage. The caller writes everything after it, and the level
            // flow reads it back.
            writer.Write((byte)newState);

            return writer;
        }

        public NetworkUtils.Writer StartLevelFlowRosterUpdateMessage()
        {
            // There is no header byte, so the whole payload belongs to the level flow's
            // OnReceiveRosterUpdate.
            NetworkUtils.Writer writer = StartNetworkMessage();
            return writer;
        }

        public void SendLevelFlowStateChange(NetworkUtils.Writer userData)
        {
            // No host check is made here, so callers decide when to broadcast.
            SendNetworkMessageToClients((uint)ENetCommand.LevelFlowStateChange, userData);
        }

        public void SendLevelFlowOvertimeActivate()
        {
            SendNetworkMessageToClients((uint)ENetCommand.NotifyActivateOvertime);
        }

        public void SendLevelFlowRosterUpdate(NetworkUtils.Writer writer)
        {
            SendNetworkMessageToClients((uint)ENetCommand.NotifyRosterUpdate, writer);
        }
        
        public override void OnReceiveNetworkMessage(uint commandID, NetworkUtils.Reader reader)
        {
            // Only the low byte of the ID is kept. For example, 0x105 becomes 5, which is
            // NotifyActivateOvertime. Values outside the enum match no case and are ignored.
            ENetCommand command = (ENetCommand)(byte)commandID;
            switch (command)
            {
                case ENetCommand.RequestRestartFlow:
                    RestartFlowInternal();
                    // Request commands are acted on by whoever receives them, and then rebroadcast
                    // as notify commands so clients apply the same action.
                    SendNetworkMessageToClients((uint)ENetCommand.NotifyRestartFlow);
                    break;
                case ENetCommand.NotifyRestartFlow:
                    RestartFlowInternal();
                    break;
                case ENetCommand.RequestFinishFlow:
                    FinishFlowInternal();
                    SendNetworkMessageToClients((uint)ENetCommand.NotifyFinishFlow);
                    break;
                case ENetCommand.NotifyFinishFlow:
                    FinishFlowInternal();
                    break;
                case ENetCommand.LevelFlowStateChange:
                    // Reads the byte written by StartLevelFlowStateChangeMessage. The reader is
                    // then passed on, positioned at the caller's payload.
                    ELevelFlowState state = (ELevelFlowState)reader.ReadByte();
                    m_levelFlow.OnReceiveLevelFlowStateChange(state, reader);
                    break;
                case ENetCommand.NotifyActivateOvertime:
                    m_levelFlow.OnNotifyActivateOvertime();
                    break;
                case ENetCommand.NotifyRosterUpdate:
                    m_levelFlow.OnReceiveRosterUpdate(reader);
                    break;
            }
        }

        private void RestartFlowInternal()
        {
            // The order is the level flow first, then OnRestartFlow subscribers, then registered
            // objects, then the HUD. Later steps can therefore see the flow already reset.
            m_levelFlow.Restart();
            if (m_restartFlowDelegate != null)
            {
                m_restartFlowDelegate.Invoke();
            }

            // Null registry entries are skipped.
            foreach (GDObject gdObj in GDObjectRegistry.Instance().Registry.Values)
            {
                if (gdObj != null)
                {
                    gdObj.NotifyRestartLevelFlow();
                }
            }

            OverlaySystem overlaySys = OverlaySystem.Instance();
            if (overlaySys != null)
            {
                UiPage hudPage = overlaySys.GetPageById(UI.OP_HUD.c_pageId);
                // The HUD is notified only when the page with that ID exists and is an OP_HUD. The
                // is check also covers a null page.
                if (hudPage is UI.OP_HUD)
                {
                    UI.OP_HUD mpHudPage = hudPage as UI.OP_HUD;
                    mpHudPage.OnRestartLevelFlow();
                }
            }
        }

        private void FinishFlowInternal()
        {
            // This only requests a finish from the level flow. Any resulting state change comes
            // back through OnStateChanged.
            m_levelFlow.RequestFinish();
        }

        public void OnLevelStateFinishedInitialising()
        {
            m_levelFlow.Start();
        }

        public void OnStateChangedDelegate(ELevelFlowState previousState, ELevelFlowState newState)
        {
            // Init raises no event. Every new state, including Init, still reaches the registered
            // objects below.
            switch (newState)
            {
                case ELevelFlowState.Init:
                    break;
                case ELevelFlowState.Intro:
                    if (m_onEnterIntro != null) m_onEnterIntro();
                    break;
                case ELevelFlowState.EliminationCountdown:
                    if (m_onEnterCountdown != null) m_onEnterCountdown();
                    break;
                case ELevelFlowState.Playing:
                    if (m_onEnterPlaying != null) m_onEnterPlaying();
                    break;
                case ELevelFlowState.Outro:
                    if (m_onEnterOutro != null) m_onEnterOutro();
                    break;
                case ELevelFlowState.VehicleSelection:
                    if (m_onEnterVehicleSelection != null) m_onEnterVehicleSelection();
                    break;
            }

            // Objects are notified after the state-specific event, so those handlers run first.
            foreach (GDObject gdObj in GDObjectRegistry.Instance().Registry.Values)
            {
                if (gdObj != null)
                {
                    gdObj.NotifyLevelFlowStateChanged(newState);
                }
            }
        }
    }
}
