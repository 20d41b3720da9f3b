/*
 * Drives a boomerang projectile through a hidden physics object. The constructor instantiates the
 * prefab, attaches a GDProjectilePhysicsComponent and configures its rigidbody and collider, and
 * Start reactivates it in free flight. Each Update copies position and velocity back from the
 * rigidbody, and when the lifetime runs out it switches the physics to reel-in toward the owner.
 * The physics component forwards contacts here: solid contacts raise bounce events, and trigger
 * contacts raise hit events at most once per object per leg. The end of reeling calls
 * OnReelInFinished, and the next Update marks the projectile dead and hides the physics object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	public class GDProjectileLogicBouncingBoomerang : GDProjectileLogic
	{
		protected GDProjectileLogicDataBouncingBoomerang m_data;

		/// <summary>
		/// True from lifetime expiry until the projectile dies; it turns on the return-contact
		/// check in OnCollisionEnter and stops the expiry branch in Update from firing twice.
		/// </summary>
		protected bool m_isReturning;
		/// <summary>
		/// Objects already hit on the current leg. It is cleared on Start and again when the return
		/// begins, so one object can be hit once outbound and once on the way back.
		/// </summary>
		protected HashSet<GDObject> m_hitObjects;

		protected GameObject m_physicsObjectInstance;
		protected GDProjectilePhysicsComponent m_projectilePhysics;

		//================================================

		public GDProjectileLogicBouncingBoomerang(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileLogicDataBase data, IGDProjectileEventReceiver eventReceiver) : base(owner, gameplayData, data, eventReceiver)
		{
			// The data must be a GDProjectileLogicDataBouncingBoomerang, because PhysicsPrefab is
			// read from it straight away.
			m_data = data as GDProjectileLogicDataBouncingBoomerang;
			m_hitObjects = new HashSet<GDObject>();

			m_physicsObjectInstance = Object.Instantiate(m_data.PhysicsPrefab);
			// AddComponent runs the component's Awake on an active object, so its Rigidbody is
			// looked up before Configure uses it; the instance is deactivated only afterwards.
			m_projectilePhysics = m_physicsObjectInstance.AddComponent<GDProjectilePhysicsComponent>();
			m_projectilePhysics.Initialise(this);
			m_physicsObjectInstance.SetActive(false);
			// Keeps the pooled physics object out of the hierarchy window.
			m_physicsObjectInstance.hideFlags = HideFlags.HideInHierarchy;

			// Runs once per logic instance; scale, drag and collider material are not refreshed by
			// Start.
			Configure();
		}

		//================================================

		public override void OnDestroy()
		{
			// The physics object is a separate scene object, so it has to be destroyed explicitly.
			Object.Destroy(m_physicsObjectInstance);
		}

		//================================================

		public override void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			base.Start(startPosition, startVelocity, startDirection, lifetime, ignoreCollisionsDistance);

			m_isReturning = false;
			m_hitObjects.Clear();

			// A negative ProjectileRadius falls back to the data radius, while zero turns the
			// trigger sphere off in StartProjectile. Example: -1 with Radius 0.5 gives a trigger
			// radius of 0.5.
			float triggerSphereRadius = m_gameplayData.ProjectileRadius >= 0.0f ? m_gameplayData.ProjectileRadius : m_data.Radius;

			m_physicsObjectInstance.SetActive(true);
			// Mode is set back to Free because a reused projectile may still be in ReeledIn from
			// its last flight.
			m_projectilePhysics.SetMode(GDProjectilePhysicsComponent.Mode.Free);
			m_projectilePhysics.StartProjectile(startPosition, startVelocity, triggerSphereRadius);
		}

		//================================================

		public override void Update()
		{
			base.Update();
			
			switch (m_state)
			{
				case EProjectileState.Alive:
					{
						float deltaTime = Time.deltaTime;

						// The lifetime keeps counting down past zero while returning; only
						// m_isReturning stops the expiry branch from retriggering.
						m_lifetime -= deltaTime;

						// update the position and velocity.
						m_position = m_projectilePhysics.transform.position;
						m_velocity = m_projectilePhysics.RigidBody.velocity;

						// handle the expiry of the bounce.
						if (!m_isReturning && m_lifetime <= 0.0f)
						{
							m_hitObjects.Clear();
							m_isReturning = true;

							// m_position was refreshed just above, so SetMode measures the
							// starting rope length from the current physics position to the
							// owner's centre.
							m_projectilePhysics.SetMode(GDProjectilePhysicsComponent.Mode.ReeledIn, m_owner);

							m_eventReceiver.OnProjectileStartsReturning(this, m_position);
						}
						
						Draw();
					}
					break;
				case EProjectileState.Dying:
					// OnReelInFinished only sets Dying. This Update finishes the death and
					// deactivates the physics object, which stops its FixedUpdate and any further
					// collision callbacks.
					m_state = EProjectileState.Dead;
					m_physicsObjectInstance.SetActive(false);
					break;
			}
		}
		
		//================================================

		public override void Reset()
		{
			m_state = EProjectileState.Dead;
			// Hides the physics object without raising any event.
			m_physicsObjectInstance.SetActive(false);
		}

		//================================================

		public override void OnReelInFinished()
		{
			// FixedUpdate keeps calling this every step once the rope length is at or below zero,
			// and a returning collision can call it too. The Alive guard means only the first call
			// raises OnProjectileReturned.
			if (m_state == EProjectileState.Alive)
			{
				m_state = EProjectileState.Dying;

				m_eventReceiver.OnProjectileReturned(this, m_position);
			}
		}

		//================================================

		public override void OnCollisionEnter(Collision collision)
		{
			if (m_state == EProjectileState.Alive)
			{
				Vector3 velocity = m_projectilePhysics.RigidBody.velocity;

				bool hitTerrain = false;
				// These defaults are passed unchanged by the return-contact event below.
				Vector3 hitPoint = m_position;
				Vector3 hitNormal = Vector3.up;

				int contactCount = collision.contacts.Length;

				if (m_isReturning)
				{
					// While returning, a contact whose normal points mostly against the direction
					// to the owner ends the return at once. The -0.7 threshold means an angle
					// above about 134 degrees. Example: with the owner along +x, a normal of
					// (-1,0,0) gives dp -1 and finishes the return, while a floor normal of
					// (0,1,0) gives 0 and falls through to bounce handling.
					Vector3 directionToOwner = Vector3.Normalize(m_owner.CachedCentre - m_position);

					for (int i = 0; i < contactCount; ++i)
					{
						Vector3 normal = collision.contacts[i].normal;
						float dp = Vector3.Dot(directionToOwner, normal);

						if (dp < -0.7f)
						{
							m_eventReceiver.OnProjectileBounced(this, collision.collider, hitPoint, hitNormal);

							OnReelInFinished();

							return;
						}
					}
				}

				// Takes the first contact whose speed along its normal reaches MinimumBounceSpeed.
				// Example: velocity (3,-0.4,0) against a floor normal (0,1,0) gives 0.4, below the
				// default 0.5, so no bounce event is raised.
				for (int i = 0; i < contactCount; ++i)
				{
					// find the speed along the normal.
					float speed = Mathf.Abs(Vector3.Dot(collision.contacts[i].normal, velocity));

					// if moving fast enough.
					if (speed >= m_data.MinimumBounceSpeed)
					{
						hitPoint = collision.contacts[i].point;
						hitNormal = collision.contacts[i].normal;
						hitTerrain = true;
						break;
					}
				}

				if (hitTerrain)
				{
					GDObject gdObject = GDColliderExtensions.GetGDObject(collision.collider);

					if (gdObject != null)
					{
						if (gdObject == m_owner || gdObject.Status == GDObjectStatus.Inactive || gdObject.Status == GDObjectStatus.Destroyed)
						{
							// Ignore collisions with self or destroyed/inactive game objects.
							return;
						}

						// Only game objects are pushed; plain terrain with no GDObject still
						// raises the bounce event.
						AddForceToPhysicalObject(gdObject);
					}

					m_eventReceiver.OnProjectileBounced(this, collision.collider, hitPoint, hitNormal);
				}
			}
		}

		//================================================

		public override void OnTriggerEnter(Collider collider)
		{
			if (m_state == EProjectileState.Alive)
			{
				int otherLayer = collider.gameObject.layer;

				// Layer test against CollideWith. Example: layer 8 gives bit 256, which must be
				// set in the mask.
				if (((1 << otherLayer) & m_gameplayData.CollideWith.value) != 0)
				{
					bool hitCritical;
					GDObject hitObject = GDColliderExtensions.GetGDObject(collider, out hitCritical);

					if (hitObject != null)
					{
						if (hitObject == m_owner || hitObject.Status == GDObjectStatus.Inactive || hitObject.Status == GDObjectStatus.Destroyed || m_hitObjects.Contains(hitObject))
						{
							// Ignore collisions with self or destroyed/inactive game objects.
							return;
						}

						// The object is recorded before any event is raised, so later trigger
						// entries resolving to the same object are ignored for the rest of this
						// leg.
						m_hitObjects.Add(hitObject);

						AddForceToPhysicalObject(hitObject);
					}

					if (hitObject != null)
					{
						// if the hit object is not the target object then fall through to the hit non target case.
						if (m_gameplayData.TargetFilter == null || m_gameplayData.TargetFilter.TestObject(hitObject, m_owner))
						{
							// The hit normal is the reverse of the velocity copied in the last
							// Update, not a surface normal.
							m_eventReceiver.OnProjectileHitTarget(this, hitObject, m_projectilePhysics.transform.position, -m_velocity.normalized, hitCritical);
							return;
						}
					}

					// at this point either the object didn't exist or it was some valid exciting type of object.
					m_eventReceiver.OnProjectileHitNonTarget(this, collider, m_projectilePhysics.transform.position, -m_velocity.normalized);
				}
			}
		}

		//================================================

		private void Configure()
		{
			// Scales the whole instance by the data radius; the trigger child inherits this scale,
			// so the radius set in StartProjectile is scaled as well.
			m_physicsObjectInstance.transform.localScale = Vector3.one * m_data.Radius;
			m_projectilePhysics.RigidBody.drag = m_gameplayData.Drag;
			m_projectilePhysics.RigidBody.angularDrag = m_gameplayData.AngularDrag;

			// configure bouncing.
			Collider collider = m_physicsObjectInstance.GetComponent<Collider>();
			// Reading collider.material gives this collider its own material instance, so these
			// settings leave the shared asset unchanged.
			collider.material.bounciness = m_gameplayData.Bounciness;
			collider.material.dynamicFriction = m_gameplayData.Friction;
		}

		//================================================

		private void Draw()
		{
		}
	}
}
