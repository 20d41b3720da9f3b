/*
 * Runs a per-player state machine whose states are PlayerFlowState objects held in an array
 * indexed by EPlayerFlowState. A subclass fills the array in RegisterPlayerFlowStates during
 * Initialise, which must run before Start, Update or any state lookup because the array is created
 * there. Changes are queued by RequestStateChange and applied at the end of the next Update, or
 * applied at once by OnReceivePlayerFlowStateChange when a peer's message arrives; both end in
 * DoStateChangeInternal. Restart uses a separate cancel path, and engine events such as vehicle
 * destruction are forwarded to the current state.
 */
using UnityEngine;

namespace GameDesign
{
    public abstract class PlayerFlow
    {
        public delegate void OnStateChangedDelegate(
            EPlayerFlowState previousState,
            EPlayerFlowState newState
        );

        /// <summary>
        /// The reader and writer are created once and reused for every state change: m_writer backs
        /// StartStateChangeData, and m_reader replays queued data in Update.
        /// </summary>
        public PlayerFlow(GDPlayerFlowComponent playerFlowComponent)
        {
            m_playerFlowComponent = playerFlowComponent;

            m_reader = new NetworkUtils.Reader();
            m_writer = new NetworkUtils.Writer();
        }

        /// <summary>
        /// Releases the camera and post-process logic made in Initialise; each is skipped while its
        /// field is still null, as it is before Initialise.
        /// </summary>
        public virtual void OnDestroy()
        {
            Engine.CameraManager cameraManager = Engine.CameraManager.Instance();

            if (m_playerCameraLogic != null)
            {
                cameraManager.DestroyCameraLogic(m_playerCameraLogic);
            }

            if (m_playerPostProcessLogic != null)
            {
                cameraManager.DestroyPostProcessLogic(m_playerPostProcessLogic);
            }
        }

        public GDPlayerFlowComponent PlayerFlowComponent
        {
            get { return m_playerFlowComponent; }
        }

        public EPlayerFlowState CurrentState
        {
            get { return m_currentState; }
        }

        public event OnStateChangedDelegate OnStateChanged
        {
            add { m_onStateChangedDelegate += value; }
            remove { m_onStateChangedDelegate -= value; }
        }

        public event OnStateChangedDelegate OnStateCancelled
        {
            add { m_onStateCancelledDelegate += value; }
            remove { m_onStateCancelledDelegate -= value; }
        }

        /// <summary>
        /// Seconds spent in the current state, summed from Time.deltaTime in Update and reset to
        /// zero each time a state is entered.
        /// </summary>
        public float CurrentStateTime
        {
            get { return m_stateEntries[(int)m_currentState].StateTime; }
        }

        public Engine.CameraLogic PlayerCameraLogic
        {
            get { return m_playerCameraLogic; }
        }

        public Engine.Graphics.PostProcessLogic PlayerPostProcessLogic
        {
            get { return m_playerPostProcessLogic; }
        }

        /// <summary>
        /// Returns whatever was registered for that id, or null if nothing was registered for it.
        /// </summary>
        public PlayerFlowState GetState(EPlayerFlowState state)
        {
            return m_stateEntries[(int)state].State;
        }

        protected abstract void RegisterPlayerFlowStates();

        /// <summary>
        /// The camera follows the entrant that owns this component's object; the result is kept so
        /// OnDestroy can release it.
        /// </summary>
        protected virtual void CreatePlayerCameraLogic()
        {
            Engine.CameraManager cameraManager = Engine.CameraManager.Instance();
            CameraLogicTopDown cameraLogic = cameraManager.CreateCameraLogic<CameraLogicTopDown>();
            cameraLogic.SetTargetEntrant(m_playerFlowComponent.Object.Context.Owner);
            m_playerCameraLogic = cameraLogic;
        }

        protected virtual void CreatePlayerPostProcessLogic()
        {
            Engine.CameraManager cameraManager = Engine.CameraManager.Instance();
            PostProcessLogicTopDown postProcessLogic = cameraManager.CreatePostProcessLogic<PostProcessLogicTopDown>(
                Gameplay.LevelFlow.Instance().PostProcesLogicTemplate);

            postProcessLogic.SetTargetEntrant(m_playerFlowComponent.Object.Context.Owner);
            m_playerPostProcessLogic = postProcessLogic;
        }

        /// <summary>
        /// Registering the same id twice replaces the earlier state object; ids never registered
        /// keep a null state, which Update, RequestFinish and the transition methods skip.
        /// </summary>
        protected void RegisterState(EPlayerFlowState stateId, PlayerFlowState state)
        {
            m_stateEntries[(int)stateId].State = state;
        }

