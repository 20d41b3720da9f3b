/*
 * Runs the lifecycle of a deployed gameplay object, either placed in a level or drawn from a pool,
 * and turns its status changes, collisions, triggers and timers into the action lists of its
 * GDDeployable asset. Pooled instances go through InitialiseSpawnedDeployable, which parks them
 * Disabled, and then ActivateSpawnedDeployable, which moves them to Spawning or Active. Placed
 * instances initialise in Start and begin Active. On the locally controlled side, UpdateObject
 * moves Spawning to Active, moves Active to Inactive when a lifetime or parent condition ends it,
 * and moves Inactive or Destroyed to Disabled after the deactivation delay. OnStatusChanged reacts
 * to each transition, and reaching Disabled hands a pooled instance back to its pool, or destroys
 * it if it was detached. An optional locator instance can drive the transform, velocity, tick
 * context and network state.
 */
namespace GameDesign
{
	using Engine;
	using UnityEngine;

	public class GDDeployableObject : GDObject
	{
		[SerializeField] protected GDDeployable m_deployableAsset;

		/// <summary>
		/// When set, this replaces the asset's SurfaceAudio in Initialise.
		/// </summary>
		[SerializeField] protected GDPhysicalSurfaceAudio m_surfaceAudioOverride;

		public GameObject Prefab
		{
			get
			{
				return m_prefab;
			}
		}
		public GDDeployable DeployableAsset
		{
			get
			{
				return m_deployableAsset;
			}
		}
		public override GDObjectRelationship ForcedRelationship
		{
			get
			{
				// The asset's ForceEnemy flag overrides whatever relationship the base class would
				// force.
				return m_deployableAsset.ForceEnemy ? GDObjectRelationship.Enemy : base.ForcedRelationship;
			}
		}
		public Vector3 BaseScale
		{
			get
			{
				return m_baseScale;
			}
		}
		
		/// <summary>
		/// Local scale recorded when a pooled instance is first initialised; placed objects keep
		/// the default of one.
		/// </summary>
		private Vector3 m_baseScale = Vector3.one;
		private GameObject m_prefab;
		private GDLocatorInstance m_locator;
		private GDDeployablePoolComponent m_ownerPool;
		/// <summary>
		/// True for pool-created instances. It selects the Spawn path in OnStatusChanged, pool
		/// release in RemoveDeployable and disable-on-reset in ResetDeployable.
		/// </summary>
		protected bool m_isSpawned;
		protected bool m_isDetachedFromParent;
		/// <summary>
		/// Set in Awake for the physical and fluff categories; it enables the vehicle-contact
		/// torque in OnObjectCollisionStayLocal.
		/// </summary>
		protected bool m_isAPhysical;
		/// <summary>
		/// Latch set in UpdateObject once an end condition holds. It pushes the object to Inactive,
		/// and only activation or a reset of a placed object clears it.
		/// </summary>
		private bool m_shouldDestroy;
		/// <summary>
		/// A value of zero or less means unlimited lifetime, because the expiry check in
		/// UpdateObject requires it to be positive.
		/// </summary>
		private float m_initialLifetime;
		private float m_lifetime;
		/// <summary>
		/// Reused countdown: it holds the activation delay while Spawning and the deactivation
		/// delay while Inactive or Destroyed.
		/// </summary>
		protected float m_generalPurposeCountdownTimer;
		protected float m_tickCountdownTimer;
		/// <summary>
		/// While this is positive, collisions and triggers from the owner vehicle are ignored.
		/// </summary>
		protected float m_ownerProtectionCountdownTimer;
		private GenericTransform m_initialTransform;
		/// <summary>
		/// Computed in Initialise; it lets the Unity trigger callbacks skip work when the asset has
		/// no trigger actions.
		/// </summary>
		private bool m_hasTriggerEvents;
		/// <summary>
		/// The platform this object rides. The two fields below hold the pose relative to it, which
		/// UpdateObject reapplies each frame.
		/// </summary>
		protected GDMovingPlatform m_attachedToMovingPlatform;
		protected Vector3 m_movingPlatformLocalPosition;
		protected Quaternion m_movingPlatformLocalRotation;

		public virtual void InitialiseSpawnedDeployable(GDObject parent, GameObject prefab, GDDeployablePoolComponent poolComponent)
		{
			m_prefab = prefab;
			m_ownerPool = poolComponent;
			m_isSpawned = true;
			// Records the instance's own local scale, which is exposed through BaseScale.
			m_baseScale = Transform.localScale;
			Initialise(parent);
			// Replaces the Active status set by Initialise, so the instance stays dormant and
			// hidden until ActivateSpawnedDeployable.
			SetInitialStatus(GDObjectStatus.Disabled);
			GameObject.SetActive(false);
		}

