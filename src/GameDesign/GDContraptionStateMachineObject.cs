/*
 * Hosts a state machine instance built from the contraption asset and feeds it the object's
 * events. Initialise creates the instance and subscribes to its state changes, and OnBecomeValid
 * activates it. Update, tick and physics tick callbacks drive it, and collision and trigger
 * callbacks reach it only while the object is valid. SetStateMachineState routes transitions: the
 * controlling machine transitions and broadcasts a notify message. Any other machine sends a
 * request to the owner, which transitions and broadcasts in turn.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDContraptionStateMachineObject : GDContraptionObject
    {
        /// <summary>
        /// Numbered after the base contraption's track message types.
        /// </summary>
        protected enum EContraptionStateMachineNetMessageType
        {
            RequestStateMachineStateChange = GDContraption.ETrackNetMessageType.TypesCount + 0,
            NotifyStateMachineStateChange = GDContraption.ETrackNetMessageType.TypesCount + 1,
        }


        #region Inspector

        [SerializeField]
        private GDContraptionStateMachine m_contraptionAsset = null;

        #endregion


        #region Private data

        private GDStateMachineInstance m_stateMachineInstance = null;

        #endregion


        #region Properties

        public override GDContraption ContraptionAsset { get { return m_contraptionAsset; } }
        public GDContraptionStateMachine Contraption { get { return m_contraptionAsset; } }

        /// <summary>
        /// Before Initialise creates the instance, these report 0 and a placeholder name.
        /// </summary>
        public int CurrentStateHash { get { return m_stateMachineInstance == null ? 0 : m_stateMachineInstance.CurrentStateNameHash; } }
        public string CurrentStateName { get { return m_stateMachineInstance == null ? "Not Initialised" : m_stateMachineInstance.CurrentStateName; } }

        #endregion


        #region GDContraptionObject overrides

        public override GDKillMarker KillMarkerAsset
        {
            get
            {
                return m_contraptionAsset.KillMarker;
            }
        }

        public override GDKillScreenGraphic KillScreenGraphicAsset
        {
            get
            {
                return m_contraptionAsset.KillScreenGraphic;
            }
        }

        #endregion


        #region GDObject implementation

        public override GDObjectCategory GetObjectCategory()
        {
            return m_contraptionAsset.Category;
        }

        #endregion


        #region GDContraptionObject Implementation

        /// <summary>
        /// Creates the instance and hooks its state change notifications. Later methods dereference
        /// the instance, so this must run first.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            m_stateMachineInstance = new GDStateMachineInstance(m_contraptionAsset.StateMachine);
            m_stateMachineInstance.OnStateChanged += OnStateMachineStateChanged;
        }

        /// <summary>
        /// Activation runs with m_context once the object is valid.
        /// </summary>
        public override void OnBecomeValid()
        {
            base.OnBecomeValid();

            m_stateMachineInstance.Activate(ref m_context);
        }

        #endregion


        #region GDObject Implementation

        /// <summary>
        /// Passes whether this machine controls the contraption.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();

            m_stateMachineInstance.Update(ref m_context, IsLocallyControlled);
        }

        public override void Tick()
        {
            base.Tick();

            m_stateMachineInstance.OnTick(ref m_context);
        }

        public override void FixedUpdateObject()
        {
            base.FixedUpdateObject();

            m_stateMachineInstance.OnPhysicsTick(ref m_context);
        }

        protected override GDWeaponEntry GetWeaponEntry()
        {
            return m_contraptionAsset.WeaponEntry;
        }

        /// <summary>
        /// Update is always requested, and FixedUpdate only when the machine has physics tick
        /// actions. This reads the instance, so Initialise must have run first.
        /// </summary>
        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType updates = base.GetRequiredUpdates();
            updates = updates | GDUpdateType.Update;

            if (m_stateMachineInstance.HasPhysicsTickActions)
                updates = updates | GDUpdateType.FixedUpdate;

            return updates;
        }

        public override void NotifyLevelFlowRoundRestart()
        {
            base.NotifyLevelFlowRoundRestart();

            GDContext context = m_context;
            m_contraptionAsset.OnRoundRestart.Execute(ref context);
        }

        public override void NotifyRestartLevelFlow()
        {
            base.NotifyRestartLevelFlow();

            GDContext context = m_context;
            m_contraptionAsset.OnReset.Execute(ref context);
        }

        /// <summary>
        /// Taken from the asset rather than decided per object.
        /// </summary>
        public override bool IsMobile
        {
            get
            {
                return m_contraptionAsset.IsMobile;
            }
        }

        /// <summary>
        /// Collision and trigger events reach the state machine only while the object is valid.
        /// </summary>
        public override void OnObjectCollisionEnter(GDObject obj)
        {
            base.OnObjectCollisionEnter(obj);

            if (IsValid)
            {
                m_stateMachineInstance.OnCollision(ref m_context);
            }
        }

        public override void OnObjectTriggerEnter(GDObject obj)
        {
            base.OnObjectTriggerEnter(obj);

            if (IsValid)
            {
                m_stateMachineInstance.OnEnterTrigger(ref m_context);
            }
        }

        public override void OnObjectTriggerExit(GDObject obj)
        {
            base.OnObjectTriggerExit(obj);

            if (IsValid)
            {
                m_stateMachineInstance.OnExitTrigger(ref m_context);
            }
        }

        #endregion


        #region State Machine Management

        /// <summary>
        /// In a network game, the owner transitions and broadcasts when the context's Self is null
        /// or locally controlled; a context whose Self is controlled elsewhere is ignored here. A
        /// non-owner forwards a request to the owner only when its own locally controlled object
        /// raised it. In a local game, a non-controlled contraption does nothing.
        /// </summary>
        public virtual void SetStateMachineState(int stateNameHash, ref GDContext context)
        {
            if (IsValid)
            {
                if (IsLocallyControlled)
                {
                    // We are in control

                    if (Networking == null)
                    {
                        // Local game

                        // Transition instantly
                        StateMachineStateChangeInternal(stateNameHash, ref context);
                    }
                    else
                    {
                        // Network game

                        // In network games, the contraption gets this method just from the server if somebody requests the transition
                        if (context.Self == null || context.Self.IsLocallyControlled)
                        {
                            // Instantly transition
                            StateMachineStateChangeInternal(stateNameHash, ref context);

                            // Notify everyone else
                            SendNotifyStateMachineStateChange(stateNameHash, ref context);
                        }
                    }
                }
                else
                {
                    // Someone else is controlling this contraption

                    // Does the message originate from me? (not from any actions launch by other objects)
                    if (context.Self != null && context.Self.IsLocallyControlled)
                    {
                        // Request a transition to the owner of the contraption				
                        if (Networking != null)
                        {
                            SendRequestStateMachineStateChange(stateNameHash, ref context);
                        }
                    }
                }
            }
        }

        public virtual int GetStateMachineStateNameHash()
        {
            return m_stateMachineInstance.CurrentStateNameHash;
        }

        /// <summary>
        /// Every path that applies a transition goes through here. The transition uses a context
        /// derived by CalculateContextOnExternalAction rather than the incoming one.
        /// </summary>
        protected virtual void StateMachineStateChangeInternal(int stateNameHash, ref GDContext context)
        {
            GDContext calculatedContext = CalculateContextOnExternalAction(ref context, false);
            m_stateMachineInstance.TransitionTo(stateNameHash, ref calculatedContext);
        }

        #endregion


        #region Network Utils

        /// <summary>
        /// The payload is the state hash followed by the serialized context, and both receivers
        /// read in that order.
        /// </summary>
        private void SendRequestStateMachineStateChange(int stateNameHash, ref GDContext context)
        {
            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionStateMachineNetMessageType.RequestStateMachineStateChange);

            // Serialize
            writer.Write(stateNameHash);
            context.Serialize(writer);

            Networking.SendToObjectOwner(writer);
        }

        private void SendNotifyStateMachineStateChange(int stateNameHash, ref GDContext context)
        {
            NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EContraptionStateMachineNetMessageType.NotifyStateMachineStateChange);

            // Serialize
            writer.Write(stateNameHash);
            context.Serialize(writer);

            Networking.SendToObject(writer);
        }

        /// <summary>
        /// Runs on the owner: applies the requested transition and broadcasts it to all machines.
        /// </summary>
        private void OnReceiveRequestStateMachineStateChange(NetworkUtils.Reader reader)
        {
            int stateNameHash = reader.ReadInt32();

            GDContext context;
            context = new GDContext();
            context.Deserialize(reader);

            StateMachineStateChangeInternal(stateNameHash, ref context);

            if (Networking != null)
            {
                SendNotifyStateMachineStateChange(stateNameHash, ref context);
            }
        }

        /// <summary>
        /// Applies a broadcast transition without sending it again.
        /// </summary>
        private void OnReceiveNotifyStateMachineStateChange(NetworkUtils.Reader reader)
        {
            int stateNameHash = reader.ReadInt32();

            GDContext context;
            context = new GDContext();
            context.Deserialize(reader);

            StateMachineStateChangeInternal(stateNameHash, ref context);
        }

        #endregion


        #region GDEntrantObject overrides

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }

        #endregion


        #region GDObject Implementation

        /// <summary>
        /// After the base class handles the message, any ID not in this class's enum falls through
        /// the switch unchanged.
        /// </summary>
        public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
        {
            base.OnNetworkReceiveMessage(messageTypeID, reader);

            EContraptionStateMachineNetMessageType netMessageType = (EContraptionStateMachineNetMessageType)messageTypeID;
            switch (netMessageType)
            {
                case EContraptionStateMachineNetMessageType.RequestStateMachineStateChange:
                    OnReceiveRequestStateMachineStateChange(reader);
                    break;

                case EContraptionStateMachineNetMessageType.NotifyStateMachineStateChange:
                    OnReceiveNotifyStateMachineStateChange(reader);
                    break;
            }
        }

        #endregion


        #region State machine events receivers

        /// <summary>
        /// Every transition the instance reports on the controlling machine is broadcast, whatever
        /// started it, not only those requested through SetStateMachineState.
        /// </summary>
        private void OnStateMachineStateChanged(int newStateHash, ref GDContext context)
        {
            // Notify other players of the state change
            if (Networking != null && IsLocallyControlled)
            {
                SendNotifyStateMachineStateChange(newStateHash, ref context);
            }
        }

        #endregion
    }
}