        /// <summary>
        /// One slot per state id: the registered state object and the time summed since that state
        /// was last entered. A state that is not current keeps its last time until it is entered
        /// again.
        /// </summary>
        private struct StateEntry
        {
            public PlayerFlowState State;
            public float StateTime;
        }

        /// <summary>
        /// The array must exist before RegisterPlayerFlowStates writes into it, so this order
        /// cannot be swapped.
        /// </summary>
        public virtual void Initialise()
        {
            // Create the state entries
            m_stateEntries = new StateEntry[Engine.EnumUtils.Count<EPlayerFlowState>()];
            RegisterPlayerFlowStates();
            CreatePlayerCameraLogic();
            CreatePlayerPostProcessLogic();
        }

        public virtual void Start()
        {
            // Enters Init directly, without the request queue or a network message, so every
            // instance does this on its own.
            DoStateChangeInternal(EPlayerFlowState.Init);
        }

        public virtual void Restart()
        {
            GDEntrantObject entrant = m_playerFlowComponent.Object.Context.Owner;
            Player.Persona persona = entrant.Persona;
            // Persona data flagged for event reset is cleared before the flow goes back to Init.
            persona.DataManager.Reset(Engine.DataAccessSystem.DataAccessPropertyFlags.EventReset);
            // The cancel path runs even when the flow is already in Init, so Init's OnEnter runs
            // again; a change queued before this call is not cleared and is applied on the next
            // Update.
            DoStateCancelInternal(EPlayerFlowState.Init);
        }

        /// <summary>
        /// Ignored once in Finished. The current state hears of the request first; the Playing
        /// states here request Finished themselves on the owner, so the fallback below only goes
        /// out when nothing is queued after that.
        /// </summary>
        public virtual void RequestFinish(bool generateFakeScore)
        {
            if (m_currentState != EPlayerFlowState.Finished)
            {
                PlayerFlowState state = m_stateEntries[(int)m_currentState].State;

                if (state != null)
                {
                    state.OnRequestFinish(generateFakeScore);
                }

                if (m_requestedNewState == EPlayerFlowState.Invalid)
                {
                    RequestStateChange(EPlayerFlowState.Finished);
                }
            }
        }

        /// <summary>
        /// Each frame the current state updates, its timer advances, then any queued change is
        /// applied. A change requested during OnUpdate is therefore applied in the same call: Init
        /// requests StartingBlocks on its first update, and StartingBlocks is entered before Update
        /// returns, with its timer at 0.
        /// </summary>
        public virtual void Update()
        {
            PlayerFlowState state = m_stateEntries[(int)m_currentState].State;
            if (state != null)
            {
                state.OnUpdate();
            }

            m_stateEntries[(int)m_currentState].StateTime += Time.deltaTime;

            if (m_requestedNewState != EPlayerFlowState.Invalid)
            {
                if (m_requestedNewStateData != null)
                {
                    // Data built with StartStateChangeData begins with a true flag; reading it off
                    // leaves OnEnter's reader at the payload, the same place
                    // OnReceivePlayerFlowStateChange leaves it.
                    m_reader.ReplaceDataWithWriter(m_requestedNewStateData);
                    m_reader.ReadBoolean();

                    DoStateChangeInternal(m_requestedNewState, m_reader);
                }
                else
                {
                    DoStateChangeInternal(m_requestedNewState);
                }

                // Clearing the request lets RequestStateChange accept a new one.
                m_requestedNewState = EPlayerFlowState.Invalid;
                m_requestedNewStateData = null;
            }
        }

        public virtual void OnVehicleBecomesValid()
        {
            PlayerFlowState state = m_stateEntries[(int)m_currentState].State;
            state.OnVehicleBecomesValid();
        }

        /// <summary>
        /// Returns the one shared writer, cleared and primed with the flag that marks data as
        /// present. Fill it and pass it to RequestStateChange; the request keeps this writer object
        /// rather than a copy, so calling this again before the next Update clears the queued data.
        /// </summary>
        public NetworkUtils.Writer StartStateChangeData()
        {
            m_writer.Clear();
            m_writer.Write(true);
            return m_writer;
        }