		public virtual void ActivateSpawnedDeployable(ref GenericTransform initialTransform, GDObject target, float lifetime, Vector3 velocity, bool disableCollisions)
		{
			// The pose is applied in local space, relative to the parent transform. The cache is
			// forced so that CachedPosition matches immediately.
			initialTransform.CopyToLocal(Transform);
			UpdateCachedPositionalData(true);
			m_initialTransform = initialTransform;
			m_initialLifetime = lifetime;
			m_lifetime = lifetime;
			// Clears state left over from the previous use of this pooled instance.
			m_context.CurrentTarget = target;
			m_shouldDestroy = false;
			m_tickCountdownTimer = 0.0f;
			if (disableCollisions)
			{
				// The phantom layer keeps the object out of normal collisions;
				// OnReceiveActivationParameters replays the same flag on receivers.
				gameObject.layer = GDConstants.PhantomGameplayObjectsLayer;
			}
			if (m_rigidBody != null)
			{
				m_rigidBody.velocity = velocity;
			}
			if (Networking != null)
			{
				SendActivationParameters(disableCollisions, velocity);
			}
			// The activation delay feeds the Spawning countdown in UpdateObject, and owner
			// protection starts counting from here.
			m_generalPurposeCountdownTimer = m_deployableAsset.ActivationDuration;
			m_ownerProtectionCountdownTimer = m_deployableAsset.OwnerProtectionDuration;
			// This copy carries pose and velocity into OnStatusChanged, which applies them when
			// leaving Disabled with a Spawn change.
			GDContext context = m_context;
			context.CurrentPosition = initialTransform.Position;
			context.CurrentRotation = initialTransform.Rotation;
			context.CurrentVelocity = velocity;
			// A zero or negative delay skips Spawning. Otherwise the timer counts down: 0.5 s with
			// 0.2 s frames reads 0.3, 0.1, -0.1 and becomes Active on the fourth update.
			if (m_deployableAsset.ActivationDuration <= 0.0f)
			{
				SetStatus(GDObjectStatus.Active, GDStatusChangeType.Spawn, ref context);
			}
			else
			{
				SetStatus(GDObjectStatus.Spawning, GDStatusChangeType.Spawn, ref context);
			}
		}

		public void DetachFromParent()
		{
			// With the parent cleared, UpdateObject treats a spawned object as ended.
			// m_isDetachedFromParent makes RemoveDeployable destroy the object instead of pooling
			// it.
			m_context.Parent = null;
			m_context.OwnerVehicle = null;
			m_isDetachedFromParent = true;
			// Live objects go through Inactive, so expiry actions and the deactivation delay still
			// run. Objects already Destroyed, Inactive or Disabled are removed at once.
			if (Status != GDObjectStatus.Destroyed && Status != GDObjectStatus.Inactive && Status != GDObjectStatus.Disabled)
			{
				GDContext context = m_context;
				ForceLocalStatus(GDObjectStatus.Inactive, ref context);
			}
			else
			{
				RemoveDeployable();
			}
		}
		
		protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
			// Snapshot of the object's own context, taken after the base call, and given to the
			// asset's action lists. The incoming context is read only for the spawn pose and
			// target.
			GDContext newContext = m_context;
			// Leaving Disabled means the object is coming back into play, either as a pooled spawn
			// or as a reset of a placed object.
			if (previousStatus == GDObjectStatus.Disabled)
			{
				if (statusChangeType == GDStatusChangeType.Spawn)
				{
					// A Spawn change applies the pose, target and velocity carried in the incoming
					// context; a Reset change restores the pose saved in Awake.
					Transform.localPosition = context.CurrentPosition;
					Transform.localRotation = context.CurrentRotation;
					m_context.CurrentTarget = context.CurrentTarget;
					UpdateCachedPositionalData(true);
					if (m_rigidBody != null)
					{
						m_rigidBody.isKinematic = false;
						m_rigidBody.velocity = context.CurrentVelocity;
					}
				}
				else if (statusChangeType == GDStatusChangeType.Reset)
				{
					m_initialTransform.CopyToLocal(Transform);
					UpdateCachedPositionalData(true);
				}
				// The base method is called directly because this class's SubscribeToUpdates
				// override does nothing.
				base.SubscribeToUpdates();
				if (m_isSpawned)
				{
					m_deployableAsset.OnSpawn.Execute(ref newContext);
				}
				int ffxLength = m_FXComponents.Length;
				for (int i = 0; i < ffxLength; ++i)
				{
					GDFX fx = m_FXComponents[i];
					if (fx.PlayOnAwake)
					{
						fx.Play();
					}
				}
				if (m_locator != null)
				{
					m_locator.Reset();
				}
				m_attachedToMovingPlatform = null;
				// Only objects without a rigidbody probe downward for a platform here; any object
				// can still attach on contact in OnObjectCollisionEnterLocal.
				if (m_rigidBody == null && m_deployableAsset.CanAttachToMovingPlatforms)
				{
					TryAttachingToMovingPlatform();
				}
				// The owner vehicle registration is undone on Inactive, Destroyed, Disabled,
				// removal and OnDestroy.
				if (m_context.OwnerVehicle != null && m_context.OwnerVehicle.IsValid)
				{
					m_context.OwnerVehicle.RegisterOwnedObject(this);
				}
			}
			// Kinematic is cleared on Spawning and Active and set on Inactive and Destroyed, which
			// freezes the body while its deactivation delay runs.
			switch (newStatus)
			{
				case GDObjectStatus.Spawning:
					if (m_rigidBody != null && m_rigidBody.isKinematic)
					{
						m_rigidBody.isKinematic = false;
					}
					break;
				case GDObjectStatus.Active:
					m_deployableAsset.OnActivate.Execute(ref newContext);
					if (m_rigidBody != null && m_rigidBody.isKinematic)
					{
						m_rigidBody.isKinematic = false;
					}
					break;
				case GDObjectStatus.Inactive:
					// Starts the countdown that UpdateObject uses to move on to Disabled.
					m_generalPurposeCountdownTimer = m_deployableAsset.DeactivationDuration;
					if (m_locator != null)
					{
						m_locator.OnOwnerDestroyed();
					}
					m_deployableAsset.OnExpire.Execute(ref newContext);
					if (m_context.OwnerVehicle != null)
					{
						m_context.OwnerVehicle.UnregisterOwnedObject(this);
					}
					if (m_rigidBody != null)
					{
						m_rigidBody.isKinematic = true;
					}
					break;
				case GDObjectStatus.Destroyed:
					m_generalPurposeCountdownTimer = m_deployableAsset.DeactivationDuration;
					if (m_locator != null)
					{
						m_locator.OnOwnerDestroyed();
					}
					// A Remove change counts as expiry rather than destruction, so it runs
					// OnExpire instead of OnDestroyed.
					if (statusChangeType == GDStatusChangeType.Remove)
					{
						m_deployableAsset.OnExpire.Execute(ref newContext);
					}
					else
					{
						m_deployableAsset.OnDestroyed.Execute(ref newContext);
					}
					if (m_context.OwnerVehicle != null)
					{
						m_context.OwnerVehicle.UnregisterOwnedObject(this);
					}
					if (m_rigidBody != null)
					{
						m_rigidBody.isKinematic = true;
					}
					break;
				case GDObjectStatus.Disabled:
					m_generalPurposeCountdownTimer = m_deployableAsset.DeactivationDuration;
					m_deployableAsset.OnDisabled.Execute(ref newContext);
					// Stops per-frame updates and resets triggers and FX, so a pooled instance
					// starts clean on its next activation.
					base.UnsubscribeFromUpdates();
					CleanupTriggers();
					int ffxComponentsLength = m_FXComponents.Length;
					for (int i = 0; i < ffxComponentsLength; ++i)
					{
						m_FXComponents[i].ResetFX();
					}
					m_attachedToMovingPlatform = null;
					if (m_context.OwnerVehicle != null)
					{
						m_context.OwnerVehicle.UnregisterOwnedObject(this);
					}
					// Final step: a spawned instance leaves play here, while a placed one stays
					// where it is.
					RemoveDeployable();
					break;
			}
		}
		
		// Called once when made active
		public override void OnBecomeValid()
		{
			base.OnBecomeValid();
			if (m_rigidBody != null)
			{
				// The quality profile chooses interpolation. This method only ever switches
				// continuous collision detection on, never off.
				Engine.Graphics.QualityProfile qualityProfile = Engine.Graphics.QualityManager.Instance().CurrentQualityProfile;
				if (qualityProfile != null)
				{
					if (qualityProfile.VehicleInterpolationEnabled)
					{
						m_rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
						m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
					}
					else
					{
						m_rigidBody.interpolation = RigidbodyInterpolation.None;
					}
				}
			}
			// Placed objects activate here. Spawned ones run OnActivate when their status reaches
			// Active.
			if (!m_isSpawned)
			{
				GDContext context = m_context;
				m_deployableAsset.OnActivate.Execute(ref context);
				base.SubscribeToUpdates();
			}
		}
		
		// Called when object is collided with, but not for triggers
		public override void OnObjectCollisionEnterLocal(GDObject obj, Collision collision)
		{
			base.OnObjectCollisionEnterLocal(obj, collision);
			if (Status == GDObjectStatus.Active && m_deployableAsset.CollideWithEnvironment)
			{
				GDContext context = m_context;
				// Here obj is null for contacts with non-GDObject colliders, so OnCollision fires
				// for the environment; GDObject hits go through OnObjectCollisionEnter instead.
				if (obj == null)
				{
					m_deployableAsset.OnCollision.Execute(ref context);
				}
				if (m_locator != null)
				{
					m_locator.OnCollisionEnterLocal(obj, collision);
				}
			}
			if (m_deployableAsset.CanAttachToMovingPlatforms)
			{
				if (Status == GDObjectStatus.Active || Status == GDObjectStatus.Spawning)
				{
					// Records the pose relative to the platform at contact. UpdateObject then
					// keeps reapplying it, overriding other motion.
					GDMovingPlatform movingPlatform = obj as GDMovingPlatform;
					if (movingPlatform != null)
					{
						m_attachedToMovingPlatform = movingPlatform;
						m_movingPlatformLocalPosition = movingPlatform.CachedInverseTransformPoint(CachedPosition);
						m_movingPlatformLocalRotation = Quaternion.Inverse(movingPlatform.CachedRotation) * CachedRotation;
					}
				}
			}
		}
		
