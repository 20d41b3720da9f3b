/*
 * Base behaviour for gameplay objects. Initialise gathers the rigidbody, colliders, audio, sorted
 * gameplay components, FX, model nodes and weapons, registers the object under a computed unique
 * ID, and makes it valid once the level is fully active. Becoming valid wakes the components and
 * subscribes the object to the GDModule update channels whose component events have handlers.
 * External effects such as damage, pushes, states and camera effects come in through public
 * methods that check validity, rebuild a context naming the aggressor, and raise the matching
 * event for components to handle. Unity collision and trigger callbacks become object-level enter,
 * stay and exit notifications; for synchronised vehicles these are routed over the network to the
 * controlling side. Status changes are applied locally or requested from the owner depending on
 * control and affect-mode flags, and the applying side notifies remotes, adding a per-status
 * custom payload.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using NetworkUtils;
using Gameplay;
using Engine.Audio;


namespace GameDesign
{
    /// <summary>
    /// Only one GDObject can exist per GameObject. Subclasses supply the object type, the category
    /// and the network owner entrant. Most per-object state is kept in m_context, and event
    /// dispatch passes a context built from it rather than m_context itself, so handlers see
    /// per-call aggressor and target values.
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class GDObject : MonoBehaviour, IGDObjectProxy
    {
        // ---------------------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------------------
        public static readonly string TagText = "GDObject";

        // ---------------------------------------------------------------------------------
        // Fields
        // ---------------------------------------------------------------------------------
        //
        //
        // Variables
        // -------------------------------------
        protected bool                          m_isInitialised;
        /// <summary>
        /// Set true by OnBecomeValid and false by OnBecomeInvalid. The dispatch methods and the
        /// Unity collision callbacks do nothing while it is false, so an object that never becomes
        /// valid ignores damage, states and contacts.
        /// </summary>
        protected bool                          m_isValid;
        /// <summary>
        /// Set by DisconnectedFromRemote, at most once while valid, and cleared again in
        /// InitialiseObject. While it is set, IsLocallyControlled reports true without asking the
        /// network.
        /// </summary>
        protected bool                          m_disconnectedFromRemote;

        /// <summary>
        /// Hash of the GameObject name, taken once in InitialiseObject. It is not refreshed if the
        /// object is renamed later.
        /// </summary>
        private int                             m_nameHash;
        /// <summary>
        /// Either the network ID or a hash of type, hierarchy position and scene name. It is
        /// recomputed when networking arrives, which is why the registry entry is removed and
        /// re-added around that change.
        /// </summary>
        private int                             m_uniqueID;
        /// <summary>
        /// Tracks whether this object is currently in GDObjectRegistry. Register and Unregister
        /// check it so that neither call happens twice in a row.
        /// </summary>
        private bool                            m_isRegistered;
      
        /// <summary>
        /// Game time at which SetLastAggressor last stored an aggressor. GetLastRecentAggressor
        /// compares the current time against this value.
        /// </summary>
        private double                          m_lastAggressorSetTime;

        // Components
        // -------------------------------------
        protected Transform                     m_transform;
        /// <summary>
        /// Snapshot of the transform, refreshed only by UpdateCachedPositionalData. The Cached
        /// accessors and the Cached transform helpers read these fields instead of the live
        /// Transform, so their results lag until the next refresh.
        /// </summary>
        protected Vector3                       m_cachedPosition;
        protected Quaternion                    m_cachedRotation;
        protected Vector3                       m_cachedScale;
        protected Vector3                       m_cachedCentre;
        protected Vector3                       m_cachedFront;
        /// <summary>
        /// Magnitude of the bounds extents, i.e. half the diagonal of the local mesh bounds box.
        /// For example, bounds of size 2×2×2 have extents (1,1,1), giving a radius of about 1.732
        /// in local units, not scaled.
        /// </summary>
        protected float                         m_cachedRadius;
        protected Vector3                       m_cachedForward;
        protected Vector3                       m_cachedUp;

        /// <summary>
        /// Holds Self, Owner, OwnerVehicle, Parent, targets, aggressors, owned and linked objects,
        /// and the list of intersecting objects. Writes to this field persist; dispatch methods
        /// work on a separate local context variable.
        /// </summary>
        protected GDContext                     m_context;
        /// <summary>
        /// Child GDComponents, sorted by GetUpdateOrder during initialisation. Each one's array
        /// index is also written as its UniqueID, so inserting a component changes the IDs of those
        /// sorted after it.
        /// </summary>
        protected GDComponent[]                 m_gameplayComponents;
        protected GDWeaponComponent[]           m_weaponComponents;
        protected ModelNode[]                   m_modelNodes;
        /// <summary>
        /// Includes FX on inactive children, because it is fetched with includeInactive set to
        /// true.
        /// </summary>
        protected GDFX[]                        m_FXComponents;
        protected Rigidbody                     m_rigidBody;
        /// <summary>
        /// First GDModificationComponent in the sorted component list. When it is null, the
        /// modification-based properties (controllable, drivable, invulnerable, unfindable,
        /// untargettable) all read as disabled.
        /// </summary>
        protected GDModificationComponent       m_modifications;
        /// <summary>
        /// Local-space box around all child meshes, in this object's own coordinates. It always
        /// contains the origin, because the calculation starts from a zero-size box at the origin.
        /// </summary>
        protected Bounds                        m_bounds;
        /// <summary>
        /// Local-space box around all GDHitboxComponent colliders. Zero extents mean there are no
        /// hitboxes, and CachedHitboxCentre then falls back to the mesh centre.
        /// </summary>
        protected Bounds                        m_hitboxBounds;
        protected GDAudioComponent              m_audioComponent;
        protected IGDObjectNetworking           m_networking;
        protected Collider[]                    m_colliders;
        /// <summary>
        /// The collider on the same GameObject as the rigidbody, or null when there is no rigidbody
        /// or no collider on it.
        /// </summary>
        protected Collider                      m_physicsCollider;
        /// <summary>
        /// Runs GDContinuingAction instances over time. Its running count decides whether this
        /// object stays subscribed to the delayed-actions update.
        /// </summary>
        protected ContinuingActionController    m_continuingActionController;
        /// <summary>
        /// Shared by all instances and cleared at the start of every CalculateUniqueID call, so its
        /// contents only mean something during that one call.
        /// </summary>
        protected static List<int>              s_UIDScratchList = new List<int>( 16 );
        /// <summary>
        /// Global counter added to the hash input of objects with no parent, then incremented. Two
        /// root objects with the same type, name, sibling index and scene still get different
        /// inputs, but the result depends on the order in which the IDs are computed.
        /// </summary>
        protected static int                    s_UIDSiblingIndexReplacement = 0;

        // Collision Updates
        // -------------------------------------
        private Dictionary<Collider, bool>      m_triggerKeepAlive;
        /// <summary>
        /// Scratch lists for CleanupTriggerStay. The dictionary cannot be changed while it is being
        /// enumerated, so the keys to remove or reset are collected here first and processed
        /// afterwards.
        /// </summary>
        static List<Collider>                   s_collidersToDeleteScratchList = new List<Collider>(8);
        static List<Collider>                   s_collidersToUpdateScratchList = new List<Collider>(8);

        // Network Serialization
        // -------------------------------------
        private int                             m_networkSerializedDataHash;
        private double                          m_lastNetworkSendTime;

        // Events / Delegates
        // -------------------------------------
        private List<StaggeredUpdate> m_staggeredUpdates;
        /// <summary>
        /// Created on the first RegisterParallelUpdate. OnBecomeValid subscribes to parallel
        /// updates only when this list exists.
        /// </summary>
        private List<ParallelUpdate> m_parallelUpdates;

        // Status
        // -------------------------------------
        private GDObjectStatus                  m_status;
        /// <summary>
        /// True while SetStatusInternal is running. SetStatus calls made during that time, for
        /// example from a status handler, are ignored entirely.
        /// </summary>
        private bool                            m_currentlySettingStatus;
        /// <summary>
        /// Per-status multicast handlers, indexed by the status cast to int. Both arrays are
        /// allocated together on first registration, with one slot per GDObjectStatus value.
        /// </summary>
        private OnSerializeCustomPayload[]      m_onSerializeCustomPayload;
        private OnDeserializeCustomPayload[]    m_onDeserializeCustomPayload;
        /// <summary>
        /// One writer shared by all objects. DoSetStatus clears it before filling it with the
        /// custom payload for each outgoing notify message.
        /// </summary>
        private static NetworkUtils.Writer      s_customPayloadWriter = new NetworkUtils.Writer();

        // Registers
        // -------------------------------------
        private Dictionary<string, int>         m_intValuesRegister;
        private Dictionary<string, float>       m_floatValuesRegister;

        // ---------------------------------------------------------------------------------
        // Constructors / Destructors
        // ---------------------------------------------------------------------------------
        //
        // None

        // ---------------------------------------------------------------------------------
        // Methods - Abstract
        // ---------------------------------------------------------------------------------
        public abstract GDObjectType            GetObjectType();
        public abstract GDObjectCategory        GetObjectCategory();

        /// <summary>
        /// Entrant that owns this object on the network. It is used by IsLocallyControlled and
        /// returned through OnNetworkInitialise; null means there is no owning entrant.
        /// </summary>
        protected abstract GDEntrantObject      GetNetworkOwnerEntrant();

        // ---------------------------------------------------------------------------------
        // Events
        // ---------------------------------------------------------------------------------
        public delegate void ObjectCollisionDelegate( ref GDContext context );
        public event ObjectCollisionDelegate OnObjectCollisionEnterEvent;
        
        /// <summary>
        /// Raised for every Unity collision while valid, even when the other collider has no
        /// GDObject, in which case the context's CurrentAggressor is null.
        /// </summary>
        public delegate void LocalObjectCollisionDelegate( Collision collision, ref GDContext context );
        public event LocalObjectCollisionDelegate OnObjectCollisionEnterLocalEvent;
        public event LocalObjectCollisionDelegate OnObjectCollisionStayLocalEvent;
        public event LocalObjectCollisionDelegate OnObjectCollisionExitLocalEvent;

        /// <summary>
        /// Per-phase hooks that components attach to. GetRequiredUpdates uses whether each hook is
        /// null to choose the update channels to subscribe to.
        /// </summary>
        public delegate void UpdateDelegate();
        public event UpdateDelegate OnPreUpdateComponent;
        public event UpdateDelegate OnUpdateComponent;
        public event UpdateDelegate OnPreFixedUpdateComponent;
        public event UpdateDelegate OnFixedUpdateComponent;
        public event UpdateDelegate OnLateUpdateComponent;

        /// <summary>
        /// Fired at most once per validity period, when DisconnectedFromRemote first runs on a
        /// valid object.
        /// </summary>
        public delegate void DisconnectedFromRemoteDelegate();
        public event DisconnectedFromRemoteDelegate OnDisconnectedFromRemote;
        public delegate void NetworkSessionEndedDelegate();
        public event NetworkSessionEndedDelegate OnNetworkSessionEnded;

        /// <summary>
        /// Handlers receive a context whose aggressor was filled in by
        /// CalculateContextOnExternalAction, plus optional actions passed through from the caller
        /// unchanged.
        /// </summary>
        public delegate void ActivateStateDelegate( GDState state, GDRemoteAffectMode affectMode, ref GDContext context, GDAction onStateEnableAction = null, GDAction onStateDisableAction = null );
        public event ActivateStateDelegate OnActivateState;
        public delegate void DeactivateStateDelegate( GDState state, GDRemoveStateMode removeMode, GDRemoteAffectMode affectMode, ref GDContext context );
        public event DeactivateStateDelegate OnDeactivateState;
        public delegate void DeactivateStateTypeDelegate( GDStateType stateType, GDRemoveStateMode removeMode, GDRemoteAffectMode affectMode, ref GDContext context );
        public event DeactivateStateTypeDelegate OnDeactivateStateType;

        /// <summary>
        /// Raised by DealDamage only while valid. The caller's callback is passed through so
        /// handlers can report back.
        /// </summary>
        public delegate void DealDamageDelegate( float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback );
        public event DealDamageDelegate OnDealDamage;

        public delegate void HealDelegate( float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback );
        public event HealDelegate OnHeal;

        /// <summary>
        /// Raised by IncreaseMegaCharge only while valid. The aggressor is never recorded for this
        /// event.
        /// </summary>
        public delegate void IncreaseMegaChargeDelegate( float amount, ref GDContext context );
        public event IncreaseMegaChargeDelegate OnIncreaseMegaCharge;

        /// <summary>
        /// Position and transform arguments are passed by ref to handlers. SetPosition,
        /// SetTransform and ResetToTransform refresh the cached positional data after raising the
        /// event.
        /// </summary>
        public delegate void SetPositionDelegate( ref Vector3 position, ref GDContext context );
        public event SetPositionDelegate OnSetPosition;
        public delegate void SetVelocityDelegate( ref Vector3 velocity, ref GDContext context );
        public event SetVelocityDelegate OnSetVelocity;
        public delegate void SetTransformDelegate( ref Engine.GenericTransform transform, ref GDContext context );
        public event SetTransformDelegate OnSetTransform;
        public delegate void ResetToTransformDelegate( ref Engine.GenericTransform transform, ref GDContext context );
        public event ResetToTransformDelegate OnResetToTransform;

        /// <summary>
        /// Force arguments are passed by ref. Whether the aggressor is recorded depends on the
        /// force being non-zero.
        /// </summary>
        public delegate void PhysicalPushDelegate( ref Vector3 force, GDOffset offset, ForceMode forceMode, ref GDContext context );
        public event PhysicalPushDelegate OnPhysicalPush;
        public delegate void PhysicalPushDelegateAtLocaltion( ref Vector3 force, ref Vector3 applicationPosition, ForceMode forceMode, ref GDContext context );
        public event PhysicalPushDelegateAtLocaltion OnPhysicalPushAtLocation;
        public delegate void AddExplosionForceDelegate( float force, ref Vector3 source, float radius, float upwardsModifier, ForceMode forceMode, ref GDContext context );
        public event AddExplosionForceDelegate OnAddExplosionForce;
        /// <summary>
        /// Raised by CollisionWithVehicle. The aggressor is recorded only for a positive force from
        /// a non-ally.
        /// </summary>
        public delegate void OnCollisionWithVehicleDelegate(float force, ref GDContext context);
        public event OnCollisionWithVehicleDelegate OnCollisionWithVehicle;

        /// <summary>
        /// Raised by PhysicalRotation. The aggressor is recorded only when the torque is non-zero.
        /// </summary>
        public delegate void PhysicalRotationDelegate( ref Vector3 torque, ForceMode forceMode, ref GDContext context );
        public event PhysicalRotationDelegate OnPhysicalRotation;
        
        /// <summary>
        /// Feedback events (camera shake, pad rumble, screen effects). None of their dispatch
        /// methods record an aggressor.
        /// </summary>
        public delegate void PlayCameraShakeDelegate( Game.CameraShakeEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context );
        public event PlayCameraShakeDelegate OnPlayCameraShake;
        public delegate void StopCameraShakeDelegate( Game.CameraShakeEffect effect, ref GDContext context );
        public event StopCameraShakeDelegate OnStopCameraShake;

        public delegate void PlayPadRumbleDelegate( Game.PadRumbleEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context );
        public event PlayPadRumbleDelegate OnPlayPadRumble;
        public delegate void StopPadRumbleDelegate( Game.PadRumbleEffect effect, ref GDContext context );
        public event StopPadRumbleDelegate OnStopPadRumble;
        
        public delegate void PlayPostProcessScreenEffectDelegate( Game.PostProcessScreenEffect effect, float delay, float playSpeed, ref GDContext context );
        public event PlayPostProcessScreenEffectDelegate OnPlayPostProcessScreenEffect;
        public delegate void StopPostProcessScreenEffectDelegate( Game.PostProcessScreenEffect effect, ref GDContext context );
        public event StopPostProcessScreenEffectDelegate OnStopPostProcessScreenEffect;

        /// <summary>
        /// Raised by SetSpeed while valid, passing the speed mode and the immunity bypass flag
        /// through unchanged.
        /// </summary>
        public delegate void SetSpeedDelegate( float speed, GDChangeSpeedMode mode, bool bypassImmunity, ref GDContext context );
        public event SetSpeedDelegate OnSetSpeed;

        /// <summary>
        /// Level-flow notifications carry no context and are raised only while the object is valid.
        /// </summary>
        public delegate void OnRestartLevelFlowDelegate();
        public event OnRestartLevelFlowDelegate OnRestartLevelFlow;
        public delegate void OnLevelFlowStateChangedDelegate(ELevelFlowState newState);
        public event OnLevelFlowStateChangedDelegate OnLevelFlowStateChanged; 
        public delegate void OnLevelFlowRoundEndedDelegate();
        public event OnLevelFlowRoundEndedDelegate OnLevelFlowRoundEnded;
        public delegate void OnLevelFlowRoundRestartDelegate();
        public event OnLevelFlowRoundRestartDelegate OnLevelFlowRoundRestart;

        /// <summary>
        /// Raised by NotifyCustomEventTriggered with a rebuilt context; the aggressor is not
        /// recorded.
        /// </summary>
        public delegate void OnCustomEventTriggeredDelegate( GDActionCustomEvent.ECustomEvent type, ref GDContext context );
        public event OnCustomEventTriggeredDelegate OnOnCustomEventTriggered;

        /// <summary>
        /// Raised by NotifyKilledObject on the object credited with a kill, before the kill is
        /// registered with GDEventSystem.
        /// </summary>
        public delegate void OnKilledObjectDelegate( ref GDContext context );
        public event OnKilledObjectDelegate OnKilledObject;

        /// <summary>
        /// Raised by Callback only while valid, with a rebuilt context.
        /// </summary>
        public delegate void CallbackDelegate( IGDCallback callback, float value, ref GDContext context );
        public event CallbackDelegate OnCallback;
        
        /// <summary>
        /// Modification notifications are raised whatever the validity state, unlike most other
        /// events here.
        /// </summary>
        public delegate void OnModificationEnabledDelegate( GDModification modification );
        public event OnModificationEnabledDelegate OnModificationEnabled;
        public delegate void OnModificationDisabledDelegate( GDModification modification );
        public event OnModificationDisabledDelegate OnModificationDisabled;

        /// <summary>
        /// Per-status payload hooks. The serializer appends data to outgoing NotifySetStatus
        /// messages, and the deserializer reads it back on receivers before OnStatusChanged runs.
        /// </summary>
        public delegate void OnSerializeCustomPayload( NetworkUtils.Writer writer );
        public delegate void OnDeserializeCustomPayload( NetworkUtils.Reader reader );

        /// <summary>
        /// Raised inside OnStatusChanged after the exit handling for the old status and before the
        /// entry handling for the new one.
        /// </summary>
        public delegate void StatusChangedDelegate( GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context );
        public event StatusChangedDelegate OnObjectStatusChanged;
        /// <summary>
        /// Destroyed, undestroyed, enabled, disabled, activated and deactivated are raised by the
        /// matching OnXObject hooks, which OnStatusChanged calls as the status enters or leaves
        /// Destroyed, Disabled or Active.
        /// </summary>
        public delegate void ObjectDestroyedDelegate( GDStatusChangeType statusChangeType, ref GDContext context );
        public event ObjectDestroyedDelegate OnObjectDestroyed;
        public delegate void ObjectUndestroyedDelegate( GDStatusChangeType statusChangeType, ref Engine.GenericTransform location, ref GDContext context );
        public event ObjectUndestroyedDelegate OnObjectUndestroyed;
        public delegate void ObjectEnabledDelegate( GDStatusChangeType statusChangeType, ref GDContext context );
        public event ObjectEnabledDelegate OnObjectEnabled;
        public delegate void ObjectDisabledDelegate( GDStatusChangeType statusChangeType, ref GDContext context );
        public event ObjectDisabledDelegate OnObjectDisabled;
        public delegate void ObjectActivatedDelegate( GDStatusChangeType statusChangeType, ref GDContext context );
        public event ObjectActivatedDelegate OnObjectActivated;
        public delegate void ObjectDeactivatedDelegate( GDStatusChangeType statusChangeType, ref GDContext context );
        public event ObjectDeactivatedDelegate OnObjectDeactivated;
       
        // ---------------------------------------------------------------------------------
        // Properties - Proxy Object
        // ---------------------------------------------------------------------------------
        public bool         IsValid                             { get { return m_isValid; } }
        /// <summary>
        /// Reads the flag set by DisconnectedFromRemote. A disconnected object counts as locally
        /// controlled.
        /// </summary>
        public bool         IsDisconnectedFromRemote            { get { return m_disconnectedFromRemote; } }
        /// <summary>
        /// Part of the proxy interface; returns the GameObject this behaviour is attached to.
        /// </summary>
        public GameObject   GameObject                          { get { return this.gameObject; } }
              
        // ---------------------------------------------------------------------------------
        // Properties - Game Object
        // ---------------------------------------------------------------------------------
        public int              NameHash                        { get { return m_nameHash; } }
        /// <summary>
        /// Valid only after InitialiseObject or OnNetworkInitialise has computed it; before that it
        /// is zero.
        /// </summary>
        public int              UniqueID                        { get { return m_uniqueID; } }
        public GDContext        Context                         { get { return m_context; } }
        // Components
        // -------------------------------------
        public GDFX[]           FXComponents                    { get { return m_FXComponents; } }
        public ModelNode[]      ModelNodes                      { get { return m_modelNodes; } }
        public GDComponent[]    GameplayComponents              { get { return m_gameplayComponents; } }
        public GDWeaponComponent[]  Weapons                     { get { return m_weaponComponents; } }
        /// <summary>
        /// Linear scan of Weapons that returns the first component whose WeaponType is Mega, or
        /// null when there is none. Weapons is filled during Initialise.
        /// </summary>
        public GDWeaponComponent MegaWeapon 
        {
            get 
            {
                var numWeapons = Weapons.Length;
                for(var i = 0; i < numWeapons; i++)
                {
                    var wpnComp = Weapons[i];
                    if(wpnComp.WeaponType == GDWeaponType.Mega)
                    {
                        return wpnComp;
                    }
                }
                return null;
            }
        }
        public GDModificationComponent Modifications            { get { return m_modifications; } }
        public Collider[]       Colliders                       { get { return m_colliders; } }
        public Collider         PhysicsCollider                 { get { return m_physicsCollider; } }
        public GDAudioComponent AudioComponent                  { get { return m_audioComponent; } }
        public IGDObjectNetworking Networking                   { get { return m_networking; } }
        /// <summary>
        /// Reads the Unity NetworkManager singleton's active flag on every access.
        /// </summary>
        public bool IsNetworkActive                             { get { return UnityEngine.Networking.NetworkManager.singleton.isNetworkActive; } }

        // Control
        // -------------------------------------
        public virtual bool IsLocallyControlled
        {
            // Checks run in order. A disconnected object is local. With no active network or no
            // networking component, it is local. With networking but no owning entrant, it is
            // local only on the server. Otherwise the entrant's own answer is used. For example,
            // an unowned pickup on a client with an active network is not locally controlled.
            get
            {
                if( IsDisconnectedFromRemote )
                {
                    return true;
                }

                GDEntrantObject entrant = GetNetworkOwnerEntrant();
                if( !IsNetworkActive ||
                    m_networking == null )
                {
                    return true;
                }
                else if( entrant == null )
                {
                    return UnityEngine.Networking.NetworkServer.active;
                }

                return entrant.IsLocallyControlled;
            }
        }

        /// <summary>
        /// Requires the modification component to exist and PlayerControllable to be enabled.
        /// </summary>
        public bool IsControllable
        {
            get
            {
                return Modifications != null &&
                       Modifications.IsEnabled( GDModification.PlayerControllable );
            }
        }

        /// <summary>
        /// Drivable means controllable and not driving-disabled. For example, PlayerControllable on
        /// with DisableDriving also on gives false.
        /// </summary>
        public bool IsDrivable
        {
            get
            {
                return Modifications != null &&
                       Modifications.IsEnabled( GDModification.PlayerControllable ) &&
                       !Modifications.IsEnabled( GDModification.DisableDriving );
            }
        }

        // Status
        // -------------------------------------
        public bool IsInvulnerable
        {
            // False when there is no modification component. IsFindableBy and IsTargetableBy both
            // reject invulnerable objects.
            get
            {
                return Modifications != null &&
                       Modifications.IsEnabled( GDModification.Invulnerable );
            }
        }
        /// <summary>
        /// Overridable asset hooks with null defaults. SetLastAggressor accepts an aggressor that
        /// has a kill screen graphic or an owner vehicle.
        /// </summary>
        public virtual GDKillMarker KillMarkerAsset
        {
            get
            {
                return null;
            }
        }
        public virtual GDKillScreenGraphic KillScreenGraphicAsset
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// A non-None value from either object short-circuits CalculateObjectRelationship, and the
        /// two forced values are combined with OR.
        /// </summary>
        public virtual GDObjectRelationship ForcedRelationship
        {
            get
            {
                return GDObjectRelationship.None;
            }
        }
        /// <summary>
        /// Satisfies the proxy interface by returning this object itself.
        /// </summary>
        public GDObject ProxiedObject
        {
            get
            {
                return this;
            }
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - GDObject
        // ---------------------------------------------------------------------------------
        public GDWeaponComponent GetWeaponComponent( GDWeapon weaponAsset )
        {
            // Matches on asset equality and returns the first match or null. It needs
            // m_weaponComponents, which is filled in InitialiseGameplayComponents.
            for( int i = 0, count = m_weaponComponents.Length; i < count; ++i )
            {
                if( m_weaponComponents[ i ].WeaponAsset == weaponAsset )
                {
                    return m_weaponComponents[ i ];
                }
            }

            return null;
        }

        /// <summary>
        /// Writes into m_context, so every context later copied from it for events carries this
        /// target until it is changed.
        /// </summary>
        public void SetContextCurrentTarget( GDObject target )
        {
            m_context.CurrentTarget = target;
        }

        public void SetContextOwnerVehicle( GDVehicleObject vehicle )
        {
            m_context.OwnerVehicle = vehicle;
        }

        // Targeting
        // -------------------------------------
        public virtual bool IsFindableBy( GDObject obj )
        {
            // The base rule ignores the searching object: the object must be valid, not
            // invulnerable and not flagged Unfindable.
            if( !IsValid ||
                IsInvulnerable )
            {
                return false;
            }
            if( Modifications != null && Modifications.IsEnabled( GDModification.Unfindable ) )
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// The base rule matches IsFindableBy but checks the Untargettable modification instead of
        /// Unfindable.
        /// </summary>
        public virtual bool IsTargetableBy( GDObject obj )
        {
            if( !IsValid ||
                IsInvulnerable )
            {
                return false;
            }
            if( Modifications != null && Modifications.IsEnabled( GDModification.Untargettable ) )
            {
                return false;
            }

            return true;
        }
        // Audio
        // -------------------------------------
        public AudioObject RequestGameAudioObject()
        {
            // Forwards to the audio component found in InitialiseObject, so it needs one to exist
            // in the children.
            return m_audioComponent.RequestGameAudioObject();
        }

        // Relationships
        // -------------------------------------
        public GDObjectRelationship CalculateObjectRelationship( GDObject toObject = null )
        {
            // Forced relationships from this object and the other are combined with OR. Any
            // non-None result is returned at once, skipping every rule below.
            var relationship = this.ForcedRelationship;
            if( toObject != null )
            {
                relationship |= toObject.ForcedRelationship;
            }
            if( relationship != GDObjectRelationship.None )
            {
                return relationship;
            }

            // Check ourselves
            if( toObject != null )
            {
                // Comparing against m_context.Self, which InitialiseObject sets to this object,
                // gives Self and skips all the other rules.
                if( toObject == m_context.Self )
                {
                    relationship |= GDObjectRelationship.Self;
                }
                else 
                {
                    // OwnerVehicle is set when this object is the other object's owner vehicle;
                    // OwnedObject is set when the other object is this object's owner vehicle.
                    // Only one of the two can be set.
                    if( toObject.Context.OwnerVehicle == this )
                    {
                        relationship |= GDObjectRelationship.OwnerVehicle;
                    }
                    else if( toObject == m_context.OwnerVehicle )
                    {
                        relationship |= GDObjectRelationship.OwnedObject;
                    }

                    // The same pattern for hierarchy: Parent when this object is the other's
                    // parent, Child when the other is this object's parent.
                    if( toObject.Context.Parent == this )
                    {
                        relationship |= GDObjectRelationship.Parent;
                    }
                    else if( toObject == m_context.Parent )
                    {
                        relationship |= GDObjectRelationship.Child;
                    }

                    GDEntrantObject otherEntrant = toObject.Context.Owner;
                    GDEntrantObject thisEntrant = m_context.Owner;

                    // A missing entrant counts as having no team. Objects with no team are never
                    // allies of each other.
                    Gameplay.Team otherTeam = otherEntrant == null ? null : otherEntrant.Team;
                    Gameplay.Team thisTeam = thisEntrant == null ? null : thisEntrant.Team;
                    // A shared non-null team gives Ally. An enemy result needs two distinct,
                    // non-null entrants that are not on the same team.
                    if( otherTeam != null && 
                        otherTeam == thisTeam )
                    {
                        relationship |= GDObjectRelationship.Ally;

                        // Any non-zero FriendlyFire mutator value adds FriendlyFireAble on top of
                        // Ally. SetLastAggressor accepts either Enemy or FriendlyFireAble.
                        if( LevelLoadingContext.Instance().GetMutator( Gameplay.Mutator.MutatorType.FriendlyFire ) != 0f )
                        {
                            relationship |= GDObjectRelationship.FriendlyFireAble;
                        }
                    }
                    else if( otherEntrant != null &&
                        thisEntrant != null &&
                        otherEntrant != thisEntrant )
                    {
                        relationship |= GDObjectRelationship.Enemy;
                    }
                }
            }

            // Fallback rules
            if( relationship == GDObjectRelationship.None )
            {
                // Since && binds before ||, this is true when the other object is a Deployable or
                // when this object is one, even with no other object. Either case makes an
                // otherwise unrelated pair enemies.
                if( toObject != null && toObject.GetObjectType() == GDObjectType.Deployable || GetObjectType() == GDObjectType.Deployable )
                {
                    relationship = GDObjectRelationship.Enemy;
                }
            }

            return relationship;
        }

        // Lifetime
        // -------------------------------------
        public virtual void Initialise()
        {
            // The object's own references, context and registration come first, because component
            // initialisation and the bounds steps rely on them.
            InitialiseObject();
            InitialiseGameplayComponents();

            // Bounds are computed after the components, which may have added meshes or hitboxes to
            // the hierarchy.
            CalculateObjectBounds( transform );
            CalculateHitboxBounds();

            // Runs last, so that OnBecomeValid, called now or when the level activates, sees fully
            // initialised components.
            InitialiseValidity();
        }

        /// <summary>
        /// Brings the object to the valid state when a level starts, unless it already is.
        /// </summary>
        public virtual void OnLevelStart()
        {
            if( !m_isValid )
            {
                OnBecomeValid();
            }
        }

        /// <summary>
        /// Brings the object to the invalid state when a level stops, if it is currently valid.
        /// </summary>
        public virtual void OnLevelStop()
        {
            if( m_isValid )
            {
                OnBecomeInvalid();
            }
        }

        public virtual void OnBecomeValid()
        {
            // The flag is set before the components are notified, so a component that checks
            // IsValid during OnBecomeValid sees true.
            m_isValid = true;

            // With no component array, the object is marked valid but subscribes to no updates at
            // all.
            if( m_gameplayComponents == null )
            {
                return;
            }

            int count = m_gameplayComponents.Length;
            for( int i = 0; i < count; ++i )
            {
                m_gameplayComponents[ i ].OnBecomeValid();
            }

            // Subscribing after the components' OnBecomeValid means handlers they attach there are
            // counted by GetRequiredUpdates.
            SubscribeToUpdates();

            if( m_parallelUpdates != null )
            {
                GDModule.SubscribeToParallelUpdates( this );
            }

            // When networking was attached before validity, components get their network callback
            // here, because OnNetworkInitialise skipped it while the object was invalid.
            if( m_networking != null )
            {
                for( int i = 0; i < count; ++i )
                {
                    m_gameplayComponents[ i ].OnNetworkInitialised();
                }
            }
        }

        public virtual void OnBecomeInvalid()
        {
            // Unsubscribes before notifying the components. The flags are recomputed from the
            // handlers present at this moment.
            m_isValid = false;

            UnsubscribeFromUpdates();

            int count = m_gameplayComponents.Length;
            for( int i = 0; i < count; ++i )
            {
                m_gameplayComponents[ i ].OnBecomeInvalid();
            }
        }

        public virtual void GameSafeToStart()
        {
        }

        // Physics
        // -------------------------------------
        public virtual Vector3 GetVelocity()
        {
            // Returns zero when there is no rigidbody, so kinematic-less objects report as
            // stationary.
            if( m_rigidBody != null )
            {
                return m_rigidBody.velocity;
            }

            return Vector3.zero;
        }
        public virtual Rigidbody GetRigidBody()
        {
            return m_rigidBody;
        }

        // C# Delegates
        // -------------------------------------
        public virtual void RunContinuingAction( GDContinuingAction action, ref GDContext context )
        {
            // The first running action subscribes to the delayed-actions update, and
            // UpdateDelayedActions removes the subscription once none remain. That keeps idle
            // objects out of that update.
            if( m_continuingActionController.RunningActions.Count == 0 )
            {
                GDModule.SubscribeToUpdates( this, GDUpdateType.DelayedActionsUpdate );
            }

            m_continuingActionController.Run( action, ref context );
        }
      
        // Owneship
        // -------------------------------------
        public virtual void RegisterOwnedObject( GDObject obj )
        {
            // The list is created lazily with capacity 1. Duplicates are not checked, so
            // registering the same object twice adds it twice.
            if( m_context.OwnedObjects == null )
            {
                m_context.OwnedObjects = new List<GDObject>( 1 );
            }

            m_context.OwnedObjects.Add( obj );
        }
        /// <summary>
        /// Removes one occurrence. Does nothing if the list was never created.
        /// </summary>
        public virtual void UnregisterOwnedObject( GDObject obj )
        {
            if( m_context.OwnedObjects != null )
            {
                m_context.OwnedObjects.Remove( obj );
            }
        }

        /// <summary>
        /// The list is created with the first batch's length as capacity; later batches are
        /// appended, duplicates included.
        /// </summary>
        public virtual void AddLinkedObjects( GDObject[] objects )
        {
            if( m_context.LinkedObjects == null )
            {
                m_context.LinkedObjects = new List<GDObject>( objects.Length );
            }

            m_context.LinkedObjects.AddRange( objects );
        }

        // Misc
        // -------------------------------------
        public void OnPreloadedObjectRegistered()
        {
            // Re-runs the validity check for objects that were preloaded and registered after
            // their initial setup.
            InitialiseValidity();
        }

        /// <summary>
        /// Returns the stored aggressor only within the remember window. For example, with a
        /// 5-second duration and the aggressor set at 100, a call at 103 returns it and a call at
        /// 106 returns null.
        /// </summary>
        public GDObject GetLastRecentAggressor()
        {
            var now = Engine.GameTime.Time;
            float sinceLastAggressorSet = (float)(now - m_lastAggressorSetTime);
            if (sinceLastAggressorSet < GDModule.Instance().Properties.LastAggressorRememberDuration)
                return m_context.LastAggressor;
            return null;
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - MonoBehaviour
        // ---------------------------------------------------------------------------------
        // MonoBehaviour
        // -------------------------------------
        public virtual void Awake()
        {
            // The transform must be cached first, because Position, Rotation and Scale read
            // m_transform. Bounds are still empty here, so the cached centre equals the position
            // and the radius is 0.
            m_transform = transform;
            UpdateCachedPositionalData(true);

            // Overwrites any tag set in the editor, and makes sure the behaviour is enabled.
            gameObject.tag = TagText;
            this.enabled = true;
        }

        public virtual void OnDestroy()
        {
            // Removes the object from every update channel first, so the module does not call into
            // a destroyed object.
            GDModule.UnsubscribeFromAllUpdates( this );

            // Components are told about destruction only when the object was initialised, and the
            // flag is cleared first so this runs once.
            if( m_isInitialised )
            {
                m_isInitialised = false;

                int count = m_gameplayComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    m_gameplayComponents[ i ].OnDestroyComponent();
                }
            }

            // Removal from the registry happens last, after the components have run their destroy
            // hooks.
            this.Unregister();
        }

        // Lifetime
        // -------------------------------------
        public virtual void Start()
        {
        }

        // State
        // -------------------------------------
        public void OnLevelActivates()
        {
            // One-shot handler: it validates the object if initialised, then removes itself from
            // the level's activation event whether or not it did so.
            if( m_isInitialised && !m_isValid )
            {
                OnBecomeValid();
            }

            GameStateLevel.Instance().OnAfterFinishedActivating -= OnLevelActivates;
        }
        public void OnLevelDeactivates()
        {
            // Invalidates only an initialised, valid object. It does not subscribe anything back
            // for the next activation.
            if( m_isInitialised && m_isValid )
            {
                OnBecomeInvalid();
            }
        }

        // Updating
        // -------------------------------------
        public virtual void PreUpdateObject()
        {
            // Per-phase entry points. Each raises the matching component event through its
            // UpdateGameplayComponents counterpart.
            PreUpdateGameplayComponents();
        }
        public virtual void UpdateObject()
        {
            UpdateGameplayComponents();
        }

        public void UpdateDelayedActions()
        {
            // Advances the running continuing actions, then drops the subscription once the
            // controller reports none running.
            m_continuingActionController.Update();

            if( m_continuingActionController.RunningActions.Count == 0 )
            {
                GDModule.UnsubscribeFromUpdates( this, GDUpdateType.DelayedActionsUpdate );
            }
        }

        public virtual void PreFixedUpdateObject()
        {
            PreFixedUpdateGameplayComponents();
        }
        public virtual void FixedUpdateObject()
        {
            FixedUpdateGameplayComponents();
        }
        public virtual void LateUpdateObject()
        {
            LateUpdateGameplayComponents();
        }

        public virtual void StayTriggerUpdate()
        {
            // Gives each intersecting object a stay notification. The count is read once before
            // the loop, and the object is subscribed to this update only while the list is
            // non-empty.
            if( m_context.IntersectingObjects != null )
            {
                int count = m_context.IntersectingObjects.Count;
                for( int i = 0; i < count; ++i )
                {
                    DoTriggerStay( m_context.IntersectingObjects[i] );
                }
            }
        }

        // IGDObjectProxy Interface
        // -------------------------------------
        public void OnNetworkInitialise( IGDObjectNetworking networking, out GDEntrantObject ownerEntrant )
        {
            // The network ID replaces the locally computed unique ID, so the old registry entry is
            // removed before recalculating and the object is registered again under the new ID.
            m_networking = networking;
            this.Unregister();
            CalculateUniqueID( useNetworkId: true );

            GDObjectRegistry.Register( this );
            m_isRegistered = true;

            // The out value lets the networking side learn the owning entrant as soon as the
            // object is attached.
            ownerEntrant = this.GetNetworkOwnerEntrant();

            // Components of an invalid object are not told here; OnBecomeValid does it later,
            // because m_networking is now set.
            if( m_isValid )
            {
                int count = m_gameplayComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    m_gameplayComponents[ i ].OnNetworkInitialised();
                }
            }
        }
        /// <summary>
        /// Safe to call repeatedly; the registry is only touched while m_isRegistered is true.
        /// </summary>
        protected void Unregister()
        {
            if( m_isRegistered )
            {
                m_isRegistered = false;
                GDObjectRegistry.Unregister( this );
            }
        }

        /// <summary>
        /// Rotation is cached before the forward and up vectors that are derived from it. Centre
        /// and Front use the current m_bounds, so a refresh before the bounds are calculated caches
        /// the bare position.
        /// </summary>
        public virtual void UpdateCachedPositionalData( bool force = false )
        {
            m_cachedPosition = Position;
            m_cachedRotation = Rotation;
            m_cachedScale = Scale;
            m_cachedCentre = Centre;
            m_cachedFront = Front;
            m_cachedRadius = Bounds.extents.magnitude;
            m_cachedForward = m_cachedRotation * Vector3.forward;
            m_cachedUp = m_cachedRotation * Vector3.up;
        }

        /// <summary>
        /// Copies the rigidbody pose into the local transform, then refreshes the cache. Nothing
        /// happens without a rigidbody.
        /// </summary>
        public virtual void UpdateCachedTransformFromRigidBody()
        {
            if( m_rigidBody != null )
            {
                Position = m_rigidBody.position;
                Rotation = m_rigidBody.rotation;

                UpdateCachedPositionalData( force: true );
            }
        }

        /// <summary>
        /// With networking present, the network ID is used directly. Otherwise the ID hashes the
        /// type name, then the sibling index and name of each transform from this one up to the
        /// root, a counter when the object has no parent, and the scene name. It needs Transform,
        /// which is set in Awake.
        /// </summary>
        protected void CalculateUniqueID( bool useNetworkId )
        {
            if( useNetworkId && Networking != null )
            {
                m_uniqueID = Networking.NetworkID;
            }
            else
            {
                // Combine all the available information.
                // Handles scenarios when objects with network ids are created across clients with potentially 
                // different numbers of network ids.
                //
                // Since we are ultimately hashing the result it should mean that if two objects appear
                // directly one above the other it should still not clash as the hash function itself 
                // should ensure variation in input code produces variation in output hash code.
                //
                m_uniqueID = GetInstanceID();

                s_UIDScratchList.Clear();
                // The type name is hashed first, so two different subclasses at the same place in
                // the hierarchy still hash differently.
                s_UIDScratchList.Add( Engine.HashUtils.HashString( GetType().FullName ) );
                
                var t = Transform;
                // The walk starts at this object. For "Wheel" at index 1 under root "Car" at index
                // 3, the list gains 1, hash(Wheel), 3, hash(Car).
                do
                {
                    s_UIDScratchList.Add( t.GetSiblingIndex() );
                    s_UIDScratchList.Add( Engine.HashUtils.HashString( t.name ) );
                    t = t.parent;
                }
                while( t != null );

                // Only objects with no parent get the counter value; children are told apart by
                // their parents' indices and names.
                if( Transform.parent == null )
                {
                    s_UIDScratchList.Add( s_UIDSiblingIndexReplacement++ );
                }

                s_UIDScratchList.Add( Engine.HashUtils.HashString( GameObject.scene.name ) );

                // All collected values are combined into one hash, which becomes the unique ID.
                m_uniqueID = Engine.HashUtils.CombineHashCodes( s_UIDScratchList );
            }
        }

        /// <summary>
        /// Builds a per-call context from m_context. When another object acts on this one, the
        /// caller's Self becomes the aggressor. When the context comes from this object itself, its
        /// aggressor and target are carried over. For example, a rocket's context with Self =
        /// rocket names the rocket as aggressor, along with the rocket's weapon.
        /// </summary>
        protected GDContext CalculateContextOnExternalAction( ref GDContext externalContext, bool saveAggressor )
        {
            GDContext internalContext = m_context;

            // Self is compared against this object's m_context.Self, which is this object after
            // initialisation.
            if( externalContext.Self != m_context.Self )
            {
                internalContext.CurrentAggressor = externalContext.Self;
                internalContext.CurrentWeapon = externalContext.CurrentWeapon;

                // Recording is optional; the dispatch methods pass true only for harmful effects
                // such as positive damage or non-zero pushes.
                if (saveAggressor)
                    SetLastAggressor(externalContext.Self, externalContext.CurrentWeapon);
            }
            else
            {
                internalContext.CurrentAggressor = externalContext.CurrentAggressor;
                internalContext.CurrentTarget = externalContext.CurrentTarget;
                internalContext.CurrentWeapon = externalContext.CurrentWeapon;

                if (saveAggressor)
                    SetLastAggressor(externalContext.CurrentAggressor, externalContext.CurrentWeapon);
            }

            // Position, rotation and velocity always come from the caller, so handlers see where
            // the effect came from.
            internalContext.CurrentPosition = externalContext.CurrentPosition;
            internalContext.CurrentRotation = externalContext.CurrentRotation;
            internalContext.CurrentVelocity = externalContext.CurrentVelocity;

            // The proxied aggressor is copied in both cases. OnStatusChanged uses it to notify a
            // second object of a kill.
            internalContext.ProxiedAggressor = externalContext.ProxiedAggressor;

            return internalContext;
        }

        /// <summary>
        /// Stores the aggressor only when it is a different, non-null object, this object sees it
        /// as Enemy or FriendlyFireAble, and it has a kill screen graphic or an owner vehicle.
        /// Otherwise the previous aggressor and its timestamp stay.
        /// </summary>
        public void SetLastAggressor(GDObject obj, GDWeapon weapon)
        {
            if (obj != null && obj != this)
            {
                // The relationship is computed from this object's point of view toward the
                // aggressor.
                if ((CalculateObjectRelationship(obj) & (GDObjectRelationship.Enemy | GDObjectRelationship.FriendlyFireAble)) != 0)
                {
                    if( obj.KillScreenGraphicAsset != null || obj.Context.OwnerVehicle != null )
                    {
                        m_context.LastAggressor = obj;
                        m_context.LastAggressorWeapon = weapon;
                        m_lastAggressorSetTime = Engine.GameTime.Time;
                    }
                }
            }
        }

        // Initialisation
        // -------------------------------------
        protected void InitialiseObject()
        {
            // Looks up the first rigidbody and audio component in the children, and collects all
            // colliders, including those on nested children.
            m_rigidBody = GetComponentInChildren<Rigidbody>();
            m_physicsCollider = m_rigidBody != null ? m_rigidBody.GetComponent<Collider>() : null;
            m_audioComponent = GetComponentInChildren<GDAudioComponent>();
            m_colliders = GetComponentsInChildren<Collider>();
            m_nameHash = Engine.HashUtils.HashString( this.name );
            m_continuingActionController = new ContinuingActionController();
            m_continuingActionController.Initialise();

            // Owner and OwnerVehicle keep any value already set; otherwise entrants own themselves
            // and vehicles are their own owner vehicle, while other objects leave them null.
            m_context.Self = this;
            if( m_context.Owner == null )
            {
                m_context.Owner = this as GDEntrantObject;
            }
            if( m_context.OwnerVehicle == null )
            {
                m_context.OwnerVehicle = this as GDVehicleObject;
            }
            // The intersecting list and the trigger table must exist before any trigger callback,
            // because those callbacks use them without null checks.
            m_context.IntersectingObjects = new List<GDObject>( 8 );
            InitialiseCollisionLogic();

            // If networking has already registered the object under its network ID, the local ID
            // is not computed, so that ID is kept.
            if( !m_isRegistered )
            {
                this.CalculateUniqueID( useNetworkId: false );
                GDObjectRegistry.Register( this );
                m_isRegistered = true;
            }

            // Clears any earlier disconnected state, so a re-initialised object is again
            // controlled by the normal ownership rules.
            m_disconnectedFromRemote = false;
            m_isInitialised = true;
        }

        protected virtual void InitialiseValidity()
        {
            // With no level state, nothing happens here, and the object waits for OnLevelStart or
            // OnPreloadedObjectRegistered.
            if (GameStateLevel.Instance() != null)
            {
                if (GameStateLevel.Instance().IsFullyActive)
                {
                    if (!m_isValid)
                    {
                        OnBecomeValid();
                    }
                }
                else
                {
                    // A level that is still activating calls OnLevelActivates when it finishes,
                    // and that handler removes itself after one call.
                    GameStateLevel.Instance().OnAfterFinishedActivating += OnLevelActivates;
                }
            }
        }

        /// <summary>
        /// Each mesh's local bounds are carried through the node's transform into world space and
        /// then into this object's local space. Because the box starts at zero size at the origin,
        /// an object with a single mesh spanning 1 to 2 on x gets bounds from 0 to 2.
        /// </summary>
        protected virtual void CalculateObjectBounds( Transform rootTransform )
        {
            m_bounds = new Bounds( Vector3.zero, Vector3.zero );

            var meshFilters = rootTransform.GetComponentsInChildren<MeshFilter>();
            foreach( var f in meshFilters )
            {
                // Need to check this to true for cases where this AttachedAsset is directly attached to a node of an object of the same type (eg, an attachedasset under a bumper chaassis, when the asset is the same).
                if (f.sharedMesh == null) continue;

                // Encapsulate the local node bounds to avoid repetitively adding additional 
                // space to the object bounds for every node.
                var localBounds = f.sharedMesh.bounds;

                // Only the min and max corners of each mesh box are transformed and added, not all
                // eight corners.
                var nodeLocalMeshMin = f.transform.TransformPoint( localBounds.min );
                var nodeLocalMeshMax = f.transform.TransformPoint( localBounds.max );

                var gdObjectLocalMeshMin = transform.InverseTransformPoint( nodeLocalMeshMin );
                var gdObjectLocalMeshMax = transform.InverseTransformPoint(nodeLocalMeshMax);

                m_bounds.Encapsulate( gdObjectLocalMeshMin );
                m_bounds.Encapsulate( gdObjectLocalMeshMax );
            }
        }

        /// <summary>
        /// Same scheme as the mesh bounds, built from each hitbox collider's local bounds instead
        /// of mesh bounds.
        /// </summary>
        protected void CalculateHitboxBounds()
        {
            m_hitboxBounds = new Bounds( Vector3.zero, Vector3.zero );

            var hitboxes = GetComponentsInChildren<GDHitboxComponent>();
            foreach (var hitbox in hitboxes)
            {
                var localBounds = hitbox.Collider.GetLocalBounds();

                var nodeLocalMeshMin = hitbox.transform.TransformPoint(localBounds.min);
                var nodeLocalMeshMax = hitbox.transform.TransformPoint(localBounds.max);

                var gdObjectLocalMeshMin = transform.InverseTransformPoint(nodeLocalMeshMin);
                var gdObjectLocalMeshMax = transform.InverseTransformPoint(nodeLocalMeshMax);

                m_hitboxBounds.Encapsulate(gdObjectLocalMeshMin);
                m_hitboxBounds.Encapsulate(gdObjectLocalMeshMax);
            }
        }

        // Updating
        // -------------------------------------
        protected virtual GDUpdateType GetRequiredUpdates()
        {
            // Builds the channel mask from the handlers present now. For example, components
            // hooked only to update and late update give Update | LateUpdate.
            GDUpdateType required = GDUpdateType.NoUpdate;

            if( OnUpdateComponent != null )
            {
                required |= GDUpdateType.Update;
            }
            if( OnPreFixedUpdateComponent != null )
            {
                required |= GDUpdateType.PreFixedUpdate;
            }
            if( OnFixedUpdateComponent != null )
            {
                required |= GDUpdateType.FixedUpdate;
            }
            if( OnLateUpdateComponent != null )
            {
                required |= GDUpdateType.LateUpdate;
            }

            return required;
        }

        /// <summary>
        /// Staggered updates are subscribed only when some were registered before this call.
        /// </summary>
        protected virtual void SubscribeToUpdates()
        {
            var updates = GetRequiredUpdates();
            GDModule.SubscribeToUpdates( this, updates );

            if (m_staggeredUpdates != null)
            {
                GDModule.SubscribeToStaggeredUpdates(this);
            }
        }

        /// <summary>
        /// Recomputes the mask from the current handlers instead of remembering what was subscribed
        /// earlier.
        /// </summary>
        protected virtual void UnsubscribeFromUpdates()
        {
            var updates = GetRequiredUpdates();
            GDModule.UnsubscribeFromUpdates( this, updates );

            if (m_staggeredUpdates != null)
            {
                GDModule.UnsubscribeFromStaggeredUpdates(this);
            }
        }

        // Debug
        // -------------------------------------
        public virtual void OnDebugDraw()
        {
            // Calls each component's debug draw, in update order.
            int count = m_gameplayComponents.Length;
            for( int i = 0; i < count; ++i )
            {
                m_gameplayComponents[ i ].DebugDraw();
            }
        }
        public virtual void OnDebugButtonPressed()
        {
        }

        // Collisions
        // -------------------------------------
        // GDObjectCollisionListener Interface
        // -------------------------------------
        public virtual void OnObjectCollisionEnter( GDObject obj )
        {
            // Only allocates a context copy when someone listens. The shared m_context itself is
            // left unchanged.
            if( OnObjectCollisionEnterEvent != null )
            {
                GDContext context = m_context;
                context.CurrentAggressor = obj;

                OnObjectCollisionEnterEvent( ref context );
            }
        }

        public virtual void OnObjectTriggerEnter( GDObject obj )
        {
            // The first intersecting object subscribes to the trigger-stay update. The check runs
            // before the add, so a duplicate entry for the same object does not subscribe again.
            if( m_context.IntersectingObjects.Count == 0 )
            {
                GDModule.SubscribeToUpdates( this, GDUpdateType.TriggerStayUpdate );
            }

            if( !m_context.IntersectingObjects.Contains( obj ) )
            {
                m_context.IntersectingObjects.Add( obj );
            }
        }

        public virtual void OnObjectTriggerExit( GDObject obj )
        {
            // The last exit removes the stay subscription. Removing an object that is not in the
            // list still runs the count check.
            m_context.IntersectingObjects.Remove( obj );

            // Unsubscribe
            if( m_context.IntersectingObjects.Count == 0 )
            {
                GDModule.UnsubscribeFromUpdates( this, GDUpdateType.TriggerStayUpdate );
            }
        }

        public virtual void OnObjectTriggerStay( GDObject obj )
        {
        }

        // Collisions internal
        // -------------------------------------
        public virtual void OnObjectCollisionEnterLocal( GDObject obj, Collision collision )
        {
            // Each local collision hook passes the raw Unity collision together with a context
            // naming the other object as aggressor.
            if( OnObjectCollisionEnterLocalEvent != null )
            {
                GDContext context = m_context;
                context.CurrentAggressor = obj;

                OnObjectCollisionEnterLocalEvent( collision, ref context );
            }
        }
        public virtual void OnObjectCollisionStayLocal( GDObject obj, Collision collision )
        {
            if( OnObjectCollisionStayLocalEvent != null )
            {
                GDContext context = m_context;
                context.CurrentAggressor = obj;

                OnObjectCollisionStayLocalEvent( collision, ref context );
            }
        }
        public virtual void OnObjectCollisionExitLocal( GDObject obj, Collision collision )
        {
            if( OnObjectCollisionExitLocalEvent != null )
            {
                GDContext context = m_context;
                context.CurrentAggressor = obj;

                OnObjectCollisionExitLocalEvent( collision, ref context );
            }
        }

        public virtual void OnObjectTriggerEnterLocal( GDObject obj, Collider collider )
        {
        }

        // Collisions Unity
        // -------------------------------------
        public void OnCollisionEnter( Collision collision )
        {
            // The local event fires for every contact while valid. The object-level path runs only
            // when the other collider belongs to a GDObject.
            if( m_isValid )
            {
                GDObject obj = collision.collider.GetGDObject();
                this.OnObjectCollisionEnterLocal( obj, collision );

                if( obj != null )
                {
                    DoCollisionEnter( obj );
                }
            }
        }

        /// <summary>
        /// Sets CurrentAggressor on m_context itself for the duration of the handler, then puts
        /// back the previous value, so code reading Context during the handler sees the colliding
        /// object.
        /// </summary>
        public void DoCollisionEnter( GDObject obj )
        {
            GDObject recentAggressor = m_context.CurrentAggressor;
            m_context.CurrentAggressor = obj;

            OnObjectCollisionEnter( obj );

            m_context.CurrentAggressor = recentAggressor;
        }

        public void OnCollisionStay( Collision collision )
        {
            if( m_isValid )
            {
                GDObject obj = collision.collider.GetGDObject();

                this.OnObjectCollisionStayLocal( obj, collision );
            }
        }

        public void OnCollisionExit( Collision collision )
        {
            if( m_isValid )
            {
                GDObject obj = collision.collider.GetGDObject();
                this.OnObjectCollisionExitLocal( obj, collision );
            }
        }

        /// <summary>
        /// Called from outside Unity's own trigger callbacks. The collider is marked alive and the
        /// cleanup update subscribed before dispatch, so even contacts with colliders that have no
        /// GDObject are tracked until they exit.
        /// </summary>
        public void OnTriggerEnterInternal( Collider collider )
        {
            if( m_isValid )
            {
                // Subscribe
                if( m_triggerKeepAlive.Count == 0 )
                {
                    GDModule.SubscribeToTriggerCleanupUpdates( this );
                }
                m_triggerKeepAlive[ collider ] = true;

                GDObject obj = collider.GetGDObject();

                OnObjectTriggerEnterLocal( obj, collider );

                if( obj != null )
                {
                    // The network path applies only with networking, collision sync enabled and a
                    // vehicle on the other side. If that vehicle is not controlled on this
                    // machine, nothing happens here; the vehicle's own side handles the contact.
                    if( Networking != null && 
                        Networking.SynchronizeCollisions && 
                        obj.GetObjectCategory() == GDObjectCategory.Vehicle )
                    {
                        if( obj.IsLocallyControlled )
                        {
                            if( this.IsLocallyControlled )
                            {
                                // When both objects are local, remotes are notified and the enter
                                // is applied here straight away.
                                var msgToObjOwner = Networking.StartObjectMessage( (uint)ENetMessageType.NotifyTriggerEnter );
                                msgToObjOwner.Write( obj );
                                Networking.SendToObject( msgToObjOwner, NetworkConstants.k_DefaultChannel );

                                DoTriggerEnter( obj );
                            }
                            else
                            {
                                // When this object is remote, its owner is asked to decide. The
                                // owner then sends the notify message and applies the enter
                                // itself.
                                var msgToObjOwner = Networking.StartObjectMessage( (uint)ENetMessageType.RequestTriggerEnter );
                                msgToObjOwner.Write( obj );
                                Networking.SendToObjectOwner( msgToObjOwner, NetworkConstants.k_DefaultChannel );
                            }
                        }
                    }
                    else
                    {
                        // Without network routing the enter applies locally, including for
                        // non-vehicle objects in networked games.
                        DoTriggerEnter( obj );
                    }
                }
            }
        }

        /// <summary>
        /// Runs on this object's owner: it broadcasts the notify message to all copies, then
        /// applies the enter. An unresolved object reference is ignored.
        /// </summary>
        public void OnReceiveRequestTriggerEnter( NetworkUtils.Reader reader )
        {
            GDObject obj = reader.ReadGDObject();
            if( obj != null )
            {
                var msgToObjOwner = Networking.StartObjectMessage( (uint)ENetMessageType.NotifyTriggerEnter );
                msgToObjOwner.Write( obj );
                Networking.SendToObject( msgToObjOwner, NetworkConstants.k_DefaultChannel );

                DoTriggerEnter( obj );
            }
        }

        /// <summary>
        /// Applies an enter decided elsewhere without sending anything further, so notify messages
        /// do not echo.
        /// </summary>
        public void OnReceiveNotifyTriggerEnter( NetworkUtils.Reader reader )
        {
            GDObject obj = reader.ReadGDObject();
            if( obj != null )
            {
                DoTriggerEnter( obj );
            }
        }

        /// <summary>
        /// Temporarily names the other object as CurrentAggressor on m_context while the enter
        /// handler runs, then puts back the previous value.
        /// </summary>
        public void DoTriggerEnter( GDObject obj )
        {
            GDObject recentAggressor = m_context.CurrentAggressor;
            m_context.CurrentAggressor = obj;

            OnObjectTriggerEnter( obj );

            m_context.CurrentAggressor = recentAggressor;
        }

        public void DoTriggerStay( GDObject obj )
        {
            GDObject recentAggressor = m_context.CurrentAggressor;
            m_context.CurrentAggressor = obj;

            OnObjectTriggerStay( obj );

            m_context.CurrentAggressor = recentAggressor;
        }

        /// <summary>
        /// Mirrors the enter routing. The keep-alive entry is removed and the cleanup update is
        /// dropped when the table becomes empty, before the network decision.
        /// </summary>
        public void OnTriggerExitInternal( Collider collider )
        {
            if( m_isValid )
            {
                m_triggerKeepAlive.Remove( collider );
                if( m_triggerKeepAlive.Count == 0 )
                {
                    GDModule.UnsubscribeToTriggerCleanupUpdates( this );
                }

                GDObject obj = collider.GetGDObject();
                if( obj != null )
                {
                    if( Networking != null && 
                        Networking.SynchronizeCollisions &&
                        obj.GetObjectCategory() == GDObjectCategory.Vehicle )
                    {
                        if( obj.IsLocallyControlled )
                        {
                            if( this.IsLocallyControlled )
                            {
                                var msgToObjOwner = Networking.StartObjectMessage( (uint)ENetMessageType.NotifyTriggerExit );
                                msgToObjOwner.Write( obj );
                                Networking.SendToObject( msgToObjOwner, NetworkConstants.k_DefaultChannel );

                                DoTriggerExit( obj );
                            }
                            else
                            {
                                var msgToObjOwner = Networking.StartObjectMessage( (uint)ENetMessageType.RequestTriggerExit );
                                msgToObjOwner.Write( obj );
                                Networking.SendToObjectOwner( msgToObjOwner, NetworkConstants.k_DefaultChannel );
                            }
                        }
                    }
                    else
                    {
                        DoTriggerExit( obj );
                    }
                }
            }
        }

        /// <summary>
        /// Owner side of a requested exit: it broadcasts the notify message and applies the exit.
        /// </summary>
        public void OnReceiveRequestTriggerExit( NetworkUtils.Reader reader )
        {
            GDObject obj = reader.ReadGDObject();
            if( obj != null )
            {
                var msgToObjOwner = Networking.StartObjectMessage( (uint)ENetMessageType.NotifyTriggerExit );
                msgToObjOwner.Write( obj );
                Networking.SendToObject( msgToObjOwner, NetworkConstants.k_DefaultChannel );

                DoTriggerExit( obj );
            }
        }

        /// <summary>
        /// Applies an exit decided by the owner, without sending anything further.
        /// </summary>
        public void OnReceiveNotifyTriggerExit( NetworkUtils.Reader reader )
        {
            GDObject obj = reader.ReadGDObject();
            if( obj != null )
            {
                DoTriggerExit( obj );
            }
        }

        /// <summary>
        /// Same aggressor swap as for the enter, so exit handlers can read the leaving object from
        /// Context.
        /// </summary>
        public void DoTriggerExit( GDObject obj )
        {
            GDObject recentAggressor = m_context.CurrentAggressor;
            m_context.CurrentAggressor = obj;

            OnObjectTriggerExit( obj );

            m_context.CurrentAggressor = recentAggressor;
        }

        public void OnTriggerStayInternal( Collider obj )
        {
            if( m_isValid )
            {
                // A collider that is not tracked yet is handled as an enter. The enter also starts
                // the cleanup subscription when nothing else is tracked.
                if( !m_triggerKeepAlive.ContainsKey( obj ) )
                {
                    OnTriggerEnterInternal( obj );
                }

                // Marks the collider alive for this frame, so the next cleanup keeps it.
                m_triggerKeepAlive[ obj ] = true;
            }
        }

        /// <summary>
        /// Mark-and-sweep over trigger contacts. A collider seen again since the last cleanup stays
        /// and is reset to false; one not seen, or destroyed, gets an exit. For example, {A:true,
        /// B:false} exits B and leaves {A:false}.
        /// </summary>
        public void CleanupTriggerStay()
        {
            s_collidersToDeleteScratchList.Clear();
            s_collidersToUpdateScratchList.Clear();

            var enumerator = m_triggerKeepAlive.GetEnumerator();
            while( enumerator.MoveNext() )
            {
                // Unity's overloaded equality makes a destroyed collider compare equal to null, so
                // contacts whose collider was destroyed are swept as exits.
                if( enumerator.Current.Key == null || enumerator.Current.Value == false )
                {
                    s_collidersToDeleteScratchList.Add( enumerator.Current.Key );
                }
                else
                {
                    s_collidersToUpdateScratchList.Add( enumerator.Current.Key );
                }
            }

            int count = s_collidersToDeleteScratchList.Count;
            for( int i = 0; i < count; ++i )
            {
                // The exit removes entries from the dictionary; this works because the enumeration
                // has already finished and the loop runs over the scratch list.
                OnTriggerExitInternal( s_collidersToDeleteScratchList[ i ] );
            }
            // After exits, null entries left by destroyed objects are dropped from the
            // intersecting list.
            if( count > 0 )
            {
                CleanupIntersectingObjects();
            }

            count = s_collidersToUpdateScratchList.Count;
            for( int i = 0; i < count; ++i )
            {
                // Reset after the sweep, so each surviving collider must be refreshed by a stay or
                // enter before the next cleanup.
                m_triggerKeepAlive[ s_collidersToUpdateScratchList[ i ] ] = false;
            }

            if( m_triggerKeepAlive.Count == 0 )
            {
                GDModule.UnsubscribeToTriggerCleanupUpdates( this );
            }
        }

        /// <summary>
        /// Drops all contacts without raising any exit events and stops the cleanup update.
        /// </summary>
        protected void CleanupTriggers()
        {
            m_context.IntersectingObjects.Clear();
            m_triggerKeepAlive.Clear();
            GDModule.UnsubscribeToTriggerCleanupUpdates( this );
        }

        /// <summary>
        /// Iterates backwards so that RemoveAt does not shift entries that have not been visited
        /// yet.
        /// </summary>
        protected void CleanupIntersectingObjects()
        {
            var list = m_context.IntersectingObjects;
            for( int i = list.Count - 1; i >= 0; --i )
            {
                if( list[ i ] == null )
                {
                    list.RemoveAt( i );
                }
            }
        }

        void InitialiseCollisionLogic()
        {
            m_triggerKeepAlive = new Dictionary<Collider, bool>();
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - Components
        // ---------------------------------------------------------------------------------
        // Accessors
        // -------------------------------------
        public ModelNode GetModelNode( string name )
        {
            // Name lookups hash the name first, so two names with the same hash are
            // indistinguishable here.
            int hash = Engine.HashUtils.HashString( name );
            return GetModelNode( hash );
        }

        /// <summary>
        /// Returns the first node with the hash, or null when there is none or the nodes have not
        /// been cached.
        /// </summary>
        public ModelNode GetModelNode( int hash )
        {
            if( m_modelNodes != null )
            {
                int count = m_modelNodes.Length;
                for( int i = 0; i < count; ++i )
                {
                    ModelNode dataBinding = m_modelNodes[ i ];
                    if( dataBinding.NameHash == hash )
                    {
                        return dataBinding;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The list is cleared only when nodes are cached; with no cache, the caller's list is left
        /// unchanged.
        /// </summary>
        public void GetModelNodes( string name, List<ModelNode> list )
        {
            if( m_modelNodes != null )
            {
                int hash = Engine.HashUtils.HashString( name );
                list.Clear();

                int count = m_modelNodes.Length;
                for( int i = 0; i < count; ++i )
                {
                    ModelNode dataBinding = m_modelNodes[ i ];
                    if( dataBinding.NameHash == hash )
                    {
                        list.Add( dataBinding );
                    }
                }
            }
        }

        /// <summary>
        /// Collects every node whose hash is in the set, keeping the array order.
        /// </summary>
        public void GetModelNodes( HashSet<int> nameHashes, List<ModelNode> list )
        {
            if( m_modelNodes != null )
            {
                list.Clear();

                int count = m_modelNodes.Length;
                for( int i = 0; i < count; ++i )
                {
                    ModelNode dataBinding = m_modelNodes[ i ];
                    if( nameHashes.Contains( dataBinding.NameHash ) )
                    {
                        list.Add( dataBinding );
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first FX with the hash, including FX on inactive children, or null.
        /// </summary>
        public GDFX GetFXComponent( int nameHash )
        {
            if( m_FXComponents != null )
            {
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( fx.NameHash == nameHash )
                    {
                        return fx;
                    }
                }
            }

            return null;
        }

        public GDFX GetFXComponent( string fxName )
        {
            int hash = Engine.HashUtils.HashString( fxName );
            return GetFXComponent( hash );
        }

        /// <summary>
        /// Fills the caller's list with every match; the list is left unchanged when no FX array
        /// exists.
        /// </summary>
        public void GetFXComponents( int nameHash, List<GDFX> list )
        {
            if( m_FXComponents != null )
            {
                list.Clear();
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( fx.NameHash == nameHash )
                    {
                        list.Add( fx );
                    }
                }
            }
        }
        public void GetFXComponents( string fxName, List<GDFX> list )
        {
            int hash = Engine.HashUtils.HashString( fxName );
            GetFXComponents( hash, list );
        }

        // Control
        // -------------------------------------
        public virtual bool IsFXPlaying( string fxName )
        {
            // True when any FX with the hash is playing, so several FX sharing a name count
            // together.
            if( m_FXComponents != null )
            {
                int hash = Engine.HashUtils.HashString( fxName );
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( fx.NameHash == hash && fx.IsPlaying )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the playing state of the first FX whose hash is in the set, without looking at
        /// later matches.
        /// </summary>
        public virtual bool IsFXPlaying( HashSet<int> nameHashes )
        {
            if( m_FXComponents != null )
            {
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( nameHashes.Contains( fx.NameHash ) )
                    {
                        return fx.IsPlaying;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Plays every FX whose hash matches, not just the first one.
        /// </summary>
        public virtual void PlayFX( string fxName )
        {
            if( m_FXComponents != null )
            {
                int hash = Engine.HashUtils.HashString( fxName );
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( fx.NameHash == hash )
                    {
                        fx.Play();
                    }
                }
            }
        }
        public virtual void PlayFX( HashSet<int> nameHashes )
        {
            if( m_FXComponents != null )
            {
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( nameHashes.Contains( fx.NameHash ) )
                    {
                        fx.Play();
                    }
                }
            }
        }
        /// <summary>
        /// Applies the scale to each match before playing it.
        /// </summary>
        public virtual void PlayFX( HashSet<int> nameHashes, float scale )
        {
            if (m_FXComponents != null)
            {
                int count = m_FXComponents.Length;
                for (int i = 0; i < count; ++i)
                {
                    GDFX fx = m_FXComponents[i];
                    if (nameHashes.Contains(fx.NameHash))
                    {
                        fx.SetScale(scale);
                        fx.Play();
                    }
                }
            }
        }

        public void StopFX( string fxName )
        {
            StopFX( fxName, clear: false );
        }
        /// <summary>
        /// Clear and stop are separate operations on the FX; clear is chosen by the flag, and stop
        /// is the default in the one-argument overload.
        /// </summary>
        public virtual void StopFX( string fxName, bool clear )
        {
            if( m_FXComponents != null )
            {
                int hash = Engine.HashUtils.HashString( fxName );
                if (clear)
                {
                    int count = m_FXComponents.Length;
                    for (int i = 0; i < count; ++i)
                    {
                        GDFX fx = m_FXComponents[i];
                        if (fx.NameHash == hash)
                        {
                            fx.Clear();
                        }
                    }
                }
                else
                {
                    int count = m_FXComponents.Length;
                    for (int i = 0; i < count; ++i)
                    {
                        GDFX fx = m_FXComponents[i];
                        if (fx.NameHash == hash)
                        {
                            fx.Stop();
                        }
                    }
                }
            }
        }
        public virtual void StopFX( HashSet<int> nameHashes, bool clear = false )
        {
            if( m_FXComponents != null )
            {
                if (clear)
                {
                    int count = m_FXComponents.Length;
                    for (int i = 0; i < count; ++i)
                    {
                        GDFX fx = m_FXComponents[i];
                        if (nameHashes.Contains(fx.NameHash))
                        {
                            fx.Clear();
                        }
                    }
                }
                else
                {
                    int count = m_FXComponents.Length;
                    for (int i = 0; i < count; ++i)
                    {
                        GDFX fx = m_FXComponents[i];
                        if (nameHashes.Contains(fx.NameHash))
                        {
                            fx.Stop();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sends the parameter to every FX with the matching name hash.
        /// </summary>
        public virtual void SetAnimationParameter( string fxName, GDAnimationParameter parameter )
        {
            if( m_FXComponents != null )
            {
                int hash = Engine.HashUtils.HashString( fxName );
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( fx.NameHash == hash )
                    {
                        fx.SetAnimationParameter( parameter );
                    }
                }
            }
        }
        public virtual void SetAnimationParameter( HashSet<int> nameHashes, GDAnimationParameter parameter )
        {
            if( m_FXComponents != null )
            {
                int count = m_FXComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    GDFX fx = m_FXComponents[ i ];
                    if( nameHashes.Contains( fx.NameHash ) )
                    {
                        fx.SetAnimationParameter( parameter );
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first component assignable to T in update order, so a base type matches its
        /// first subclass instance. Returns null when none match or before initialisation.
        /// </summary>
        public T GetGameplayComponent<T>() where T : GDComponent
        {
            if( m_gameplayComponents != null )
            {
                int count = m_gameplayComponents.Length;
                for( int i = 0; i < count; ++i )
                {
                    T component = m_gameplayComponents[ i ] as T;
                    if( component != null )
                    {
                        return component;
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Raise-if-present wrappers for each phase, called by the per-phase object methods above.
        /// </summary>
        public void PreUpdateGameplayComponents()
        {
            if( OnPreUpdateComponent != null )
            {
                OnPreUpdateComponent();
            }
        }

        public void UpdateGameplayComponents()
        {
            if( OnUpdateComponent != null )
            {
                OnUpdateComponent();
            }
        }

        public void PreFixedUpdateGameplayComponents()
        {
            if( OnPreFixedUpdateComponent != null )
            {
                OnPreFixedUpdateComponent();
            }
        }

        public void FixedUpdateGameplayComponents()
        {
            if( OnFixedUpdateComponent != null )
            {
                OnFixedUpdateComponent();
            }
        }

        public void LateUpdateGameplayComponents()
        {
            if( OnLateUpdateComponent != null )
            {
                OnLateUpdateComponent();
            }
        }

        /// <summary>
        /// Fires only once, and only while valid; later calls are ignored until InitialiseObject
        /// clears the flag.
        /// </summary>
        public virtual void DisconnectedFromRemote()
        {
            if( IsValid &&
                !m_disconnectedFromRemote )
            {
                m_disconnectedFromRemote = true;

                if( OnDisconnectedFromRemote != null )
                {
                    OnDisconnectedFromRemote();
                }
            }
        }

        /// <summary>
        /// Raised on every call while valid, with no once-only guard.
        /// </summary>
        public virtual void NetworkSessionEnded()
        {
            if( IsValid &&
                OnNetworkSessionEnded != null )
            {
                OnNetworkSessionEnded();
            }
        }

        /// <summary>
        /// The aggressor is recorded only for debuff states; the mask test is true when the state
        /// type has either debuff flag.
        /// </summary>
        public virtual void ActivateState( GDState state, 
            GDRemoteAffectMode affectMode, 
            ref GDContext context,
            GDAction onStateEnableAction = null,
            GDAction onStateDisableAction = null )
        {
            if( IsValid &&
                OnActivateState != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor:(state.Type & (GDStateType.RemovableDebuff | GDStateType.UnremovableDebuff))!=0 );
                OnActivateState( state, affectMode, ref internalContext, onStateEnableAction, onStateDisableAction );
            }
        }

        public virtual void DeactivateState( GDState state, GDRemoveStateMode removeMode, GDRemoteAffectMode affectMode, ref GDContext context )
        {
            if( IsValid &&
                OnDeactivateState != null )
            {
                // The aggressor is recorded only when the type is exactly RemovableBuff; an
                // equality test, not a flag mask.
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: state.Type == GDStateType.RemovableBuff );
                OnDeactivateState( state, removeMode, affectMode, ref internalContext );
            }
        }

        public virtual void DeactivateStateType( GDStateType stateType, GDRemoveStateMode removeMode, GDRemoteAffectMode affectMode, ref GDContext context )
        {
            if( IsValid &&
                OnDeactivateStateType != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnDeactivateStateType( stateType, removeMode, affectMode, ref internalContext );
            }
        }

        /// <summary>
        /// Only positive damage records the aggressor, so zero or negative amounts leave the last
        /// aggressor unchanged.
        /// </summary>
        public virtual void DealDamage( float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback )
        {
            if( IsValid &&
                OnDealDamage != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: amount > 0f );
                OnDealDamage( amount, affectMode, ref internalContext, callback );
            }
        }

        public virtual void Heal( float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback )
        {
            if( IsValid &&
                OnHeal != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnHeal( amount, affectMode, ref internalContext, callback );
            }
        }

        public virtual void IncreaseMegaCharge( float amount, ref GDContext context )
        {
            if( IsValid &&
                OnIncreaseMegaCharge != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnIncreaseMegaCharge( amount, ref internalContext );
            }
        }

        /// <summary>
        /// The cache is refreshed after the handler has moved the object, and only when some
        /// handler exists.
        /// </summary>
        public virtual void SetPosition( Vector3 position, ref GDContext context )
        {
            if( IsValid &&
                OnSetPosition != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnSetPosition( ref position, ref internalContext );

                this.UpdateCachedPositionalData( force: false );
            }
        }

        public virtual void SetVelocity( Vector3 velocity, ref GDContext context )
        {
            if( IsValid &&
                OnSetVelocity != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnSetVelocity( ref velocity, ref internalContext );
            }
        }

        public virtual void SetTransform( Engine.GenericTransform transform, ref GDContext context )
        {
            if( IsValid &&
                OnSetTransform != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnSetTransform( ref transform, ref internalContext );

                this.UpdateCachedPositionalData( force: false );
            }
        }

        public virtual void ResetToTransform( Engine.GenericTransform transform, ref GDContext context )
        {
            if( IsValid &&
                OnResetToTransform != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnResetToTransform( ref transform, ref internalContext );

                this.UpdateCachedPositionalData( force: false );
            }
        }

        /// <summary>
        /// A zero-length force never records the aggressor.
        /// </summary>
        public virtual void PhysicalPush( Vector3 force, GDOffset offset, UnityEngine.ForceMode forceMode, ref GDContext context )
        {
            if( IsValid &&
                OnPhysicalPush != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: force.sqrMagnitude > 0f );
                OnPhysicalPush( ref force, offset, forceMode, ref internalContext );
            }
        }

        public virtual void PhysicalPushAtLocation( Vector3 force, Vector3 applicationPosition, UnityEngine.ForceMode forceMode, ref GDContext context )
        {
            if( IsValid &&
                OnPhysicalPushAtLocation != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: force.sqrMagnitude > 0f );
                OnPhysicalPushAtLocation( ref force, ref applicationPosition, forceMode, ref internalContext );
            }
        }

        public virtual void AddExplosionForce( float force, Vector3 source, float radius, float upwardsModifier, UnityEngine.ForceMode forceMode, ref GDContext context )
        {
            if( IsValid &&
                OnAddExplosionForce != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: force > 0f );
                OnAddExplosionForce( force, ref source, radius, upwardsModifier, forceMode, ref internalContext );
            }
        }

        /// <summary>
        /// Needs context.Self to be non-null. Allyship is judged from the colliding object's point
        /// of view, and a positive force from an ally is not recorded as aggression.
        /// </summary>
        public virtual void CollisionWithVehicle(float force, ref GDContext context)
        {
            if (IsValid && OnCollisionWithVehicle != null)
            {
                bool bIsAlly = (context.Self.CalculateObjectRelationship(this) & GDObjectRelationship.Ally) != 0;
                GDContext internalContext = CalculateContextOnExternalAction(ref context, force > 0f && !bIsAlly);
                OnCollisionWithVehicle(force, ref internalContext);
            }
        }

        public virtual void PhysicalRotation( Vector3 torque, UnityEngine.ForceMode forceMode, ref GDContext context )
        {
            if( IsValid &&
                OnPhysicalRotation != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: torque.sqrMagnitude > 0f );
                OnPhysicalRotation( ref torque, forceMode, ref internalContext );
            }
        }

        /// <summary>
        /// Feedback effects are passed through with a rebuilt context and never change the last
        /// aggressor.
        /// </summary>
        public virtual void PlayCameraShake( Game.CameraShakeEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context )
        {
            if( IsValid &&
                OnPlayCameraShake != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnPlayCameraShake( effect, amplitude, delay, playSpeed, ref internalContext );
            }
        }

        public virtual void StopCameraShake( Game.CameraShakeEffect effect, ref GDContext context )
        {
            if( IsValid &&
                OnStopCameraShake != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnStopCameraShake( effect, ref internalContext );
            }
        }

        public virtual void PlayPadRumble( Game.PadRumbleEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context )
        {
            if( IsValid &&
                OnPlayPadRumble != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnPlayPadRumble( effect, amplitude, delay, playSpeed, ref internalContext );
            }
        }

        public virtual void StopPadRumble( Game.PadRumbleEffect effect, ref GDContext context )
        {
            if( IsValid &&
                OnStopPadRumble != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnStopPadRumble( effect, ref internalContext );
            }
        }

        public virtual void PlayPostProcessScreenEffect( Game.PostProcessScreenEffect effect, float delay, float playSpeed, ref GDContext context )
        {
            if( IsValid &&
                OnPlayPostProcessScreenEffect != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnPlayPostProcessScreenEffect( effect, delay, playSpeed, ref internalContext );
            }
        }

        public virtual void StopPostProcessScreenEffect( Game.PostProcessScreenEffect effect, ref GDContext context )
        {
            if( IsValid &&
                OnStopPostProcessScreenEffect != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnStopPostProcessScreenEffect( effect, ref internalContext );
            }
        }

        public virtual void SetSpeed( float speed, GDChangeSpeedMode mode, bool bypassImmunity, ref GDContext context )
        {
            if( IsValid &&
                OnSetSpeed != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnSetSpeed( speed, mode, bypassImmunity, ref internalContext );
            }
        }

        /// <summary>
        /// Level-flow notifications are forwarded only while the object is valid.
        /// </summary>
        public virtual void NotifyRestartLevelFlow()
        {
            if( IsValid &&
                OnRestartLevelFlow != null )
            {
                OnRestartLevelFlow();
            }
        }

        public virtual void NotifyLevelFlowStateChanged(Gameplay.ELevelFlowState newState)
        {
            if (IsValid && 
                OnLevelFlowStateChanged != null)
            {
                OnLevelFlowStateChanged(newState);
            }
        }

        public virtual void NotifyLevelFlowRoundEnded()
        {
            if (IsValid &&
                OnLevelFlowRoundEnded != null)
            {
                OnLevelFlowRoundEnded();
            }
        }

        public virtual void NotifyLevelFlowRoundRestart()
        {
            if (IsValid &&
                OnLevelFlowRoundRestart != null)
            {
                OnLevelFlowRoundRestart();
            }
        }

        public virtual void NotifyCustomEventTriggered( GDActionCustomEvent.ECustomEvent type, ref GDContext context )
        {
            if( IsValid &&
                OnOnCustomEventTriggered != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnOnCustomEventTriggered( type, ref internalContext );
            }
        }

        /// <summary>
        /// Runs even on an invalid object. Handlers run first, then the kill is registered with the
        /// event system using the same context.
        /// </summary>
        public virtual void NotifyKilledObject( ref GDContext context )
        {
            if( OnKilledObject != null )
            {
                OnKilledObject( ref context );
            }

            GDEventSystem eventSystem = GDEventSystem.Instance();
            eventSystem.RegisterKillEvent( ref context );
        }

        /// <summary>
        /// Hook for the proxied aggressor of a kill; empty in the base class.
        /// </summary>
        public virtual void NotifyProxiedKillObject( ref GDContext context )
        {
        }

        /// <summary>
        /// Forwards a callback value with a rebuilt context, only while valid.
        /// </summary>
        public void Callback( IGDCallback callback, float value, ref GDContext context )
        {
            if( IsValid &&
                OnCallback != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: false );
                OnCallback( callback, value, ref internalContext );
            }
        }

        /// <summary>
        /// Forwards whatever validity state the object is in, so components can track modifications
        /// before the object becomes valid.
        /// </summary>
        public void NotifyModificationEnabled( GDModification modification )
        {
            if( OnModificationEnabled != null )
            {
                OnModificationEnabled( modification );
            }
        }

        public void NotifyModificationDisabled( GDModification modification )
        {
            if( OnModificationDisabled != null )
            {
                OnModificationDisabled( modification );
            }
        }

        /// <summary>
        /// Rescans the hierarchy for model nodes; used during initialisation and available to
        /// subclasses.
        /// </summary>
        protected void RefreshModelNodesCache()
        {
            m_modelNodes = GetComponentsInChildren<ModelNode>();
        }

        /// <summary>
        /// Components are sorted first, because the modification lookup and the UniqueID numbering
        /// both depend on that order.
        /// </summary>
        protected void InitialiseGameplayComponents()
        {
            m_gameplayComponents = GetComponentsInChildren<GDComponent>();
            // Array.Sort is not stable, so components with equal update order may end up in any
            // relative order.
            Array.Sort( m_gameplayComponents, CompareGameplayComponentsUpdateOrder );

            RefreshModelNodesCache();
            m_FXComponents = GetComponentsInChildren<GDFX>( true );
            // Depends on the sorted array, and must come before component initialisation, since
            // modification-based properties read it.
            m_modifications = this.GetGameplayComponent<GDModificationComponent>();
            m_weaponComponents = GetComponentsInChildren<GDWeaponComponent>();

            int fxCount = m_FXComponents.Length;
            for( int i = 0; i < fxCount; ++i )
            {
                // FX are linked to this object before the components initialise, so components can
                // find and use them.
                m_FXComponents[ i ].OnLinkWithObject( this );
            }

            int componentCount = m_gameplayComponents.Length;
            for( int i = 0; i < componentCount; ++i )
            {
                // The index in the sorted array becomes the component's UniqueID.
                m_gameplayComponents[ i ].UniqueID = i;
                m_gameplayComponents[ i ].InitialiseComponent( this );
            }

            // Queried again after component initialisation, so the array matches the hierarchy as
            // it stands now.
            m_FXComponents = GetComponentsInChildren<GDFX>( true );
        }

        private static int CompareGameplayComponentsUpdateOrder( GDComponent c1, GDComponent c2 )
        {
            // Ascending update order: components with lower values update earlier.
            return c1.GetUpdateOrder().CompareTo( c2.GetUpdateOrder() );
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - MonoBehaviour
        // ---------------------------------------------------------------------------------
        // Accessors
        // -------------------------------------
        public Transform  Transform            { get { return m_transform; } }
        /// <summary>
        /// Position, Rotation and Scale are local values. They match world values only when the
        /// object has no transformed parent.
        /// </summary>
        public virtual Vector3 Position 
        { 
            get 
            { 
                return m_transform.localPosition;
            }
            set 
            { 
                m_transform.localPosition = value;
            }
        }
        public virtual Quaternion Rotation     
        { 
            get 
            { 
                return m_transform.localRotation;
            }
            set
            {
                m_transform.localRotation = value;
            }
        }
        public virtual Vector3 Scale          
        { 
            get 
            {
                return m_transform.localScale;
            }
            set 
            { 
                m_transform.localScale = value;
            }
        }
        public Bounds Bounds 
        {
            get 
            {
                return m_bounds;
            }
        }
        /// <summary>
        /// Bounds centre scaled, rotated and offset by the position. For example, position 0,
        /// identity rotation, scale 2 and bounds centre (0,1,0) give (0,2,0).
        /// </summary>
        public Vector3 Centre
        {
            get
            {
                return Position + Rotation * Vector3.Scale( Scale, m_bounds.center );
            }
        }
        /// <summary>
        /// The point halfway along the bounds depth in front of the centre. With bounds centre
        /// (0,1,0), depth 4 and scale 2, the local point (0,1,2) becomes (0,2,4).
        /// </summary>
        public Vector3 Front
        {
            get
            {
                return Position + Rotation * Vector3.Scale( Scale, m_bounds.center + Vector3.forward * m_bounds.size.z * 0.5f );
            }
        }
        public Vector3 CachedPosition { get { return m_cachedPosition; } }
        public Quaternion CachedRotation { get { return m_cachedRotation; } }
        public Vector3 CachedScale { get { return m_cachedScale; } }
        public Vector3 CachedCentre { get { return m_cachedCentre; } }
        public Vector3 CachedFront { get { return m_cachedFront; } }
        public float CachedRadius { get { return m_cachedRadius; } }
        /// <summary>
        /// Zero hitbox extents mean no hitboxes were found, so the mesh centre is used instead;
        /// otherwise the hitbox centre is transformed with the cached pose.
        /// </summary>
        public Vector3 CachedHitboxCentre 
        {
            get
            {
                if(m_hitboxBounds.extents == Vector3.zero)
                { 
                    return CachedCentre;
                }
                else
                {
                    return CachedTransformPoint(m_hitboxBounds.center);
                }
            }
        }

        public Vector3 CachedForward { get { return m_cachedForward; } }
        /// <summary>
        /// Computed on each access from the cached rotation, unlike forward and up.
        /// </summary>
        public Vector3 CachedRight { get { return m_cachedRotation * Vector3.right; } }
        public Vector3 CachedUp { get { return m_cachedUp; } }

        /// <summary>
        /// Undoes only the rotation; scale and position do not affect directions.
        /// </summary>
        public Vector3 CachedInverseTransformDirection( Vector3 direction )
        {
            return Quaternion.Inverse( m_cachedRotation ) * direction;
        }

        public Vector3 CachedInverseTransformDirection( float x, float y, float z )
        {
            return CachedInverseTransformDirection( new Vector3( x, y, z ) );
        }

        /// <summary>
        /// Inverse of CachedTransformPoint: subtract the position, undo the rotation, then divide
        /// by the scale. A zero scale component divides by zero and yields infinity in that axis.
        /// </summary>
        public Vector3 CachedInverseTransformPoint( Vector3 position )
        {
            var invScale = new Vector3( 1f / m_cachedScale.x, 1f / m_cachedScale.y, 1f / m_cachedScale.z );

            return Vector3.Scale( Quaternion.Inverse( m_cachedRotation ) * (position - m_cachedPosition), invScale );
        }

        public Vector3 CachedInverseTransformPoint( float x, float y, float z )
        {
            return CachedInverseTransformPoint( new Vector3( x, y, z ) );
        }

        public Vector3 CachedInverseTransformVector( Vector3 vector )
        {
            var invScale = new Vector3( 1f / m_cachedScale.x, 1f / m_cachedScale.y, 1f / m_cachedScale.z );

            return Vector3.Scale( Quaternion.Inverse( m_cachedRotation ) * vector, invScale );
        }

        public Vector3 CachedInverseTransformVector( float x, float y, float z )
        {
            return CachedInverseTransformVector( new Vector3( x, y, z ) );
        }

        public Vector3 CachedTransformDirection( Vector3 direction )
        {
            return m_cachedRotation * direction;
        }

        public Vector3 CachedTransformDirection( float x, float y, float z )
        {
            return CachedTransformDirection( new Vector3( x, y, z ) );
        }

        /// <summary>
        /// Scale, then rotate, then translate. For example, with position (1,0,0), no rotation and
        /// scale 2, the point (1,1,1) maps to (3,2,2).
        /// </summary>
        public Vector3 CachedTransformPoint( Vector3 position )
        {
            return m_cachedPosition + (m_cachedRotation * Vector3.Scale( position, m_cachedScale ));
        }

        public Vector3 CachedTransformPoint( float x, float y, float z )
        {
            return CachedTransformPoint( new Vector3( x, y, z ) );
        }

        /// <summary>
        /// Like the point version, but without the translation, so vectors keep their scale but not
        /// the position.
        /// </summary>
        public Vector3 CachedTransformVector( Vector3 vector )
        {
            return (m_cachedRotation * (Vector3.Scale( vector, m_cachedScale )));
        }

        public Vector3 CachedTransformVector( float x, float y, float z )
        {
            return CachedTransformVector( new Vector3( x, y, z ) );
        }

        protected void CheckForSafeUseOfLocalPosition()
        {
            for( var parentTransform = this.transform.parent; parentTransform != null; parentTransform = parentTransform.parent )
            {
                if( parentTransform.position != Vector3.zero ||
                    parentTransform.rotation != Quaternion.identity ||
                    parentTransform.localScale != Vector3.one )
                {
                    break;
                }
            }
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - Networking
        // ---------------------------------------------------------------------------------
        protected enum ENetMessageType
        {
            /// <summary>
            /// The values are sent as message type IDs, so peers must agree on this order. Last
            /// equals the number of messages defined here.
            /// </summary>
            RequestSetStatus = 0,
            NotifySetStatus,
            RequestTriggerEnter,
            RequestTriggerExit,
            NotifyTriggerEnter,
            NotifyTriggerExit,

            Last,
        }

        /// <summary>
        /// Only stored here. Code outside this class decides what it holds and when it changes.
        /// </summary>
        public int NetworkSerializedDataHash
        {
            get
            {
                return m_networkSerializedDataHash;
            }
            set
            {
                m_networkSerializedDataHash = value;
            }
        }

        public double LastNetworkSendTime
        {
            get
            {
                return m_lastNetworkSendTime;
            }
            set
            {
                m_lastNetworkSendTime = value;
            }
        }

        // Timing
        // -------------------------------------
        public virtual float GetNetworkSendInterval()
        {
            // Base send interval; subclasses override it to send more or less often.
            return 0.1f;
        }

        // Serialization / Deserialization
        // -------------------------------------
        public virtual int NetworkSendChannel()
        {
            return NetworkConstants.k_DefaultChannel;
        }

        /// <summary>
        /// Off by default; subclasses that send state opt in and override the serialize and
        /// deserialize pair.
        /// </summary>
        public virtual bool IsNetworkSerializationEnabled()
        {
            return false;
        }

        public virtual void OnNetworkSerialize( NetworkUtils.Writer writer )
        {
        }

        public virtual void OnNetworkDeserialize( NetworkUtils.Reader reader )
        {
        }

        public virtual void Receive( int multipurposeInt, byte[] multipurposeData )
        {
        }

        // Communication
        // -------------------------------------
        public virtual void OnNetworkReceiveMessage( uint messageTypeID, NetworkUtils.Reader reader )
        {
            // Routes each received ID to its handler; IDs outside the known set are ignored.
            var msg = (ENetMessageType)messageTypeID;
            switch( msg )
            {
                case ENetMessageType.RequestSetStatus:
                    OnReceiveRequestSetStatus( reader ); break;
                case ENetMessageType.NotifySetStatus:
                    OnReceiveNotifySetStatus( reader ); break;
                case ENetMessageType.RequestTriggerEnter:
                    OnReceiveRequestTriggerEnter( reader ); break;
                case ENetMessageType.RequestTriggerExit:
                    OnReceiveRequestTriggerExit( reader ); break;
                case ENetMessageType.NotifyTriggerEnter:
                    OnReceiveNotifyTriggerEnter( reader ); break;
                case ENetMessageType.NotifyTriggerExit:
                    OnReceiveNotifyTriggerExit( reader ); break;
                default: break;
            }
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - Events / Delegates
        // ---------------------------------------------------------------------------------
        public struct StaggeredUpdate
        {
            public Type                 Type;
            public GDStandardUpdateType UpdateType;
            public UpdateDelegate       Delegate;
            public int                  FrameSkip;
        }

        /// <summary>
        /// Describes a delegate the module may run in its parallel update pass.
        /// </summary>
        public struct ParallelUpdate
        {
            public Type                 Type;
            public GDStandardUpdateType UpdateType;
            public UpdateDelegate       Delegate;
        }

        public List<StaggeredUpdate> StaggeredUpdates
        {
            get
            {
                return m_staggeredUpdates;
            }
        }
        public List<ParallelUpdate> ParallelUpdates
        {
            get
            {
                return m_parallelUpdates;
            }
        }

        /// <summary>
        /// Must be called before the object becomes valid. SubscribeToUpdates subscribes to
        /// staggered updates only if the list already exists at that moment.
        /// </summary>
        public void RegisterStaggeredUpdate( UpdateDelegate updateFunc, GDStandardUpdateType updateType, Type type, int frameSkip )
        {
            if( m_staggeredUpdates == null )
            {
                m_staggeredUpdates = new List<StaggeredUpdate>( 4 );
            }

            var update = new StaggeredUpdate();
            update.Type = type;
            update.UpdateType = updateType;
            update.Delegate = updateFunc;
            update.FrameSkip = frameSkip;

            m_staggeredUpdates.Add( update );
        }

        /// <summary>
        /// Must likewise be registered before OnBecomeValid, which subscribes to parallel updates
        /// only when this list exists.
        /// </summary>
        public void RegisterParallelUpdate( UpdateDelegate updateFunc, GDStandardUpdateType updateType, Type type )
        {
            if( m_parallelUpdates == null )
            {
                m_parallelUpdates = new List<ParallelUpdate>( 4 );
            }

            var update = new ParallelUpdate();
            update.Type = type;
            update.UpdateType = updateType;
            update.Delegate = updateFunc;
            
            m_parallelUpdates.Add( update );
        }

        /// <summary>
        /// The index refers to the registration order in the list. An out-of-range index throws.
        /// </summary>
        public void RunStaggeredUpdate( int updateIndex )
        {
            m_staggeredUpdates[updateIndex].Delegate();
        }

        public void RunParallelUpdate( int updateIndex )
        {
            m_parallelUpdates[updateIndex].Delegate();
        }

        // ---------------------------------------------------------------------------------
        // Methods / Functions - Status
        // ---------------------------------------------------------------------------------
        public GDObjectStatus Status                        { get { return m_status; } }
        public bool IsDestroyed                             { get { return m_status == GDObjectStatus.Destroyed; } }
        public bool IsDisabled                              { get { return m_status == GDObjectStatus.Disabled; } }

        // Delegates
        // -------------------------------------
        public void RegisterCustomPayloadHandler( GDObjectStatus status, OnSerializeCustomPayload serializeDelegate, OnDeserializeCustomPayload deserializeDelegate )
        {
            // Both arrays are allocated together, one slot per status value, and handlers for the
            // same status are combined as multicast delegates.
            if( m_onSerializeCustomPayload == null )
            {
                var count = Engine.EnumUtils.Count<GDObjectStatus>();
                m_onSerializeCustomPayload = new OnSerializeCustomPayload[ count ];
                m_onDeserializeCustomPayload = new OnDeserializeCustomPayload[ count ];
            }
            m_onSerializeCustomPayload[ (int)status ] += serializeDelegate;
            m_onDeserializeCustomPayload[ (int)status ] += deserializeDelegate;
        }
        /// <summary>
        /// Removes both delegates from their status slots. The arrays are only touched once they
        /// have been allocated.
        /// </summary>
        public void UnregisterCustomPayloadHandler( GDObjectStatus status, OnSerializeCustomPayload serializeDelegate, OnDeserializeCustomPayload deserializeDelegate )
        {
            if( m_onDeserializeCustomPayload != null )
            {
                m_onSerializeCustomPayload[ (int)status ] -= serializeDelegate;
                m_onDeserializeCustomPayload[ (int)status ] -= deserializeDelegate;
            }
        }

        // Control
        // -------------------------------------
        public virtual void SetStatus( GDObjectStatus status, GDStatusChangeType statusChangeType, GDRemoteAffectMode affectMode, ref GDContext context )
        {
            // This object applies the change when it is locally controlled and the matching Local
            // or Remote-affects-local flag is set. Otherwise, with networking, it sends a request
            // to the owner under the affects-remote flags. A null context.Self counts as local in
            // the first branch and as remote in the second.
            if( !m_currentlySettingStatus )
            {
                if( IsLocallyControlled )
                {
                    if( context.Self == null || context.Self.IsLocallyControlled )
                    {
                        if( (affectMode & GDRemoteAffectMode.LocalAffectsLocal) != GDRemoteAffectMode.None )
                        {
                            DoSetStatus( status, statusChangeType, ref context );
                        }
                    }
                    else
                    {
                        if( (affectMode & GDRemoteAffectMode.RemoteAffectsLocal) != GDRemoteAffectMode.None )
                        {
                            DoSetStatus( status, statusChangeType, ref context );
                        }
                    }
                }
                else if( Networking != null )
                {
                    // A remote object without networking cannot be changed through this path at
                    // all.
                    if( context.Self != null && context.Self.IsLocallyControlled )
                    {
                        if( (affectMode & GDRemoteAffectMode.LocalAffectsRemote) != GDRemoteAffectMode.None )
                        {
                            SendRequestSetStatus( status, statusChangeType, ref context );
                        }
                    }
                    else
                    {
                        if( (affectMode & GDRemoteAffectMode.RemoteAffectsRemote) != GDRemoteAffectMode.None )
                        {
                            SendRequestSetStatus( status, statusChangeType, ref context );
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Convenience overloads that use the default affect mode and, in the shorter form, an
        /// undefined change type.
        /// </summary>
        public void SetStatus( GDObjectStatus status, GDStatusChangeType changeType, ref GDContext context )
        {
            SetStatus( status, changeType, GDConstants.DefaultRemoteAffectMode, ref context );
        }
        public void SetStatus( GDObjectStatus status, ref GDContext context )
        {
            SetStatus( status, GDStatusChangeType.Undefined, GDConstants.DefaultRemoteAffectMode, ref context );
        }

        /// <summary>
        /// Applies the status on this machine only. It skips CanChangeStatusTo and sends no notify
        /// message to other machines.
        /// </summary>
        public void ForceLocalStatus( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            SetStatusInternal( status, statusChangeType, ref context, null );
        }
        public void ForceLocalStatus( GDObjectStatus status, ref GDContext context )
        {
            SetStatusInternal( status, GDStatusChangeType.Undefined, ref context, null );
        }

        /// <summary>
        /// Sets the starting status directly, with no events, no handlers and no network traffic.
        /// </summary>
        protected void SetInitialStatus( GDObjectStatus status )
        {
            m_status = status;
        }
        /// <summary>
        /// The applying side runs the transition, then notifies the other copies, adding any custom
        /// payload serialised for the new status.
        /// </summary>
        private void DoSetStatus( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( m_status != status && 
                CanChangeStatusTo( status, statusChangeType, ref context ) )
            {
                SetStatusInternal( status, statusChangeType, ref context, null );

                if( Networking != null )
                {
                    // The shared writer is cleared even when no serializer exists, so the notify
                    // message always carries a payload, possibly empty.
                    s_customPayloadWriter.Clear();

                    if( m_onSerializeCustomPayload != null &&
                        m_onSerializeCustomPayload[ (int)status ] != null )
                    {
                        m_onSerializeCustomPayload[ (int)status ]( s_customPayloadWriter );
                    }

                    SendNotifySetStatus( status, statusChangeType, ref context, s_customPayloadWriter );
                }
            }
        }
        /// <summary>
        /// The re-entry guard is set for the whole transition. m_status is written only after
        /// OnStatusChanged, so handlers still read the old status from Status.
        /// </summary>
        protected virtual void SetStatusInternal( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context, NetworkUtils.Reader customPayload )
        {
            if( status != m_status )
            {
                m_currentlySettingStatus = true;

                // Only a change to Destroyed records the aggressor as the last aggressor.
                GDContext internalContext = CalculateContextOnExternalAction( externalContext: ref context, saveAggressor: status == GDObjectStatus.Destroyed );
                // When no aggressor is known, a recent aggressor within the remember window is
                // used, so kills still get credited.
                if( internalContext.CurrentAggressor == null )
                {
                    internalContext.CurrentAggressor = GetLastRecentAggressor();
                }
                // The custom payload is read only for notify messages; local calls pass a null
                // reader.
                if( customPayload != null && 
                    m_onDeserializeCustomPayload != null &&
                    m_onDeserializeCustomPayload[ (int)status ] != null )
                {
                    m_onDeserializeCustomPayload[ (int)status ]( customPayload );
                }

                OnStatusChanged( m_status, status, statusChangeType, ref internalContext );

                m_status = status;
                m_currentlySettingStatus = false;
            }
        }

        /// <summary>
        /// Wire layout: the status, then the change type as packed uints, then the context.
        /// OnReceiveRequestSetStatus reads them in the same order.
        /// </summary>
        private void SendRequestSetStatus( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            var msg = Networking.StartObjectMessage( (uint)ENetMessageType.RequestSetStatus );
            msg.WritePackedUInt32( (uint)status );
            msg.WritePackedUInt32( (uint)statusChangeType );
            context.Serialize( msg );

            Networking.SendToObjectOwner( msg, NetworkConstants.k_DefaultChannel );
        }
        /// <summary>
        /// Same layout as the request, followed by the custom payload, which receivers hand to the
        /// deserializer for the new status.
        /// </summary>
        private void SendNotifySetStatus( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context, NetworkUtils.Writer customPayload )
        {
            var msg = Networking.StartObjectMessage( (uint)ENetMessageType.NotifySetStatus );
            msg.WritePackedUInt32( (uint)status );
            msg.WritePackedUInt32( (uint)statusChangeType );
            context.Serialize( msg );
            msg.Write( customPayload );

            Networking.SendToObject( msg, NetworkConstants.k_DefaultChannel );
        }
        /// <summary>
        /// Assumes the status values run from 0 up to count-1; with 7 values, 0 to 6 pass and 7 is
        /// rejected.
        /// </summary>
        private static bool IsKnownStatus( uint value )
        {
            return value < (uint)Engine.EnumUtils.Count<GDObjectStatus>();
        }
        /// <summary>
        /// The owner applies the requested change through DoSetStatus, so CanChangeStatusTo still
        /// applies and the result is broadcast. The affect-mode flags are not checked again.
        /// </summary>
        private void OnReceiveRequestSetStatus( NetworkUtils.Reader reader )
        {
            uint rawStatus = reader.ReadPackedUInt32();
            if( !IsKnownStatus( rawStatus ) )
            {
                return;
            }
            var status = (GDObjectStatus)rawStatus;
            var statusChangeType = (GDStatusChangeType)reader.ReadPackedUInt32();
            var context = new GDContext();
            context.Deserialize( reader );
            DoSetStatus( status, statusChangeType, ref context );
        }
        /// <summary>
        /// After the context is read, the reader sits at the custom payload, which
        /// SetStatusInternal passes to the deserializer.
        /// </summary>
        private void OnReceiveNotifySetStatus( NetworkUtils.Reader reader )
        {
            uint rawStatus = reader.ReadPackedUInt32();
            if( !IsKnownStatus( rawStatus ) )
            {
                return;
            }
            var status = (GDObjectStatus)rawStatus;
            var statusChangeType = (GDStatusChangeType)reader.ReadPackedUInt32();
            var context = new GDContext();
            context.Deserialize( reader );

            SetStatusInternal( status, statusChangeType, ref context, reader );
        }

        // Event handlers
        // -------------------------------------
        public virtual bool CanChangeStatusTo( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            return status != (m_status);
        }

        /// <summary>
        /// Runs the exit step for the old status, then credits a kill on destruction, then raises
        /// the general changed event, and finally runs the entry step for the new status.
        /// </summary>
        protected virtual void OnStatusChanged( GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            switch( previousStatus )
            {
                case GDObjectStatus.None:
                    break;
                case GDObjectStatus.Active:
                    OnDeactivateObject( statusChangeType, ref context );
                    break;
                case GDObjectStatus.Inactive:
                    break;
                case GDObjectStatus.Destroyed:
                    OnUndestroyObject( statusChangeType, ref context );
                    break;
                case GDObjectStatus.Teleporting:
                    break;
                case GDObjectStatus.Replaced:
                    break;
                case GDObjectStatus.Disabled:
                    // A disabled GameObject is reactivated before the enabled event, so handlers
                    // run on an active GameObject.
                    gameObject.SetActive( true );
                    OnEnableObject( statusChangeType, ref context );
                    break;
                default:
                    break;
            }

            // Destruction with the Remove change type credits no kill. Otherwise the aggressor is
            // credited, or this object itself when no aggressor is known.
            if( newStatus == GDObjectStatus.Destroyed && 
                statusChangeType != GDStatusChangeType.Remove )
            {
                if( context.CurrentAggressor != null )
                {
                    GDObject aggressor = context.CurrentAggressor;
                    GDContext aggressorContext = aggressor.Context;

                    aggressorContext.CurrentTarget = this;
                    aggressorContext.CurrentObject = this;
                    aggressorContext.CurrentWeapon = context.CurrentWeapon;
                    // The aggressor gets its own context naming this object as target and object,
                    // along with the weapon that caused the destruction.
                    aggressor.NotifyKilledObject( ref aggressorContext );

                    // A proxied aggressor is also told, but through its separate proxied-kill
                    // hook, not as a normal kill.
                    if( context.ProxiedAggressor != null )
                    {
                        GDObject proxiedAggressor = context.ProxiedAggressor;
                        GDContext proxiedContext = proxiedAggressor.Context;

                        proxiedContext.CurrentTarget = this;
                        proxiedContext.CurrentObject = this;
                        proxiedContext.CurrentWeapon = context.CurrentWeapon;
                        proxiedAggressor.NotifyProxiedKillObject( ref proxiedContext );
                    }
                }
                else
                {
                    GDContext internalContext = m_context;
                    internalContext.CurrentTarget = this;
                    internalContext.CurrentObject = this;
                    internalContext.CurrentWeapon = context.CurrentWeapon;
                    NotifyKilledObject( ref internalContext );
                }
            }

            if( OnObjectStatusChanged != null )
            {
                OnObjectStatusChanged( previousStatus, newStatus, statusChangeType, ref context );
            }

            switch( newStatus )
            {
                case GDObjectStatus.None:
                    break;
                case GDObjectStatus.Active:
                    OnActivateObject( statusChangeType, ref context );
                    break;
                case GDObjectStatus.Inactive:
                    break;
                case GDObjectStatus.Destroyed:
                    OnDestroyObject( statusChangeType, ref context );
                    break;
                case GDObjectStatus.Teleporting:
                    break;
                case GDObjectStatus.Replaced:
                    break;
                case GDObjectStatus.Disabled:
                    // The GameObject is deactivated before the disabled event is raised, so
                    // handlers run on an inactive GameObject.
                    gameObject.SetActive( false );
                    OnDisableObject( statusChangeType, ref context );
                    break;
                default:
                    break;
            }
        }

        protected virtual bool CanBeDestroyed( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            return true;
        }
        protected virtual bool CanBeUndestroyed( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            return false;
        }

        /// <summary>
        /// The destroyed hook raises its event only when handlers exist; subclasses can override it
        /// to add behaviour.
        /// </summary>
        protected virtual void OnDestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( OnObjectDestroyed != null )
            {
                OnObjectDestroyed( statusChangeType, ref context );
            }
        }
        protected virtual void OnUndestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( OnObjectUndestroyed != null )
            {
                // The location is built from the context's position and rotation with unit scale;
                // OnStatusChanged passes the context from SetStatusInternal.
                Engine.GenericTransform location = new Engine.GenericTransform( context.CurrentPosition, context.CurrentRotation, Vector3.one );
                OnObjectUndestroyed( statusChangeType, ref location, ref context );
            }
        }
        protected virtual void OnEnableObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( OnObjectEnabled != null )
            {
                OnObjectEnabled( statusChangeType, ref context );
            }
        }
        protected virtual void OnDisableObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( OnObjectDisabled != null )
            {
                OnObjectDisabled( statusChangeType, ref context );
            }
        }
        protected virtual void OnActivateObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( OnObjectActivated != null )
            {
                OnObjectActivated( statusChangeType, ref context );
            }
        }
        protected virtual void OnDeactivateObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( OnObjectDeactivated != null )
            {
                OnObjectDeactivated( statusChangeType, ref context );
            }
        }
     
        // ---------------------------------------------------------------------------------
        // Methodss / Functions - Registers
        // ---------------------------------------------------------------------------------
        public Dictionary<string, int> IntValuesRegister        { get { return m_intValuesRegister; } }
        public Dictionary<string, float> FloatValuesRegister    { get { return m_floatValuesRegister; } }

        /// <summary>
        /// Creates the int store on first use. Writing an existing key overwrites its value.
        /// </summary>
        public void SetRegisterValue( string key, int value )
        {
            if( m_intValuesRegister == null )
            {
                m_intValuesRegister = new Dictionary<string, int>();
            }

            m_intValuesRegister[key] = value;
        }
        /// <summary>
        /// Separate float store, so the same key can hold both an int and a float value.
        /// </summary>
        public void SetRegisterValue( string key, float value )
        {
            if( m_floatValuesRegister == null )
            {
                m_floatValuesRegister = new Dictionary<string, float>();
            }

            m_floatValuesRegister[key] = value;
        }

        /// <summary>
        /// Returns the default when the store has not been created or the key is missing.
        /// </summary>
        public int GetRegisterValueInt( string key, int defaultValue = 0 )
        {
            int result;
            if( m_intValuesRegister != null &&
                m_intValuesRegister.TryGetValue( key, out result ) )
            {
                return result;
            }
            return defaultValue;
        }
        public float GetRegisterValueFloat( string key, float defaultValue = 0 )
        {
            float result;
            if( m_floatValuesRegister != null &&
                m_floatValuesRegister.TryGetValue( key, out result ) )
            {
                return result;
            }
            return defaultValue;
        }
    }
}