        public void RequestStateChange(EPlayerFlowState newState, NetworkUtils.Writer stateChangeData = null)
        {
            // Only the first request per frame is kept; later ones are dropped until Update
            // applies it. A request for the current state is dropped too.
            if (m_requestedNewState != EPlayerFlowState.Invalid ||
                newState == m_currentState)
            {
                return;
            }

            PlayerFlowState state = m_stateEntries[(int)m_currentState].State;
            // With no state registered, the change counts as owner-controlled.
            bool isTransitionControlledByOwner = state == null ||
                                                 state.IsTransitionControlledByOwner();
            bool isLocallyControlled = m_playerFlowComponent.IsLocallyControlled;
            // The owner may always request; other instances may only leave a state that is not
            // owner-controlled. A remote copy in a Playing state drops the request, while a remote
            // copy in Init queues it.
            bool canTransition = (isLocallyControlled || !isTransitionControlledByOwner);

            if (canTransition)
            {
                m_requestedNewState = newState;
                m_requestedNewStateData = stateChangeData;

                bool isNetworked = m_playerFlowComponent.IsNetworkActive;

                // Changes that are not owner-controlled are not sent, so each instance makes them
                // itself, as Init's OnUpdate does.
                bool networkedStateChanged = (isLocallyControlled && isTransitionControlledByOwner);
                if (isNetworked && networkedStateChanged)
                {
                    NetworkUtils.Writer writer =
                        m_playerFlowComponent.StartStartPlayerFlowStateChangeMessage(
                            newState);

                    // make sure there is some data sent with this state change
                    if (m_requestedNewStateData != null)
                    {
                        // The queued data already begins with its true flag; otherwise the lone
                        // false below tells the receiver no payload follows.
                        writer.Write(m_requestedNewStateData);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    m_playerFlowComponent.SendPlayerFlowStateChange(writer);
                }
            }
        }

        public virtual void OnVehicleDestroyed(
            GDStatusChangeType statusChangeType,
            ref GDContext context)
        {
            PlayerFlowState state = m_stateEntries[(int)m_currentState].State;
            if (state != null)
            {
                state.OnVehicleDestroyed(statusChangeType, ref context);
            }
        }

        public virtual void OnCustomEventTriggered(
            GDActionCustomEvent.ECustomEvent type,
            ref GDContext context
        )
        {
            PlayerFlowState state = m_stateEntries[(int)m_currentState].State;
            if (state != null)
            {
                state.OnCustomEventTriggered(type, ref context);
            }
        }

        /// <summary>
        /// Applies a peer's change at once, skipping the queue and the ownership check. The first
        /// boolean tells whether a payload follows; without one, OnEnter gets null.
        /// </summary>
        public void OnReceivePlayerFlowStateChange(EPlayerFlowState newState, NetworkUtils.Reader stateChangeData)
        {
            bool includesData = stateChangeData.ReadBoolean();
            if (includesData)
            {
                DoStateChangeInternal(newState, stateChangeData);
            }
            else
            {
                DoStateChangeInternal(newState);
            }
        }

        /// <summary>
        /// Entering the current state does nothing. The old state's OnLeave runs while CurrentState
        /// still names it; the new state becomes current with its timer at 0 before its OnEnter,
        /// and listeners hear of the change last.
        /// </summary>
        private void DoStateChangeInternal(EPlayerFlowState requestedState, NetworkUtils.Reader stateChangeData = null)
        {
            if (m_currentState != requestedState)
            {
                PlayerFlowState currentStateObject = m_stateEntries[(int)m_currentState].State;
                PlayerFlowState requestedStateObject = m_stateEntries[(int)requestedState].State;

                if (currentStateObject != null)
                {
                    currentStateObject.OnLeave();
                }
                    
                EPlayerFlowState previousState = m_currentState;
                m_currentState = requestedState;

                m_stateEntries[(int)requestedState].StateTime = 0.0f;

                if (requestedStateObject != null)
                {
                    requestedStateObject.OnEnter(stateChangeData);
                }

                if (m_onStateChangedDelegate != null)
                {
                    m_onStateChangedDelegate.Invoke(previousState, requestedState);
                }
            }
        }

        /// <summary>
        /// Differs from DoStateChangeInternal in having no same-state check, calling OnCancelled
        /// instead of OnLeave, and raising OnStateCancelled instead of OnStateChanged.
        /// </summary>
        private void DoStateCancelInternal(EPlayerFlowState requestedState, NetworkUtils.Reader stateChangeData = null)
        {
            PlayerFlowState currentStateObject = m_stateEntries[(int)m_currentState].State;
            PlayerFlowState requestedStateObject = m_stateEntries[(int)requestedState].State;

            if (currentStateObject != null)
            {
                currentStateObject.OnCancelled();
            }

            EPlayerFlowState previousState = m_currentState;
            m_currentState = requestedState;

            m_stateEntries[(int)requestedState].StateTime = 0.0f;

            if (requestedStateObject != null)
            {
                requestedStateObject.OnEnter(stateChangeData);
            }

            if (m_onStateCancelledDelegate != null)
            {
                m_onStateCancelledDelegate.Invoke(previousState, requestedState);
            }
        }

        protected GDPlayerFlowComponent m_playerFlowComponent;

        /// <summary>
        /// Invalid until Start enters Init.
        /// </summary>
        private EPlayerFlowState m_currentState = EPlayerFlowState.Invalid;
        /// <summary>
        /// Invalid means no change is queued.
        /// </summary>
        private EPlayerFlowState m_requestedNewState = EPlayerFlowState.Invalid;
        /// <summary>
        /// Indexed by the int value of EPlayerFlowState and sized by its member count; null until
        /// Initialise.
        /// </summary>
        private StateEntry[] m_stateEntries;
        private OnStateChangedDelegate m_onStateChangedDelegate;
        private OnStateChangedDelegate m_onStateCancelledDelegate;
        /// <summary>
        /// Payload for the queued change, or null when it carries none.
        /// </summary>
        private NetworkUtils.Writer m_requestedNewStateData;

        private NetworkUtils.Reader m_reader;
        private NetworkUtils.Writer m_writer;

        protected Engine.CameraLogic m_playerCameraLogic;
        protected Engine.Graphics.PostProcessLogic m_playerPostProcessLogic;
    }