		// Called every frame collision is active
		public override void OnObjectCollisionStayLocal(GDObject obj, Collision collision)
		{
			base.OnObjectCollisionStayLocal(obj, collision);
			if (Status == GDObjectStatus.Active && m_deployableAsset.CollideWithEnvironment && m_locator != null)
			{
				m_locator.OnCollisionStayLocal(obj, collision);
			}
			// A vehicle pressing against a physical object spins it. The torque is the vehicle
			// velocity crossed with the flat offset: velocity (0,0,v) and offset (d,0,0) give (0,
			// v·d, 0), a yaw scaled by speed and distance.
			if (m_isAPhysical && m_rigidBody != null)
			{
				GDVehicleObject vehicle = obj as GDVehicleObject;
				if (vehicle != null)
				{
					Vector3 localVector = CachedCentre - vehicle.CachedCentre;
					// Vertical separation is zeroed so that only the horizontal offset
					// contributes.
					localVector.y = 0.0f;
					Vector3 localTorque = Vector3.Cross(vehicle.GetVelocity(), localVector);
					m_rigidBody.AddTorque(localTorque, ForceMode.Acceleration);
				}
			}
		}
		
		// Called when object is no longer collided with
		public override void OnObjectCollisionExitLocal(GDObject obj, Collision collision)
		{
			base.OnObjectCollisionExitLocal(obj, collision);
			if (Status == GDObjectStatus.Active && m_deployableAsset.CollideWithEnvironment && m_locator != null)
			{
				m_locator.OnCollisionExitLocal(obj, collision);
			}
		}
		
		// Called when collided with, but not for triggers
		public override void OnObjectCollisionEnter(GDObject obj)
		{
			base.OnObjectCollisionEnter(obj);
			if (Status == GDObjectStatus.Active)
			{
				// The owner vehicle is ignored only while the protection timer is positive. That
				// timer falls only where the object is locally controlled.
				bool ignoreOwner = m_context.OwnerVehicle != null && m_context.OwnerVehicle.IsValid && obj == m_context.OwnerVehicle && m_ownerProtectionCountdownTimer > 0.0f;
				if (!ignoreOwner)
				{
					GDContext context = m_context;
					m_deployableAsset.OnCollision.Execute(ref context);
				}
			}
		}
		
		// Called when triggered
		public override void OnObjectTriggerEnter(GDObject obj)
		{
			base.OnObjectTriggerEnter(obj);
			if (Status == GDObjectStatus.Active)
			{
				bool ignoreOwner = m_context.OwnerVehicle != null && m_context.OwnerVehicle.IsValid && obj == m_context.OwnerVehicle && m_ownerProtectionCountdownTimer > 0.0f;
				if (!ignoreOwner)
				{
					GDContext context = m_context;
					m_deployableAsset.OnEnterTrigger.Execute(ref context);
				}
			}
		}
		
		// Called when triggered, but not by a GDObject
		public override void OnObjectTriggerEnterLocal(GDObject obj, Collider collider)
		{
			base.OnObjectTriggerEnterLocal(obj, collider);
			if (m_deployableAsset.CollideWithEnvironment && obj == null && Status == GDObjectStatus.Active)
			{
				bool ignoreOwner = m_context.OwnerVehicle != null && m_context.OwnerVehicle.IsValid && obj == m_context.OwnerVehicle && m_ownerProtectionCountdownTimer > 0.0f;
				if (!ignoreOwner)
				{
					GDContext context = m_context;
					m_deployableAsset.OnEnterTrigger.Execute(ref context);
				}
			}
		}
		
		// Called when no longer being triggered
		public override void OnObjectTriggerExit(GDObject obj)
		{
			base.OnObjectTriggerExit(obj);
			if (Status == GDObjectStatus.Active)
			{
				// Exit and stay use the same owner-protection rule as enter and collision.
				bool ignoreOwner = m_context.OwnerVehicle != null && m_context.OwnerVehicle.IsValid && obj == m_context.OwnerVehicle && m_ownerProtectionCountdownTimer > 0.0f;
				if (!ignoreOwner)
				{
					GDContext context = m_context;
					m_deployableAsset.OnExitTrigger.Execute(ref context);
				}
			}
		}
		
