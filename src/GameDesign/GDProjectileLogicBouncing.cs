/*
 * Runs a bouncing projectile on a hidden physics GameObject created from the logic data's prefab.
 * Unity's physics moves that object, and each Update copies its position and velocity back into
 * the shared flight state. The object gets a GDProjectilePhysicsComponent that is initialised with
 * this logic, so the collision and trigger callbacks here react to it. Collisions count bounces
 * until the limit is reached, and trigger contact with an object that passes the filter ends the
 * flight. Endings from collisions and triggers go through Dying, so the projectile becomes Dead
 * and the object is deactivated on the next Update; lifetime expiry goes straight to Dead.
 */
namespace GameDesign
{
	using System;
	using UnityEngine;

	#region Bouncing
	public class GDProjectileLogicBouncing : GDProjectileLogic
	{
		public GDProjectileLogicBouncing(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileLogicDataBase data, IGDProjectileEventReceiver eventReceiver) : base(owner, gameplayData, data, eventReceiver)
		{
			m_data = data as GDProjectileLogicDataBouncing;
			// One physics object is created for each logic instance. It stays inactive and hidden
			// from the hierarchy until Start, and OnDestroy destroys it.
			m_physicsObjectInstance = UnityEngine.Object.Instantiate(m_data.PhysicsPrefab) as GameObject;
			m_projectilePhysics = m_physicsObjectInstance.AddComponent<GDProjectilePhysicsComponent>();
			m_projectilePhysics.Initialise(this);
			m_physicsObjectInstance.SetActive(false);
			m_physicsObjectInstance.hideFlags = HideFlags.HideInHierarchy;

			// Runs only here, so material and drag values are applied once per instance and are
			// not re-read on later Starts.
			Configure();
		}

		public override void OnDestroy()
		{
			UnityEngine.Object.Destroy(m_physicsObjectInstance);
		}

		public override void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			base.Start(startPosition, startVelocity, startDirection, lifetime, ignoreCollisionsDistance);

			m_bounces = 0;

			// The same radius rule as the base class: a gameplay override of 0 or more wins,
			// otherwise the data radius is used.
			float radius = m_gameplayData.ProjectileRadius >= 0 ? m_gameplayData.ProjectileRadius : m_data.Radius;

			m_physicsObjectInstance.SetActive(true);
			m_projectilePhysics.SetMode(GDProjectilePhysicsComponent.Mode.Free, null);
			m_projectilePhysics.StartProjectile(startPosition, startVelocity, radius);
		}

		public override void Update()
		{
			base.Update();
			switch(m_state)
			{
			case EProjectileState.Dead:
				break;

			case EProjectileState.Alive:
				float fDeltaTime = Time.deltaTime;

				m_lifetime -= fDeltaTime;

				// The rigidbody is authoritative; these copies keep Position and Velocity current
				// for the force push and the event callbacks.
				m_position = m_projectilePhysics.transform.position;
				m_velocity = m_projectilePhysics.RigidBody.velocity;

				// On expiry the object is deactivated at once, unlike the one-Update delay used
				// for the Dying path.
				if(m_lifetime <= 0.0f)
				{
					m_eventReceiver.OnProjectileExpired(this, m_position);

					// Expired.
					m_state = EProjectileState.Dead;
					m_physicsObjectInstance.SetActive(false);
				}

				Draw();
				break;

			// Reached after a collision or trigger set Dying.
			case EProjectileState.Dying:
				// Allow the projectile to expire next update, so observers can see.
				m_state = EProjectileState.Dead;
				m_physicsObjectInstance.SetActive(false);
				break;
			}
		}