    public class PlayerFlowState
    {
        /// <summary>
        /// m_entrant is null when the component's object is not a GDEntrantObject.
        /// </summary>
        public PlayerFlowState(PlayerFlow playerFlow)
        {
            m_playerFlow = playerFlow;
            m_entrant = playerFlow.PlayerFlowComponent.Object as GDEntrantObject;
        }

        public bool IsLocallyControlled
        {
            get { return m_playerFlow.PlayerFlowComponent.IsLocallyControlled; }
        }

        /// <summary>
        /// True means only the locally controlled instance may request a change out of this state
        /// and that change is sent to peers; false lets any instance request it and keeps it local.
        /// </summary>
        public virtual bool IsTransitionControlledByOwner()
        {
            return true;
        }

        /// <summary>
        /// activationParameters is null when the change carried no data.
        /// </summary>
        public virtual void OnEnter(NetworkUtils.Reader activationParameters)
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnLeave()
        {
        }

        public virtual void OnVehicleBecomesValid()
        {
        }

        public virtual void OnCancelled()
        {
        }

        public virtual void OnRequestFinish(bool generateFakeScore)
        {
        }

        public virtual void OnVehicleDestroyed(
            GDStatusChangeType statusChangeType,
            ref GDContext context
        )
        {
        }

        public virtual void OnCustomEventTriggered(
            GDActionCustomEvent.ECustomEvent type,
            ref GDContext context
        )
        {
        }

        /// <summary>
        /// Each mutator whose value is exactly 0 turns off the matching abilities, registered under
        /// the flow component. With Abilities at 0 both secondary and tertiary abilities are
        /// disabled, while PrimaryWeapon at 0.5 leaves the primary one on. A missing or invalid
        /// vehicle gets nothing.
        /// </summary>
        public void SetupMutatorModifications(GDVehicleObject vehicle)
        {
            if (vehicle != null && vehicle.IsValid)
            {
                LevelLoadingContext loadingContext = LevelLoadingContext.Instance();

                if (loadingContext.GetMutator(Gameplay.Mutator.MutatorType.UltimateChargeModifier) == 0.0f)
                {
                    vehicle.Modifications.EnableModification(GDModification.DisableMegaAbility, m_playerFlow.PlayerFlowComponent);
                }

                if (loadingContext.GetMutator(Gameplay.Mutator.MutatorType.Abilities) == 0.0f)
                {
                    vehicle.Modifications.EnableModification(GDModification.DisableSecondaryAbility, m_playerFlow.PlayerFlowComponent);
                    vehicle.Modifications.EnableModification(GDModification.DisableTertiaryAbility, m_playerFlow.PlayerFlowComponent);
                }

                if (loadingContext.GetMutator(Gameplay.Mutator.MutatorType.PrimaryWeapon) == 0.0f)
                {
                    vehicle.Modifications.EnableModification(GDModification.DisablePrimaryAbility, m_playerFlow.PlayerFlowComponent);
                }
            }
        }

        protected PlayerFlow m_playerFlow;
        protected GDEntrantObject m_entrant;
    }
}
