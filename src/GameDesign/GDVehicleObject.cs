/*
 * Manages one vehicle from spawn to despawn. OnSpawn records the spawn transform and links the
 * entrant. If the loader already holds the chosen vehicle, initialisation runs at once; otherwise
 * the rigidbody goes kinematic and the object waits for the loader's callback.
 * InitialiseLoadedVehicle takes the setup and model from the loader entry and instantiates the
 * render model, then Initialise finds the Gameplay, Model, FX and UI children, creates weapons for
 * the game mode, builds components, bounds, hitboxes and FX controllers, and detaches the
 * Gameplay, FX and UI roots from the vehicle. After that, UpdateObject ticks on an interval, and
 * status changes, destruction, pushes and collisions run action lists from the gameplay asset's
 * status setup. OnDespawn cancels a pending load, invalidates the object and destroys the detached
 * roots, which do not go away with the vehicle.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Player;
using Gameplay;
using Gameplay.Progression;
using UI;
using System.Diagnostics;
using UnityObject = UnityEngine.Object;

namespace GameDesign
{
    [DebugLogOptions(
        4448476,
        typeof(GDVehicleObject),
        ShowLog = DebugEntryManager.ShowLogMode.On,
        ShowTimeStamp = false, ShowHierarchyIndicator = true,
        ShowPropertyLayout = true)]
    public class GDVehicleObject : GDObject, IGDModificationActor
    {
        #region Declarations
        /// <summary>
        /// Load state of the model: Loading between StartLoading and the loader callback, Loaded
        /// when initialisation has run or is about to run, and Unloaded when a despawn cancelled a
        /// pending load.
        /// </summary>
        private enum VehicleLoadingMode
        {
            Loading,
            Loaded,
            Unloaded
        };

        private VehicleLoadingMode m_loadingMode;

        /// <summary>
        /// The choice is rebuilt from spawn data. The setup and model are filled from the loader
        /// entry once loading ends, and the asset is the setup's gameplay description, which holds
        /// the weapons, FX, permanent modifications and status setup.
        /// </summary>
        private VehicleChoice m_vehicleChoice;
        private VehicleModel m_vehicleModel;
        private VehicleSetup m_vehicleSetup;
        private GDVehicle m_vehicleAsset;

        private GameObject m_vehicleRootModelObject;        // Vehicle model root
        private GameObject m_weaponsRootObject;             // Vehicle model weapons root
        private GameObject m_FXRootObject;                  // Vehicle FX root
        private GameObject m_vehicleRenderObject;           // Vehicle model instance
        private GameObject m_vehicleRenderOffsetObject;     // The vehicle model render offset object
        private GameObject m_gameplayRootObject;            // Vehicle gameplay root (outside the level root)
        private GameObject m_UIRootObject;                  // Vehicle UI root

        /// <summary>
        /// Shared cache taken from the loader module; it supplies the hitbox height and the kill
        /// marker spawn action.
        /// </summary>
        private CommonVehicleProperties m_commonProperties;

        /// <summary>
        /// Both assets come from the vehicle choice. This vehicle's marker is what other vehicles
        /// read through KillMarkerAsset when this vehicle is their aggressor.
        /// </summary>
        private GDKillMarker m_killMarkerAsset;
        private GDKillScreenGraphic m_killScreenGraphicAsset;

        private GDVehiclePhysicsComponent m_vehiclePhysics;
        private GDVehicleRenderComponent m_vehicleRender;
        private GDVehicleAIComponent m_vehicleAI;
        private GDHealthComponent m_vehicleHealth;
        /// <summary>
        /// Lives on the prediction collider that Initialise creates under the Model root.
        /// </summary>
        private AIObstacle m_vehicleObstacle;
        private GDProgressComponent m_progress;
        /// <summary>
        /// Marker resolved at the last destruction whose change type spawns markers. It can be null
        /// when the aggressor and its vehicle had none.
        /// </summary>
        private GDKillMarker m_lastAggressorKillMarker;
        /// <summary>
        /// Filled from the transform at spawn; ResetToInitialTransform returns the vehicle here on
        /// load and on level restart.
        /// </summary>
        private GenericTransform m_initialPosition;

        /// <summary>
        /// Seconds left until the next Tick. It counts down only while the object is valid.
        /// </summary>
        private float m_tickCountdownTimer;

        /// <summary>
        /// Created in Initialise. It stays null before then, so the FX methods check for null.
        /// </summary>
        private List<GDVehicleFXController> m_fxControllers;
        #endregion Declarations

        public bool IsLoaded
        {
            // Stays true after the load has completed. A despawn only changes it while a load is
            // still pending.
            get { return ( m_loadingMode == VehicleLoadingMode.Loaded ); }
        }

        #region Properties
        public VehicleChoice VehicleChoice { get { return m_vehicleChoice; } }

        /// <summary>
        /// Owner is set in OnSpawn, so this and Team need a spawned vehicle.
        /// </summary>
        public GDEntrantObject Entrant { get { return m_context.Owner; } }

        public VehicleSetup VehicleSetup { get { return m_vehicleSetup; } }

        public VehicleProperties VehicleProperties { get { return m_vehicleChoice.VehicleProperties; } }

        public CommonVehicleProperties CommonProperties { get { return m_commonProperties; } }

        public GDVehicle VehicleAsset { get { return m_vehicleAsset; } }

        public VehicleModel VehicleModel { get { return m_vehicleModel; } }

        public GameObject VehicleRenderObject { get { return m_vehicleRenderObject; } }

        public GameObject VehicleRenderOffsetObject { get { return m_vehicleRenderOffsetObject; } }

        public GDVehiclePhysicsComponent VehiclePhysics { get { return m_vehiclePhysics; } }
        public GDVehicleRenderComponent VehicleRender { get { return m_vehicleRender; } }
        public GDVehicleAIComponent VehicleAI { get { return m_vehicleAI; } }
        public GDHealthComponent VehicleHealth { get { return m_vehicleHealth; } }

        public Team Team { get { return Entrant.Team; } }

        public GenericTransform InitialPosition
        {
            get { return ( m_initialPosition ); }
        }

        public AIObstacle VehicleObstacle
        {
            get { return ( m_vehicleObstacle ); }
        }

        public override GDKillMarker KillMarkerAsset { get { return ( m_killMarkerAsset ); } }

        public override GDKillScreenGraphic KillScreenGraphicAsset { get { return ( m_killScreenGraphicAsset ); } }

        public string Name
        {
            get { return name; }
        }

        public string TypeName
        {
            get { return GetType().ToString(); }
        }

        public GDKillMarker LastAggressorKillMarker { get { return ( m_lastAggressorKillMarker ); } }

        public GDProgressComponent Progress
        {
            get { return ( m_progress ); }
        }
        #endregion // Properties

        #region GDObject Implementation

        public override GDObjectType GetObjectType()
        {
            return GDObjectType.Vehicle;
        }

        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.Vehicle;
        }

        /// <summary>
        /// Needs m_vehicleSetup, m_vehicleChoice and m_vehicleRenderObject, which
        /// InitialiseLoadedVehicle sets before calling here. The Gameplay, Model, FX and UI
        /// children must exist, because each Find result is used directly.
        /// </summary>
        public override void Initialise()
        {
            m_commonProperties = VehicleLoaderModule.Instance().CommonVehiclePropertiesCache;

            m_vehicleAsset = m_vehicleSetup.VehicleGameplay;

            m_killMarkerAsset = m_vehicleChoice.KillMarkerDescription.KillMarker;
            m_killScreenGraphicAsset = m_vehicleChoice.KillScreenGraphicDescription.KillScreenGraphic;

            // Grab the vehicle roots
            m_gameplayRootObject = Transform.Find( "Gameplay" ).gameObject;
            // This is the same Model child that CreateVehicleRenderObject places the render offset
            // object under, so weapons and the model share a parent.
            m_weaponsRootObject = Transform.Find( "Model" ).gameObject;
            m_FXRootObject = Transform.Find( "FX" ).gameObject;
            m_UIRootObject = Transform.Find( "UI" ).gameObject;

            // The prediction collider sits on the AI_Collisions layer at the Model root's origin,
            // since SetParent keeps its identity local transform. It carries the AIObstacle
            // exposed by VehicleObstacle.
            GameObject colliderObj = new GameObject( "PredicitionCollider" );
            colliderObj.layer = LayerMask.NameToLayer( "AI_Collisions" );
            colliderObj.transform.SetParent( m_weaponsRootObject.transform, false );
            m_vehicleObstacle = colliderObj.AddComponent<AIObstacle>();

            // Runs after CreateVehicleRenderObject has parented the instantiated model under the
            // vehicle.
            RefreshModelNodesCache();
            // Add any weapons required for the vehicle to operate
            GameModeProperties gameMode = GameModeSpecificProperties.GetCurrentGameModeProperties();
            // When weapons are enabled, the asset's own weapons are created with no UI data.
            // Otherwise the powerup weapon set from the asset system is created with its UI data,
            // plus a GDPowerupWeaponsComponent on the weapons root. If that asset is missing, the
            // mode adds no weapons.
            if ( gameMode.EnableWeapons )
            {
                if ( m_vehicleAsset.Weapons.Length > 0 )
                {
                    for ( int i = 0, weaponCount = m_vehicleAsset.Weapons.Length; i < weaponCount; ++i )
                    {
                        GDWeaponEntry weaponEntry = m_vehicleAsset.Weapons[i];
                        weaponEntry.Create( this, m_weaponsRootObject, null );
                    }
                }
            }
            else
            {
                PowerupWeaponsProperties powerupWeaponsProperties = GameAssetSystem.GetAsset<PowerupWeaponsProperties>();
                if ( powerupWeaponsProperties != null )
                {
                    //create powerup weapons
                    for ( int j = 0, powerupWeaponsCount = powerupWeaponsProperties.PowerupWeapons.Length; j < powerupWeaponsCount; ++j )
                    {
                        GDWeaponEntry weaponEntry = powerupWeaponsProperties.PowerupWeapons[j].WeaponEntry;
                        UiWeapon uiWeaponProperties = powerupWeaponsProperties.PowerupWeapons[j].UiWeaponProperties;
                        weaponEntry.Create( this, m_weaponsRootObject, uiWeaponProperties );
                    }
                    //create the powerup weapons comp
                    m_weaponsRootObject.AddComponent<GDPowerupWeaponsComponent>();
                }
            }

            // Add custom weapon
            LevelFlow levelflow = LevelFlow.Instance();
            // The level flow can add one extra weapon in either mode. Nothing is added when there
            // is no level flow, no entry, or an entry without a weapon.
            GDWeaponEntry customWeaponEntry = levelflow != null ? levelflow.GetCustomWeapon() : null;
            if ( customWeaponEntry != null && customWeaponEntry.Weapon != null )
            {
                UiWeapon customUiWeapon = levelflow.GetCustomWeaponProperties();
                customWeaponEntry.Create( this, m_weaponsRootObject, customUiWeapon );
            }

            // Create components
            InitialiseObject();

            // Create component roots..
            InitialiseGameplayComponents();

            // Do calculations
            CalculateObjectBounds( m_vehicleRenderObject.transform );
            // Hitbox colliders are resized to the common height before CalculateHitboxBounds runs
            // on them.
            FixHitboxesHeight();
            CalculateHitboxBounds();

            // Fetched after InitialiseGameplayComponents. Tick, the collision handlers and
            // NetworkSessionEnded use the physics and AI results directly, so the gameplay setup
            // must provide them.
            m_vehiclePhysics = GetGameplayComponent<GDVehiclePhysicsComponent>();
            m_vehicleRender = GetGameplayComponent<GDVehicleRenderComponent>();
            m_vehicleAI = GetGameplayComponent<GDVehicleAIComponent>();
            m_vehicleHealth = GetGameplayComponent<GDHealthComponent>();
            m_progress = GetGameplayComponent<GDProgressComponent>();

            // A zero countdown makes the first valid UpdateObject tick straight away.
            m_tickCountdownTimer = 0;

            // Create initial FX
            m_fxControllers = new List<GDVehicleFXController>( 64 );
            // FX entries without a prefab are skipped. Each remaining entry adds one or more
            // controllers under the FX root.
            if ( m_vehicleAsset.FX.Length > 0 )
            {
                for ( int i = 0, l = m_vehicleAsset.FX.Length; i < l; ++i )
                {
                    GDFXPrefab fxPrefab = m_vehicleAsset.FX[i];
                    if ( fxPrefab.Prefab != null )
                    {
                        AddVehicleFXGroup(
                            fxPrefab.Prefab,
                            fxPrefab.Transform,
                            fxPrefab.CullingRadius,
                            fxPrefab.SplitLinkedPrefabs );
                    }
                }
            }

            // We do not want the content of the root gameplay object to be destroyed with the vehicle.
            m_gameplayRootObject.name = string.Format( "Vehicle Gameplay ({0})", name );
            // Detaching with worldPositionStays false turns each root's local values into world
            // values. Because the roots no longer follow the vehicle in the hierarchy, OnDespawn
            // destroys them itself, and the name suffix ties each root to its vehicle in the
            // scene.
            m_gameplayRootObject.transform.SetParent( null, false );
            m_FXRootObject.name = string.Format( "Vehicle FX ({0})", name );
            m_FXRootObject.transform.SetParent( null, false );
            // After detaching, the FX root is also reset to the identity transform.
            GenericTransform.Identity.CopyToLocal( m_FXRootObject.transform );

            m_UIRootObject.name = string.Format( "Vehicle UI ({0})", name );
            m_UIRootObject.transform.SetParent( null, false );

            // First time being loaded.
            InitialiseValidity();
        }

        /// <summary>
        /// Ticks at most once per frame and carries any overshoot forward. With an interval of 0.1
        /// and 0.016 s frames, frame 1 ticks and leaves 0.084. The timer reaches 0.004 on frame 6
        /// and -0.012 on frame 7, so frame 8 ticks and leaves 0.072. After one long 0.35 s frame,
        /// the timer goes negative and later frames tick once each until it recovers.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();

            if ( IsValid )
            {
                if ( m_tickCountdownTimer <= 0 )
                {
                    Tick();
                    m_tickCountdownTimer += GDConstants.TickInterval;
                }

                m_tickCountdownTimer -= Time.deltaTime;
            }
		}

		/// <summary>
		/// Runs the status setup's OnTick actions for the current status. It then gives control to
		/// the AI when the entrant is a local NPC and the AI is not yet in control; this check
		/// repeats every tick.
		/// </summary>
		public void Tick()
        {
            if ( m_vehicleAsset.StatusSetup != null )
            {
                GDContext context = Context;
                // OnTick is indexed by the status's integer value, so it needs an entry for every
                // status the vehicle can be in.
                m_vehicleAsset.StatusSetup.OnTick[(int)Status].Execute( ref context );
            }

            if ( !m_vehicleAI.IsAIControlled )
            {
                Persona persona = Entrant.Persona;
                if ( persona.IsLocal && persona.IsNPC )
                {
                    m_vehicleAI.SetAIControlled( true );
                }
            }
        }

        /// <summary>
        /// Applies only to vehicles of non-local entrants whose AI is active and in control.
        /// Turning AI control off and straight back on sends the AI component through one disable
        /// and enable pair.
        /// </summary>
        public override void NetworkSessionEnded()
        {
            base.NetworkSessionEnded();

            GDEntrantObject ent = m_context.Owner;
            Persona persona = ent != null ? ent.Persona : null;
            if ( persona != null && !persona.IsLocal )
            {
                if ( VehicleAI.IsActive && VehicleAI.IsAIControlled )
                {
                    VehicleAI.SetAIControlled( false );
                    VehicleAI.SetAIControlled( true );
                }
            }
        }

        /// <summary>
        /// Custom events go to the base handler first, then to the level flow when one exists.
        /// </summary>
        public override void NotifyCustomEventTriggered( GDActionCustomEvent.ECustomEvent type, ref GDContext context )
        {
            base.NotifyCustomEventTriggered( type, ref context );

            LevelFlow levelFlow = LevelFlow.Instance();
            if ( levelFlow != null )
            {
                levelFlow.OnCustomEventTriggered( type , ref context );
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Adds per-frame updates to whatever the base class asks for, which is how UpdateObject's
        /// tick timer is driven.
        /// </summary>
        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType updateType = base.GetRequiredUpdates();
            updateType |= GDUpdateType.Update;
            return ( updateType );
        }

        /// <summary>
        /// Builds m_bounds in this object's local space from the meshes whose object also has a
        /// ModelNodeVehicle. Each mesh's min and max corners go to world space and then back into
        /// local space. The box starts as zero size at the origin, so the origin is always inside
        /// it. Example: mesh bounds (-1,0,-2) to (1,1,2) on a child raised 0.5, with the vehicle at
        /// the world origin, give (-1,0,-2) to (1,1.5,2).
        /// </summary>
        protected override void CalculateObjectBounds( Transform rootTransform )
        {
            m_bounds = new Bounds( Vector3.zero, Vector3.zero );

            MeshFilter[] meshFilters = rootTransform.GetComponentsInChildren<MeshFilter>();
            foreach ( MeshFilter meshFilter in meshFilters )
            {
                if ( meshFilter.sharedMesh != null && meshFilter.GetComponent<ModelNodeVehicle>() != null )
                {
                    Bounds modelBounds = meshFilter.sharedMesh.bounds;
                    Vector3 modelMin = meshFilter.transform.TransformPoint( modelBounds.min );
                    Vector3 modelMax = meshFilter.transform.TransformPoint( modelBounds.max );
                    Vector3 min = transform.InverseTransformPoint( modelMin );
                    Vector3 max = transform.InverseTransformPoint( modelMax );
                    m_bounds.Encapsulate( min );
                    m_bounds.Encapsulate( max );
                }
            }
        }

        /// <summary>
        /// The entrant owns the vehicle for network purposes.
        /// </summary>
        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return ( Entrant );
        }

        /// <summary>
        /// Any status other than Active or Inactive, such as Spawning or Destroyed, hides the
        /// vehicle whatever the base rules say.
        /// </summary>
        public override bool IsFindableBy( GDObject obj )
        {
            if ( Status == GDObjectStatus.Active ||
                Status == GDObjectStatus.Inactive )
            {
                return ( base.IsFindableBy( obj ) );
            }
            else
            {
                return ( false );
            }
        }

        /// <summary>
        /// Uses the same status gate as IsFindableBy, for targeting.
        /// </summary>
        public override bool IsTargetableBy( GDObject obj )
        {
            if ( Status == GDObjectStatus.Active ||
                Status == GDObjectStatus.Inactive )
            {
                return ( base.IsTargetableBy( obj ) );
            }
            else
            {
                return ( false );
            }
        }

        /// <summary>
        /// Without a status setup, every transition is allowed. Otherwise the setup's transition
        /// table decides from the current status, the requested status and the change type. It uses
        /// a context recomputed for an external action with the flag false, while the push and
        /// collision handlers pass true.
        /// </summary>
        public override bool CanChangeStatusTo( GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if ( m_vehicleAsset.StatusSetup != null )
            {
                GDContext internalContext = CalculateContextOnExternalAction( ref context, false );
                return ( m_vehicleAsset.StatusSetup.StatusTransitions.IsTransitionAllowed( Status, status, statusChangeType, ref internalContext ) );
            }

            return ( true );
        }

        /// <summary>
        /// Runs the old status's leave actions and then the new status's enter actions; each runs
        /// its common list first, then the list for the change type. All four share one context by
        /// reference, so enter actions see any changes the leave actions made. If an action throws,
        /// the remaining actions are skipped, but the base handler still runs.
        /// </summary>
        protected override void OnStatusChanged( GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if ( m_vehicleAsset.StatusSetup != null )
            {
                try
                {
                    GDStatusChangeAction leaveAction = m_vehicleAsset.StatusSetup.OnLeaveStatus[(int)previousStatus];
                    leaveAction.CommonActions.Execute( ref context );
                    leaveAction.GetActions( statusChangeType ).Execute( ref context );

                    GDStatusChangeAction enterAction = m_vehicleAsset.StatusSetup.OnEnterStatus[(int)newStatus];
                    enterAction.CommonActions.Execute( ref context );
                    enterAction.GetActions( statusChangeType ).Execute( ref context );
                }
                catch ( System.Exception )
                {
                }
            }


            base.OnStatusChanged( previousStatus, newStatus, statusChangeType, ref context );
        }

        /// <summary>
        /// When the change type spawns kill markers, the marker is taken from the aggressor, or
        /// else from the aggressor's owner vehicle if that vehicle is valid. The spawn action runs
        /// only on the locally controlled vehicle and only with a marker found. Example: a
        /// projectile without a marker, owned by a valid vehicle, yields that vehicle's marker.
        /// With no aggressor, a locally controlled vehicle uses its own marker.
        /// </summary>
        protected override void OnDestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            base.OnDestroyObject( statusChangeType, ref context );

            if ( m_vehicleAsset.StatusSetup.StatusChangeTypeSpawnsKillMarker[(int)statusChangeType] )
            {
                if ( context.CurrentAggressor != null )
                {
                    GDKillMarker marker = context.CurrentAggressor.KillMarkerAsset;
                    if ( marker == null )
                    {
                        GDVehicleObject vehicle = context.CurrentAggressor.Context.OwnerVehicle;
                        if ( vehicle != null && vehicle.IsValid )
                        {
                            marker = vehicle.KillMarkerAsset;
                        }
                    }
                    m_lastAggressorKillMarker = marker;

                    if ( marker != null && IsLocallyControlled )
                    {
                        m_commonProperties.KillMarkerSpawnAction.Execute( ref context );
                    }
                }
                else if ( IsLocallyControlled )
                {
                    m_lastAggressorKillMarker = m_killMarkerAsset;
                    m_commonProperties.KillMarkerSpawnAction.Execute( ref context );
                }
            }
        }

        /// <summary>
        /// In Elimination mode, an NPC's race AI drops its current spline. Then a locally
        /// controlled vehicle destroys the kill markers it owns. The loop runs from the end so it
        /// stays correct if destroying an object removes it from OwnedObjects.
        /// </summary>
        protected override void OnUndestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if ( LevelLoadingContext.Instance().GameMode == EGameMode.Elimination &&
                Entrant.Persona.IsNPC )
            {
                VehicleAILogicRace aILogic = m_vehicleAI.AILogic as VehicleAILogicRace;
                if ( aILogic != null )
                {
                    aILogic.CurrentSpline = null;
                }
            }

            if ( IsLocallyControlled && m_context.OwnedObjects != null )
            {
                int ownedObjectsCount = m_context.OwnedObjects.Count;
                for ( int i = ownedObjectsCount - 1; i >= 0; --i )
                {
                    var ownedObj = m_context.OwnedObjects[i];
                    if ( ownedObj != null && ownedObj.GetObjectCategory() == GDObjectCategory.KillMarker )
                    {
                        ownedObj.SetStatus( GDObjectStatus.Destroyed, GDStatusChangeType.Remove, ref context );
                    }
                }
            }

            base.OnUndestroyObject( statusChangeType, ref context );
        }

        /// <summary>
        /// The vehicle is moved back to its spawn transform before the base restart handling runs.
        /// </summary>
        public override void NotifyRestartLevelFlow()
        {
            GDContext context = m_context;
            ResetToInitialTransform( ref context );
            base.NotifyRestartLevelFlow();
        }

        #endregion // Overrides

        #region Methods
        /// <summary>
        /// The spawn transform is captured first, before anything else changes the transform. The
        /// entrant gets its owner link and vehicle reference before the choice is rebuilt from its
        /// serialized form and checked against the loader.
        /// </summary>
        public void OnSpawn( ref VehicleSpawnData spawnData, GDEntrantObject entrant )
        {
            VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();
            m_initialPosition.CopyFrom( transform );
            m_context.Owner = entrant;
            entrant.SetVehicle( this );
            SetInitialStatus( spawnData.InitialStatus );
            m_vehicleChoice = new VehicleChoice( spawnData.VehicleChoiceSerialized );

            bool isLoaded = vehicleLoader.IsLoaded( m_vehicleChoice );
            // If vehicle model is already loaded, initialize right away
            if ( isLoaded )
            {
                m_loadingMode = VehicleLoadingMode.Loaded;
                InitialiseLoadedVehicle();
            }
            else // otherwise request model to load
            {
                // While the model loads, the kinematic rigidbody stops forces and gravity from
                // moving the vehicle; InitialiseLoadedVehicle makes it dynamic again.
                Rigidbody rigidbody = GetComponent<Rigidbody>();
                if ( rigidbody != null )
                {
                    rigidbody.isKinematic = true;
                }

                m_loadingMode = VehicleLoadingMode.Loading;
                m_isValid = false;
                // OnVehicleLoaded is the callback, and OnDespawn passes the same callback to
                // StopLoading.
                vehicleLoader.StartLoading( m_vehicleChoice, OnVehicleLoaded );
            }
        }

        /// <summary>
        /// Unregisters first, then cancels a pending load. If the object is valid, it is
        /// invalidated, which destroys its owned objects. The three detached roots are destroyed,
        /// and the entrant's vehicle is cleared only if it still points here, so a newer vehicle is
        /// kept.
        /// </summary>
        public void OnDespawn()
        {
            Unregister();

            // If vehicle loading process is pending, stop it until the model request completes
            if ( m_loadingMode == VehicleLoadingMode.Loading )
            {
                VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();

                m_loadingMode = VehicleLoadingMode.Unloaded;
                vehicleLoader.StopLoading( m_vehicleChoice, OnVehicleLoaded );
            }

            if ( IsValid )
            {
                OnBecomeInvalid();
            }

            Destroy( m_gameplayRootObject );
            Destroy( m_FXRootObject );
            Destroy( m_UIRootObject );
            if ( m_context.Owner.Vehicle == this )
            {
                m_context.Owner.SetVehicle( null );
            }
        }

        /// <summary>
        /// Permanent modifications are reapplied each time the object becomes valid.
        /// </summary>
        public override void OnBecomeValid()
        {
            base.OnBecomeValid();

            InitialisePermanentModifications();
        }

        /// <summary>
        /// Destroys every owned object that is still valid, from the end of the list. Each call
        /// gets its own GDContext local set from m_context.
        /// </summary>
        public override void OnBecomeInvalid()
        {
            base.OnBecomeInvalid();

            if ( m_context.OwnedObjects != null )
            {
                int ownedObjectsCount = m_context.OwnedObjects.Count;
                for ( int i = ownedObjectsCount - 1; i >= 0; --i )
                {
                    var ownedObj = m_context.OwnedObjects[i];
                    if ( ownedObj != null && ownedObj.IsValid )
                    {
                        GDContext context = m_context;
                        ownedObj.SetStatus( GDObjectStatus.Destroyed, ref context );
                    }
                }
            }
        }

        public void ResetToInitialTransform( ref GDContext context )
        {
            ResetToTransformOnGround( m_initialPosition, ref context );
        }
        // IMPORTANT POINT: never use other transform, otherwise will apply offsets			
        public void ResetToTransformOnGround( GenericTransform tform, ref GDContext context )
        {
            // Lifts the target along its up axis so the bottom of the bounds rests on it. The
            // bottom sits at center.y - extents.y, so the lift is extents.y - center.y. Example:
            // center 0.5 and extents 0.75 give a lift of 0.25. The bounds come from Initialise, so
            // they must be calculated first.
            tform.Position += tform.Up * ( Bounds.extents.y - Bounds.center.y );
            ResetToTransform( tform, ref context );
        }

        #endregion Methods

        #region Vehicle loading
        /// <summary>
        /// The loader's arguments are not used; initialisation reads the vehicle's own
        /// m_vehicleChoice.
        /// </summary>
        private void OnVehicleLoaded( VehicleLoaderEntry loaderEntry, VehicleChoice vehicleChoice )
        {
            m_loadingMode = VehicleLoadingMode.Loaded;
            InitialiseLoadedVehicle();
        }

        /// <summary>
        /// Order matters here. The render object must exist before Initialise computes bounds from
        /// it. Initialise must run before ResetToInitialTransform, whose ground offset uses those
        /// bounds. A vehicle still Spawning is moved to Active with a Spawn change in between.
        /// </summary>
        private void InitialiseLoadedVehicle()
        {
            // If was deactivated, reactivate
            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if ( rigidbody != null )
            {
                rigidbody.isKinematic = false;
            }

            VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();
            VehicleLoaderEntry loaderEntry = vehicleLoader.GetVehicleLoaderEntry( m_vehicleChoice.VehicleProperties );
            // The model is chosen by the skin's model name within the entry found for the vehicle
            // properties.
            VehicleLoaderEntry.VehicleModelEntry modelEntry = loaderEntry.GetModelEntry( m_vehicleChoice.SkinDescription.ModelName );

            m_vehicleSetup = loaderEntry.Setup;
            m_vehicleModel = modelEntry.Model;

            CreateVehicleRenderObject();

            Initialise();
            GDContext context = m_context;
            if ( Status == GDObjectStatus.Spawning )
            {
                SetStatusInternal( GDObjectStatus.Active, GDStatusChangeType.Spawn, ref context, null );
            }
            ResetToInitialTransform( ref context );

            UnreasonableBehaviourSystem.Instance().NotifyVehicleLoaded();
        }

        /// <summary>
        /// Each entry is enabled with its value, this vehicle as the actor, and false for the last
        /// flag.
        /// </summary>
        private void InitialisePermanentModifications()
        {
            GDModificationValueArray permanentModifications = m_vehicleSetup.VehicleGameplay.PermanentModifications;
            for ( int i = 0, l = permanentModifications.Length; i < l; ++i )
            {
                Modifications.EnableModification( permanentModifications[i].Modification, permanentModifications[i].Value, this, false );
            }
        }

        /// <summary>
        /// Builds the hierarchy Model root, then Model Offset, then Animation Root (the model
        /// instance). The instance is zeroed while the offset object is still at the world origin.
        /// Then the offset is parented with its local values kept, so the model lands at the Model
        /// root's origin.
        /// </summary>
        public void CreateVehicleRenderObject()
        {
            // Here we want to store the model in an offset object
            // that will have its transform reset every frame
            m_vehicleRenderObject = UnityObject.Instantiate( m_vehicleModel.Prefab );
            m_vehicleRenderObject.name = "Animation Root";
            m_vehicleRenderOffsetObject = new GameObject( "Model Offset" );
            m_vehicleRenderObject.transform.SetParent( m_vehicleRenderOffsetObject.transform, false );
            m_vehicleRenderObject.transform.position = Vector3.zero;
            m_vehicleRenderObject.transform.rotation = Quaternion.identity;

            // Snap model to gameplay object
            m_vehicleRootModelObject = Transform.Find( "Model" ).gameObject;
            m_vehicleRenderOffsetObject.transform.SetParent( m_vehicleRootModelObject.transform, false );
        }

        /// <summary>
        /// Gives each hitbox box collider the common height while keeping its bottom face in place:
        /// the center moves up by half the change. Example: size.y 1 and center.y 0.5 with a target
        /// of 2 give an offset of 0.5, so center 1 and size 2, with the bottom still at 0.
        /// GetComponentsInChildren skips inactive children here.
        /// </summary>
        private void FixHitboxesHeight()
        {
            float correctHeight = m_commonProperties.HitboxHeight;

            GDHitboxComponent[] hitboxes = GetComponentsInChildren<GDHitboxComponent>();
            foreach ( GDHitboxComponent hitb in hitboxes )
            {
                BoxCollider col = hitb.Collider;
                Vector3 size = col.size;
                float offset = ( correctHeight - size.y ) / 2;
                col.center += offset * Vector3.up;
                size.y = correctHeight;
                col.size = size;
            }
        }
        #endregion // Vehicle loading

        #region Debug Draw

        /// <summary>
        /// With the Conditional attribute, calls to this method are removed unless
        /// ENABLE_DEBUG_DRAW is defined.
        /// </summary>
        [Conditional( "ENABLE_DEBUG_DRAW" )]
        private void DebugDraw()
        {
            for ( int i = 0, weaponCount = m_weaponComponents.Length; i < weaponCount; ++i )
            {
                m_weaponComponents[i].DebugDraw();
            }
        }
        #endregion // Debug Draw

        #region Physics

        /// <summary>
        /// Unity collision message: the base handling runs, then the physics component handles it.
        /// </summary>
        public void OnCollisionEnter( Collision collision )
        {
            base.OnCollisionEnter( collision );
            VehiclePhysics.HandleCollisionEnter( collision );
        }

        /// <summary>
        /// Goes only to the physics component; there is no base call.
        /// </summary>
        public void OnCollisionStay( Collision collision )
        {
            VehiclePhysics.HandleCollisionStay( collision );
        }

        /// <summary>
        /// Does nothing while invalid. Otherwise it applies the base push, then runs the
        /// OnPhysicalPush actions with a context recomputed for an external action with the flag
        /// true.
        /// </summary>
        public override void PhysicalPush( Vector3 force, GDOffset offset, ForceMode forceMode, ref GDContext context )
        {
            if ( IsValid )
            {
                base.PhysicalPush( force, offset, forceMode, ref context );

                GDContext internalContext = CalculateContextOnExternalAction( ref context, true );
                if ( m_vehicleAsset.StatusSetup != null )
                {
                    m_vehicleAsset.StatusSetup.OnPhysicalPush.Execute( ref internalContext );
                }
            }
        }

        /// <summary>
        /// Same flow as PhysicalPush, with the force applied at a world position.
        /// </summary>
        public override void PhysicalPushAtLocation( Vector3 force, Vector3 applicationPosition, ForceMode forceMode, ref GDContext context )
        {
            if ( IsValid )
            {
                base.PhysicalPushAtLocation( force, applicationPosition, forceMode, ref context );

                GDContext internalContext = CalculateContextOnExternalAction( ref context, true );
                if ( m_vehicleAsset.StatusSetup != null )
                {
                    m_vehicleAsset.StatusSetup.OnPhysicalPush.Execute( ref internalContext );
                }
            }
        }

        /// <summary>
        /// Same flow as the pushes, but runs the status setup's OnExplosionPush list.
        /// </summary>
        public override void AddExplosionForce( float force, Vector3 source, float radius, float upwardsModifier, ForceMode forceMode, ref GDContext context )
        {
            if ( IsValid )
            {
                base.AddExplosionForce( force, source, radius, upwardsModifier, forceMode, ref context );

                GDContext internalContext = CalculateContextOnExternalAction( ref context, true );
                if ( m_vehicleAsset.StatusSetup != null )
                {
                    m_vehicleAsset.StatusSetup.OnExplosionPush.Execute( ref internalContext );
                }
            }
        }

        /// <summary>
        /// The external-action flag is true only when the force is positive and the other object is
        /// not an ally. Example: an ally hit at force 5 gives false, and an enemy hit at force 0
        /// gives false.
        /// </summary>
        public override void CollisionWithVehicle( float force, ref GDContext context )
        {
            if ( IsValid )
            {
                base.CollisionWithVehicle( force, ref context );

                if ( m_vehicleAsset.StatusSetup != null )
                {
                    bool isAlly = ( context.Self.CalculateObjectRelationship( this ) & GDObjectRelationship.Ally ) != 0;

                    GDContext internalContext = CalculateContextOnExternalAction( ref context, force > 0 && !isAlly );
                    m_vehicleAsset.StatusSetup.OnVehicleCollision.Execute(ref internalContext );
                }
            }
        }

        #endregion

        #region FX

        /// <summary>
        /// With splitting on, each PrefabLink component on the prefab becomes its own FX and links
        /// without a prefab are skipped. The prefab itself is used only when it has no links. Every
        /// FX shares the same transform and culling radius, and if every link lacks a prefab,
        /// nothing is added.
        /// </summary>
        private void AddVehicleFXGroup( GameObject prefab, GenericTransform fxTransform, GDVisibilityComponent.ERadius radius, bool splitLinkedPrefabs )
        {
            if ( splitLinkedPrefabs )
            {
                PrefabLink[] childPrefabs = prefab.GetComponents<PrefabLink>();
                int count = childPrefabs.Length;
                if ( count == 0 )
                {
                    AddVehicleFX( prefab, ref fxTransform, radius );
                }
                else
                {
                    for ( int i = 0; i < count; ++i )
                    {
                        if ( childPrefabs[i].Prefab == null )
                        {
                            continue;
                        }

                        AddVehicleFX( childPrefabs[i].Prefab, ref fxTransform, radius );
                    }
                }
            }
            else
            {
                AddVehicleFX( prefab, ref fxTransform, radius );
            }
        }

        /// <summary>
        /// The instance is placed under the FX root with the entry's transform as its local
        /// transform. It gets a controller, and the controller's Cleanup is registered as a
        /// staggered update keyed by the controller type. fxTransform is taken by reference but
        /// only read.
        /// </summary>
        private void AddVehicleFX( GameObject prefab, ref GenericTransform fxTransform, GDVisibilityComponent.ERadius radius )
        {
            GameObject vehicleFX = UnityObject.Instantiate( prefab );
            Transform vehicleFXTransform = vehicleFX.transform;
            vehicleFXTransform.SetParent( m_FXRootObject.transform, false );
            fxTransform.CopyToLocal( vehicleFXTransform );

            GDVehicleFXController fxController = vehicleFX.AddComponent<GDVehicleFXController>();
            fxController.Initialise( this, radius );

            // Register the fx controller to be updated in the game object update
            RegisterStaggeredUpdate( fxController.Cleanup, GDStandardUpdateType.Update, typeof( GDVehicleFXController ), 30 );

            m_fxControllers.Add( fxController );
        }

        public override void PlayFX( string fxName )
        {
            base.PlayFX( fxName );

            // The list is null until Initialise creates it, so FX requests made while the model is
            // loading reach only the base class.
            if ( m_fxControllers != null )
            {
                // The name is hashed once with HashUtils.HashString, and the same hash goes to
                // every controller.
                int hash = HashUtils.HashString( fxName );
                for ( int i = 0, vehicleFXCount = m_fxControllers.Count; i < vehicleFXCount; ++i )
                {
                    // Play fx will be call with the stored hash
                    // so around here we do not need the effect
                    // effect name
                    m_fxControllers[i].PlayFX( hash );
                }
            }
        }

        /// <summary>
        /// The hash set is passed unchanged to every controller after the base call.
        /// </summary>
        public override void PlayFX( HashSet<int> nameHashes )
        {
            base.PlayFX( nameHashes );

            if ( m_fxControllers != null )
            {
                for ( int i = 0, vehicleFXCount = m_fxControllers.Count; i < vehicleFXCount; ++i )
                {
                    m_fxControllers[i].PlayFX( nameHashes );
                }
            }
        }

        /// <summary>
        /// Same as the hash-set overload, with the scale also passed to every controller.
        /// </summary>
        public override void PlayFX( HashSet<int> nameHashes, float scale )
        {
            base.PlayFX( nameHashes, scale );

            if ( m_fxControllers != null )
            {
                for ( int i = 0, vehicleFXCount = m_fxControllers.Count; i < vehicleFXCount; ++i )
                {
                    m_fxControllers[i].PlayFX( nameHashes, scale );
                }
            }
        }

        public override void StopFX( string fxName, bool clear )
        {
            base.StopFX( fxName, clear );

            if ( m_fxControllers != null )
            {
                // As in PlayFX, the name is hashed once and the hash is sent to every controller
                // with the clear flag.
                int hash = HashUtils.HashString( fxName );
                for ( int i = 0, vehicleFXCount = m_fxControllers.Count; i < vehicleFXCount; ++i )
                {
                    // Same as play fx this one also relies on the
                    // hash value to issue the message
                    m_fxControllers[i].StopFX( hash, clear );
                }
            }
        }

        /// <summary>
        /// The hash set and clear flag go unchanged to every controller after the base call.
        /// </summary>
        public override void StopFX( HashSet<int> nameHashes, bool clear )
        {
            base.StopFX( nameHashes, clear );
            if ( m_fxControllers != null )
            {
                for ( int i = 0, vehicleFXCount = m_fxControllers.Count; i < vehicleFXCount; ++i )
                {
                    m_fxControllers[i].StopFX( nameHashes, clear );
                }
            }
        }

        #endregion // FX
    }
}