		// Called every frame being triggered
		public override void OnObjectTriggerStay(GDObject obj)
		{
			base.OnObjectTriggerStay(obj);
			if (Status == GDObjectStatus.Active)
			{
				bool ignoreOwner = m_context.OwnerVehicle != null && m_context.OwnerVehicle.IsValid && obj == m_context.OwnerVehicle && m_ownerProtectionCountdownTimer > 0.0f;
				if (!ignoreOwner)
				{
					GDContext context = m_context;
					m_deployableAsset.OnStayTrigger.Execute(ref context);
				}
			}
		}
		
		// Gets whether status can be changed
		public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			// Destruction requested by anyone other than the object itself or its owner vehicle is
			// refused unless the asset allows external destruction. Every other request falls
			// through to the base check.
			if (!m_deployableAsset.IsExternallyDestroyable && status == GDObjectStatus.Destroyed && context.Self != this && context.Self != m_context.OwnerVehicle)
			{
				return false;
			}
			return base.CanChangeStatusTo(status, statusChangeType, ref context);
		}
		
		// Gets object type
		public override GDObjectType GetObjectType()
		{
			return GDObjectType.Deployable;
		}
		
		// Gets object category
		public override GDObjectCategory GetObjectCategory()
		{
			return m_deployableAsset.Category;
		}
		
		// Gets if object can be targetted
		public override bool IsTargetableBy(GDObject obj)
		{
			// The asking object is not considered; only this object's status and the asset flag
			// matter.
			return Status == GDObjectStatus.Active && m_deployableAsset.IsTargettable;
		}
		
		// Gets velocity
		public override Vector3 GetVelocity()
		{
			// Rigidbody velocity takes priority, then the locator's velocity if it reports one;
			// otherwise the result is zero.
			if (m_rigidBody != null)
			{
				return m_rigidBody.velocity;
			}
			if (m_locator != null)
			{
				bool hasVelocity;
				GDContext context = m_context;
				Vector3 velocity = m_locator.GetVelocity(ref context, out hasVelocity);
				if (hasVelocity)
				{
					return velocity;
				}
			}
			return Vector3.zero;
		}

		// Called when object instance is being loaded
		public override void Awake()
		{
			base.Awake();
			// Owner fields start empty and are filled from the parent in Initialise.
			m_context.Self = this;
			m_context.Owner = null;
			m_context.OwnerVehicle = null;
			// Saved so that a Reset can restore the starting pose.
			m_initialTransform.CopyFrom(transform);
			// The category is read from the asset, so m_deployableAsset must be assigned before
			// Awake runs.
			GDObjectCategory category = GetObjectCategory();
			if (category == GDObjectCategory.PhysicalObject)
			{
				gameObject.layer = GDConstants.PhysicalsLayer;
				m_isAPhysical = true;
			}
			else if (category == GDObjectCategory.FluffObject)
			{
				gameObject.layer = GDConstants.FluffPhysicalsLayer;
				m_isAPhysical = true;
			}
			else
			{
				gameObject.layer = LayerMask.NameToLayer("GameplayObjects");
			}
		}
		
		// Called when object instance is initialised
		public override void Initialise()
		{
			// Putting the rigidbody to sleep means UpdateCachedPositionalData skips it until it
			// wakes.
			Initialise(null);
			if (m_rigidBody != null)
			{
				m_rigidBody.Sleep();
			}
		}

		public void Initialise(GDObject parent)
		{
			InitialiseObject();
			m_context.Parent = parent;
			// Owner and owner vehicle are inherited from the parent, or left null without one.
			m_context.Owner = parent != null ? parent.Context.Owner : null;
			m_context.OwnerVehicle = parent != null ? parent.Context.OwnerVehicle : null;
			// For example, one enter action and no stay or exit actions sums to 1, which enables
			// the trigger callbacks.
			m_hasTriggerEvents = m_deployableAsset.OnEnterTrigger.Length + m_deployableAsset.OnStayTrigger.Length + m_deployableAsset.OnExitTrigger.Length > 0;
			RefreshModelNodesCache();
			if (m_deployableAsset.WeaponEntry != null && m_deployableAsset.WeaponEntry.Weapon != null)
			{
				m_deployableAsset.WeaponEntry.Create(this, GameObject, null);
			}
			if (m_deployableAsset.Health != null)
			{
				GameObject.AddComponent<GDHealthComponent>();
			}
			if (m_deployableAsset.Locator != null)
			{
				m_locator = m_deployableAsset.Locator.CreateInstance();
				if (m_locator != null)
				{
					m_locator.Initialise(this);
				}
			}
			// The override takes priority over the asset. The surface audio component is added
			// only when an AudioComponent exists.
			GDPhysicalSurfaceAudio surfaceAudio = m_surfaceAudioOverride != null ? m_surfaceAudioOverride : m_deployableAsset.SurfaceAudio;
			if (surfaceAudio != null && AudioComponent != null)
			{
				GDPhysicalSurfaceAudioComponent comp = GameObject.AddComponent<GDPhysicalSurfaceAudioComponent>();
				comp.SurfaceAudio = surfaceAudio;
			}
			// Active by default; InitialiseSpawnedDeployable replaces it with Disabled straight
			// afterwards.
			SetInitialStatus(GDObjectStatus.Active);
			InitialiseGameplayComponents();
			CalculateObjectBounds(transform);
			CalculateHitboxBounds();
			InitialiseValidity();
		}
		
		// Called when restarting level flow
		public override void NotifyRestartLevelFlow()
		{
			base.NotifyRestartLevelFlow();
			ResetDeployable();
		}
		
		// Called when restarting level flow round
		public override void NotifyLevelFlowRoundRestart()
		{
			base.NotifyLevelFlowRoundRestart();
			ResetDeployable();
		}
		
		// Called when level flow round has ended
		public override void NotifyLevelFlowRoundEnded()
		{
			base.NotifyLevelFlowRoundEnded();
			// Only assets flagged ResetOnLevelFlowRoundEnd reset when a round ends.
			if (m_deployableAsset != null && m_deployableAsset.ResetOnLevelFlowRoundEnd)
			{
				ResetDeployable();
			}
		}
		
		// Called before the first frame update
		public override void Start()
		{
			base.Start();
			// Pooled instances are initialised through InitialiseSpawnedDeployable instead.
			if (!m_isSpawned)
			{
				Initialise();
			}
		}
		
		// Called every frame when active
		public override void UpdateObject()
		{
			base.UpdateObject();

			if (IsValid)
			{
				// The locator's pose is applied only when its Update returns true and it supplies
				// a transform.
				if (m_locator != null && m_locator.Update())
				{
					bool hasTransform;
					GenericTransform transform = m_locator.GetTransform(ref m_context, out hasTransform);
					if (hasTransform)
					{
						transform.CopyTo(this.transform);
					}
				}
				if (IsLocallyControlled)
				{
					// Owner protection counts down from activation regardless of status.
					m_ownerProtectionCountdownTimer -= Time.deltaTime;
					if (Status == GDObjectStatus.Spawning)
					{
						if (m_generalPurposeCountdownTimer <= 0.0f)
						{
							GDContext context = m_context;
							SetStatus(GDObjectStatus.Active, ref context);
						}
						else
						{
							m_generalPurposeCountdownTimer -= Time.deltaTime;
						}
					}
					if (Status == GDObjectStatus.Active)
					{
						if (!m_shouldDestroy)
						{
							// Checked in order: a spawned object with no parent ends, then an
							// expired lifetime. The check runs before the decrement, so a lifetime
							// of 1.0 with 0.4 s frames reads 0.6, 0.2, -0.2 and ends on the fourth
							// update.
							if (m_isSpawned && m_context.Parent == null)
							{
								m_shouldDestroy = true;
							}
							else if (m_initialLifetime > 0.0f && m_lifetime <= 0.0f)
							{
								m_shouldDestroy = true;
							}
							else
							{
								m_lifetime -= Time.deltaTime;
							}
							// A vehicle replacement ends when its parent is not a valid vehicle,
							// or when that vehicle's entrant is no longer in the Playing state.
							if (m_deployableAsset.Category == GDObjectCategory.VehicleReplacement)
							{
								GDVehicleObject parentPlayer = m_context.Parent as GDVehicleObject;
								if (parentPlayer != null && parentPlayer.IsValid)
								{
									GDEntrantObject playerEntrant = parentPlayer.Entrant;
									if (playerEntrant.PlayerFlow.CurrentState != EPlayerFlowState.Playing)
									{
										m_shouldDestroy = true;
									}
								}
								else
								{
									m_shouldDestroy = true;
								}
							}
						}
						if (m_shouldDestroy)
						{
							GDContext context = m_context;
							SetStatus(GDObjectStatus.Inactive, ref context);
						}
						else
						{
							// Ticks on the first active frame and then carries the remainder. With
							// an interval of 0.5 and 0.2 s frames the timer reads 0.3, 0.1, -0.1,
							// so it ticks again on the fourth frame. There is at most one tick per
							// frame.
							if (m_tickCountdownTimer <= 0.0f)
							{
								Tick();
								m_tickCountdownTimer += GDConstants.TickInterval;
							}
							m_tickCountdownTimer -= Time.deltaTime;
						}
					}
					if (Status == GDObjectStatus.Destroyed || Status == GDObjectStatus.Inactive)
					{
						// Once the deactivation delay runs out, Disabled triggers cleanup and
						// removal in OnStatusChanged.
						if (m_generalPurposeCountdownTimer <= 0.0f)
						{
							GDContext context = m_context;
							SetStatus(GDObjectStatus.Disabled, ref context);
						}
						else
						{
							m_generalPurposeCountdownTimer -= Time.deltaTime;
						}
					}
				}
				// This runs on every peer, not only the controlling one, pinning the object to the
				// platform pose recorded at attachment.
				if (m_attachedToMovingPlatform != null)
				{
					m_transform.position = m_attachedToMovingPlatform.CachedTransformPoint(m_movingPlatformLocalPosition);
					m_transform.rotation = m_attachedToMovingPlatform.CachedRotation * m_movingPlatformLocalRotation;
				}
			}
		}

		public override void FixedUpdateObject()
		{
			base.FixedUpdateObject();

			// The locator's physics step can also set the pose, which uses the same rule as in
			// UpdateObject.
			if (m_locator != null && m_locator.FixedUpdate())
			{
				bool hasTransform;
				GDContext context = m_context;
				GenericTransform transform = m_locator.GetTransform(ref context, out hasTransform);
				if (hasTransform)
				{
					transform.CopyTo(this.transform);
				}
			}
		}
		
		// Called when object instance is unloaded
		public override void OnDestroy()
		{
			// Drops the registration with the owner vehicle before the base teardown.
			if (m_context.OwnerVehicle != null)
			{
				m_context.OwnerVehicle.UnregisterOwnedObject(this);
			}
			base.OnDestroy();
		}
		
		// Updates cached positional data
		public override void UpdateCachedPositionalData(bool force)
		{
			// Objects with no rigidbody, or with a sleeping one, refresh only when forced.
			if ((m_rigidBody != null && !m_rigidBody.IsSleeping()) || force)
			{
				base.UpdateCachedPositionalData(false);
			}
		}
		
		// Gets the updates required to process object
		protected override GDUpdateType GetRequiredUpdates()
		{
			GDUpdateType updateType = base.GetRequiredUpdates();
			// Update is always needed for the timers; FixedUpdate is added only when there is a
			// locator.
			updateType |= GDUpdateType.Update;
			if (m_locator != null)
			{
				updateType |= GDUpdateType.FixedUpdate;
			}
			return updateType;
		}
		
		/// <summary>
		/// Left empty, so subscription happens only through the explicit base.SubscribeToUpdates
		/// calls on activation.
		/// </summary>
		protected override void SubscribeToUpdates()
		{
		}
		 
		// Applies exclusion velocity
		public void ApplyExclusionVelocity(Vector3 velocity)
		{
			// Exclusion zones can push the object only through a locator, and only if the asset
			// allows it.
			if (m_locator != null && m_deployableAsset.CanBeBumpedByExclusionZones)
			{
				m_locator.ApplyExclusionVelocity(velocity);
			}
		}
		
		// Gets the network owner entrant instance
		protected override GDEntrantObject GetNetworkOwnerEntrant()
		{
			return m_context.Owner != null ? m_context.Owner : null;
		}
		
		// Gets whether network serialisation is enabled
		public override bool IsNetworkSerializationEnabled()
		{
			// Network state is synchronised only for assets that define a locator.
			return m_deployableAsset.Locator != null;
		}
		
		// Serialises network data when synchronising state
		public override void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
			base.OnNetworkSerialize(writer);
			if (m_locator != null)
			{
				m_locator.OnNetworkSerialize(writer);
			}
		}
		
		// Deserlises network data when synchronising state
		public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
			base.OnNetworkDeserialize(reader);
			if (m_locator != null)
			{
				m_locator.OnNetworkDeserialize(reader);
			}
		}
		
		// Sends activation parameters from server to client
		private void SendActivationParameters(bool disableCollisions, Vector3 velocity)
		{
			// Written as a bool followed by a packed vector. OnReceiveActivationParameters reads
			// them in the same order, so both must change together.
			NetworkUtils.Writer writer = Networking.StartObjectMessage((uint)EDeployableNetMessageType.ActivationParameters);
			writer.Write(disableCollisions);
			writer.WritePackedVector3(velocity);
			Networking.SendToObject(writer, 0);
		}

		// Receives activation parameters on client from server
		private void OnReceiveActivationParameters(NetworkUtils.Reader reader)
		{
			bool disableCollisions = reader.ReadBoolean();
			Vector3 velocity = reader.ReadPackedVector3();
			// Mirrors the layer and velocity steps of ActivateSpawnedDeployable on the receiving
			// side.
			if (disableCollisions)
			{
				gameObject.layer = GDConstants.PhantomGameplayObjectsLayer;
			}
			if (m_rigidBody != null)
			{
				m_rigidBody.velocity = velocity;
			}
		}
		
		// Receives net messages from server on the client
		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
		{
			base.OnNetworkReceiveMessage(messageTypeID, reader);
			// Message ids outside this enum are left to the base handler.
			EDeployableNetMessageType deployableNetMessageType = (EDeployableNetMessageType)messageTypeID;
			switch (deployableNetMessageType)
			{
				case EDeployableNetMessageType.ActivationParameters:
					OnReceiveActivationParameters(reader);
					break;
			}
		}
		
		// Tick deployable actions
		public virtual void Tick()
		{
			if (Status == GDObjectStatus.Active)
			{
				GDContext context;
				// A locator supplies its own context for tick actions.
				if (m_locator != null)
				{
					context = m_locator.GetLocatorContext();
				}
				else
				{
					context = m_context;
				}
				m_deployableAsset.OnTick.Execute(ref context);
			}
		}
		
		// Resets deployable
		private void ResetDeployable()
		{
			// Spawned instances are sent to Disabled, which ends with RemoveDeployable; placed
			// ones are reactivated with a Reset change.
			if (m_isSpawned)
			{
				if (IsLocallyControlled)
				{
					GDContext context = m_context;
					SetStatus(GDObjectStatus.Disabled, ref context);
				}
			}
			else
			{
				if (IsLocallyControlled)
				{
					GDContext context = m_context;
					SetStatus(GDObjectStatus.Active, GDStatusChangeType.Reset, ref context);
				}
				// Pose, velocity and timers are reset on every peer; status changes only where the
				// object is locally controlled.
				m_initialTransform.CopyTo(transform);
				m_shouldDestroy = false;
				if (m_rigidBody != null)
				{
					m_rigidBody.velocity = Vector3.zero;
					m_rigidBody.angularVelocity = Vector3.zero;
				}
				m_tickCountdownTimer = 0.0f;
				m_generalPurposeCountdownTimer = 0.0f;
			}
		}
		
		// Removes deployable
		private void RemoveDeployable()
		{
			if (m_isSpawned)
			{
				if (m_context.OwnerVehicle != null)
				{
					m_context.OwnerVehicle.UnregisterOwnedObject(this);
				}
				// Detached instances are unregistered and destroyed instead of being released to
				// their pool.
				if (m_isDetachedFromParent)
				{
					Unregister();
					OnBecomeInvalid();
					Destroy(gameObject);
				}
				else
				{
					m_ownerPool.ReleaseDeployable(this);
				}
			}
		}
		
		// Tries attaching deployable to a moving platform
		private void TryAttachingToMovingPlatform()
		{
			// The ray starts 5 units above and runs 10 down, so it finds surfaces within 5 units
			// either side. The mask limits it to Unity's Default layer.
			Ray ray = new Ray(Transform.localPosition + Vector3.up * 5.0f, Vector3.down);
			// At most eight hits fit in the shared static buffer; RaycastNonAlloc drops any extra
			// hits.
			int rayCastHits = Physics.RaycastNonAlloc(ray, s_raycastHits, 10.0f, GDConstants.DefaultMask, QueryTriggerInteraction.Ignore);
			if (rayCastHits > 0)
			{
				GDObject obj;
				bool critical;
				// Only the hit that GetClosestIndex picks is checked for a moving platform.
				s_raycastHits.GetClosestIndex(rayCastHits, this, 0.0f, out obj, out critical);
				GDMovingPlatform movingPlatform = obj as GDMovingPlatform;
				if (movingPlatform != null)
				{
					m_attachedToMovingPlatform = movingPlatform;
					m_movingPlatformLocalPosition = movingPlatform.CachedInverseTransformPoint(CachedPosition);
					m_movingPlatformLocalRotation = Quaternion.Inverse(movingPlatform.CachedRotation) * CachedRotation;
				}
			}
		}

		private static RaycastHit[] s_raycastHits = new RaycastHit[8];

		/// <summary>
		/// Unity trigger messages are forwarded only when the asset has trigger actions.
		/// </summary>
		public void OnTriggerEnter(Collider collider)
		{
			if (m_hasTriggerEvents)
			{
				OnTriggerEnterInternal(collider);
			}
		}
		
		public void OnTriggerStay(Collider collider)
		{
			if (m_hasTriggerEvents)
			{
				OnTriggerStayInternal(collider);
			}
		}
		
		public void OnTriggerExit(Collider collider)
		{
			if (m_hasTriggerEvents)
			{
				OnTriggerExitInternal(collider);
			}
		}
		
		public override void OnDebugDraw()
		{
			base.OnDebugDraw();
			if (m_locator != null)
			{
				m_locator.DebugDraw();
			}
		}
		
		public override void OnDebugButtonPressed()
		{
			if (GetRigidBody() != null)
			{
				// VelocityChange adds 100 units per second of upward speed, regardless of mass.
				GetRigidBody().AddForce(Vector3.up * 100.0f, ForceMode.VelocityChange);
			}
		}
		
		protected enum EDeployableNetMessageType
		{
			/// <summary>
			/// Sent as a uint message type id; sender and receiver both cast through this enum.
			/// </summary>
			ActivationParameters = 7
		}
	}
}