		/// <summary>
		/// Uses the first contact whose speed along the contact normal, |normal · velocity|,
		/// reaches MinimumBounceSpeed. For example, a velocity of (0,-3,4) against an upward normal
		/// gives 3, so with a minimum of 5 that glancing contact is ignored. If no contact
		/// qualifies, nothing happens.
		/// </summary>
		public override void OnCollisionEnter(Collision collision)
		{
			if(m_state == EProjectileState.Alive)
			{
				Vector3 velocity = m_projectilePhysics.RigidBody.velocity;
				int contacts = collision.contacts.Length;

				bool hit = false;
				Vector3 point = m_position;
				Vector3 normal = Vector3.up;
				for(int i = 0; i < contacts; ++i)
				{
					float dot = Mathf.Abs(Vector3.Dot(collision.contacts[i].normal, velocity));
					if(dot < m_data.MinimumBounceSpeed)
					{
						continue;
					}

					point = collision.contacts[i].point;
					normal = collision.contacts[i].normal;

					hit = true;
					break;
				}

				if(hit)
				{
					// Ignore collisions with the owner when projectile first emits as it will be inside collider.
					GDObject testObject = collision.collider.GetGDObject();
					if(testObject != null)
					{
						// Hits on the owner or on inactive or destroyed objects return early, so
						// they neither push nor count as a bounce.
						if(testObject == m_owner || testObject.Status == GDObjectStatus.Inactive || testObject.Status == GDObjectStatus.Destroyed)
						{
							return;
						}
					}

					if(testObject != null)
					{
						AddForceToPhysicalObject(testObject);
					}

					// The check runs before the increment: with Bounces = 2, m_bounces becomes 1
					// and then 2 on the first two hits, and the third hit expires the projectile.
					if(m_gameplayData.Bounces > 0 && m_bounces >= m_gameplayData.Bounces)
					{
						m_eventReceiver.OnProjectileExpired(this, point);

						m_state = EProjectileState.Dying;
					}
					else
					{
						++m_bounces;
						m_eventReceiver.OnProjectileBounced(this, collision.collider, point, normal);
					}
				}
			}
		}

		/// <summary>
		/// Only a GDObject that passes TargetFilter ends the flight as a target hit. Other
		/// non-ignored objects are still pushed, but the projectile keeps flying. The reported
		/// normal is the reverse of the travel direction.
		/// </summary>
		public override void OnTriggerEnter(Collider collider)
		{
			if(m_state == EProjectileState.Alive)
			{
				bool directTargetHit;
				GDObject touchedObject = collider.GetGDObject(out directTargetHit);
				if(touchedObject != null)
				{
					// Ignore collisions with the owner when projectile first emits as it will be inside collider.
					if(touchedObject == m_owner || touchedObject.Status == GDObjectStatus.Inactive || touchedObject.Status == GDObjectStatus.Destroyed)
					{
						return;
					}
				}

				if(touchedObject != null)
				{
					AddForceToPhysicalObject(touchedObject);
				}

				if(touchedObject != null)
				{
					if(m_gameplayData.TargetFilter == null || m_gameplayData.TargetFilter.TestObject(touchedObject, m_owner))
					{
						m_eventReceiver.OnProjectileHitTarget(this, touchedObject, m_projectilePhysics.transform.position, -m_velocity.normalized, directTargetHit);

						m_state = EProjectileState.Dying;
					}
				}
			}
		}

		/// <summary>
		/// Re-runs the enter logic for objects that pass the filter and are still overlapping, so
		/// an overlap present when the projectile becomes Alive still counts. The Alive check in
		/// OnTriggerEnter stops repeats once the state is Dying.
		/// </summary>
		public override void OnTriggerStay(Collider collider)
		{
			GDObject stayObject = collider.GetGDObject();
			if(stayObject != null && (m_gameplayData.TargetFilter == null || m_gameplayData.TargetFilter.TestObject(stayObject, m_owner)))
			{
				OnTriggerEnter(collider);
			}
		}

		public override void Reset()
		{
			m_state = EProjectileState.Dead;

			m_physicsObjectInstance.SetActive(false);
		}

		/// <summary>
		/// The scale uses the logic data radius directly, while StartProjectile receives the
		/// override-aware radius. Reading Collider.material gives this collider its own material
		/// instance, so these edits do not touch the shared asset.
		/// </summary>
		private void Configure()
		{
			m_physicsObjectInstance.transform.localScale = Vector3.one * m_data.Radius;

			m_projectilePhysics.RigidBody.drag = m_gameplayData.Drag;
			m_projectilePhysics.RigidBody.angularDrag = m_gameplayData.AngularDrag;

			Collider collider = m_physicsObjectInstance.GetComponent<Collider>();
			collider.material.bounciness = m_gameplayData.Bounciness;
			collider.material.dynamicFriction = m_gameplayData.Friction;
		}

		private void Draw()
		{
		}

		/// <summary>
		/// Bounces counted in the current flight; Start resets it to zero.
		/// </summary>
		protected int m_bounces;
		protected GameObject m_physicsObjectInstance;
		protected GDProjectilePhysicsComponent m_projectilePhysics;
		protected GDProjectileLogicDataBouncing m_data;
	}
	#endregion
}
