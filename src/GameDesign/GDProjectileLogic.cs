/*
 * Provides the abstract base for simulating one projectile. It holds the owner, the shared
 * gameplay data, the type-specific logic data, the event receiver, and the mutable flight state:
 * position, velocity, lifetime, state and radius. Start must run before Update to put an instance
 * into the Alive state; Reset puts it back to Dead, so one instance can be reused for many shots.
 * Subclasses override Update and the physics callbacks, report outcomes through the receiver, and
 * must implement OnDestroy to release anything they created. AddForceToPhysicalObject gives them a
 * shared way to push what they hit.
 */
namespace GameDesign
{
	using UnityEngine;

	public abstract class GDProjectileLogic
	{
		public GDProjectileLogic(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileLogicDataBase data, IGDProjectileEventReceiver eventReceiver)
		{
			m_eventReceiver = eventReceiver;
			m_gameplayData = gameplayData;
			m_baseData = data;
			m_owner = owner;

			// An override of 0 or more from the gameplay data wins; a negative value falls back to
			// the logic data's radius. Start repeats the same expression for each launch.
			m_radius = m_gameplayData.ProjectileRadius >= 0 ? m_gameplayData.ProjectileRadius : m_baseData.Radius;
		}

		public GDProjectileLogicDataBase Data { get { return m_baseData; } }
		public EProjectileState State { get { return m_state; } }
		public GDObject Owner { get { return m_owner; } }
		public float InitialLifetime { get { return m_initialLifetime; } }
		public float Lifetime { get { return m_lifetime; } }
		public Vector3 InitialDirection { get { return m_initialDirection; } }
		public Vector3 Position { get { return m_position; } }
		public Vector3 Velocity { get { return m_velocity; } }
		public float Radius { get { return m_radius; } }

		/// <summary>
		/// Re-initialises all flight state so a pooled instance can be relaunched. Lifetime is
		/// stored twice so that InitialLifetime keeps the launch value while Lifetime counts down.
		/// m_firstUpdate lets subclasses treat the first step specially.
		/// </summary>
		public virtual void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			m_initialDirection = startDirection;
			m_position = startPosition;
			m_velocity = startVelocity;
			m_lifetime = lifetime;
			m_initialLifetime = lifetime;
			m_radius = m_gameplayData.ProjectileRadius >= 0 ? m_gameplayData.ProjectileRadius : m_baseData.Radius;
			m_ignoreCollisionRemainingDistance = ignoreCollisionsDistance;

			m_state = EProjectileState.Alive;
			m_firstUpdate = true;
		}

		public virtual void Update()
		{
		}

		public virtual void Reset()
		{
			m_state = EProjectileState.Dead;
		}

		public virtual void OnCollisionEnter(Collision collision)
		{
		}

		public virtual void OnTriggerEnter(Collider collider)
		{
		}

		public virtual void OnTriggerStay(Collider collider)
		{
		}

		public virtual void OnReelInFinished()
		{
		}

		public abstract void OnDestroy();

		/// <summary>
		/// Does nothing unless the configured force is above zero and the object is a
		/// PhysicalObject or FluffObject. The push is the velocity direction times the force,
		/// applied at the projectile position. Fluff uses VelocityChange, which ignores mass;
		/// physical objects get an Impulse, so heavier bodies move less.
		/// </summary>
		protected void AddForceToPhysicalObject(GDObject possibleObject)
		{
			if(m_gameplayData.ForceAppliedToPhysicals > 0.0f)
			{
				GDObjectCategory objectCategory = possibleObject.GetObjectCategory();
				if(objectCategory == GDObjectCategory.PhysicalObject || objectCategory == GDObjectCategory.FluffObject)
				{
					Vector3 forceToAdd = Velocity.normalized * m_gameplayData.ForceAppliedToPhysicals;
					GDContext context = m_owner.Context;
					if(objectCategory == GDObjectCategory.FluffObject)
					{
						possibleObject.PhysicalPushAtLocation(forceToAdd, Position, ForceMode.VelocityChange, ref context);
					}
					else
					{
						possibleObject.PhysicalPushAtLocation(forceToAdd, Position, ForceMode.Impulse, ref context);
					}
				}
			}
		}

		protected IGDProjectileEventReceiver m_eventReceiver;
		protected GDProjectileGameplayData m_gameplayData;
		protected GDProjectileLogicDataBase m_baseData;
		protected GDObject m_owner;
		protected EProjectileState m_state;
		protected float m_initialLifetime;
		protected float m_lifetime;
		protected Vector3 m_initialDirection;
		protected Vector3 m_position;
		protected Vector3 m_velocity;
		protected float m_radius;
		protected float m_ignoreCollisionRemainingDistance;
		protected bool m_firstUpdate;
	}
}
