/*
 * Moves a projectile's hidden rigidbody and relays its collision and trigger callbacks to the
 * owning GDProjectileLogic, which must be set through Initialise before the first physics step. In
 * Free mode, FixedUpdate applies the data's gravity as a force, or flattens vertical speed over
 * drops when the data asks for it. In ReeledIn mode, it shortens a rope toward the target each
 * step, places the object on it, and calls OnReelInFinished once the rope is used up.
 * StartProjectile places and launches the body and sizes the trigger sphere.
 */
using UnityEngine;

namespace GameDesign
{
	[AddComponentMenu("")]
	public class GDProjectilePhysicsComponent : MonoBehaviour
	{
		public enum Mode
		{
			Free,
			ReeledIn,
		}

		private GDProjectileLogic m_projectileLogic;
		private Mode m_mode;
		private GDObject m_target;
		/// <summary>
		/// Distance kept from the target's centre; SetMode sets it and each fixed step shortens it.
		/// </summary>
		private float m_reelInRopeLength;

		private Rigidbody m_rigidBody;
		private SphereCollider m_sphereTrigger;
		/// <summary>
		/// A single-slot buffer shared by all instances; only the hit count is read.
		/// </summary>
		private static RaycastHit[] s_raycastHit = new RaycastHit[1];
		
		//================================================

		public GDProjectileLogic ProjectileLogic { get { return m_projectileLogic; } }
		public GDObject Target { get { return m_target; } }
		public Rigidbody RigidBody { get { return m_rigidBody; } }

		//================================================
		
		private void Awake()
		{
			m_rigidBody = GetComponent<Rigidbody>();

			GameObject sphereTriggerObject = new GameObject("Trigger");
			// The trigger child sits on the weapon collider layer and stays disabled until
			// StartProjectile gives it a positive radius.
			sphereTriggerObject.layer = GDConstants.WeaponColliderLayer;
			sphereTriggerObject.transform.SetParent(transform, false);
			m_sphereTrigger = sphereTriggerObject.AddComponent<SphereCollider>();
			m_sphereTrigger.enabled = false;
			m_sphereTrigger.isTrigger = true;
		}

		//================================================
		
		private void FixedUpdate()
		{
			switch (m_mode)
			{
				case Mode.Free:
					// apply gravity force.
					if (!m_projectileLogic.Data.IgnoreGravityAboveDrops || Physics.RaycastNonAlloc(m_rigidBody.position, Vector3.down, s_raycastHit, 15.0f, GDConstants.DefaultLayer, QueryTriggerInteraction.Ignore) > 0)
					{
						// Scaling by mass makes the acceleration equal Gravity whatever the body's
						// mass.
						m_rigidBody.AddForce(Vector3.down * m_projectileLogic.Data.Gravity * m_rigidBody.mass);
					}
					else
					{
						// With no default-layer ground within 15 units below, vertical speed is
						// zeroed, so the projectile holds its height over drops.
						Vector3 velocity = m_rigidBody.velocity;
						velocity.y = 0.0f;
						m_rigidBody.velocity = velocity;

					}
					break;
				case Mode.ReeledIn:
					// Example: ReturnSpeed 100 with a 0.02 s fixed step shortens the rope by 2 per
					// step, so a 30-unit rope runs out after 15 steps.
					m_reelInRopeLength -= m_projectileLogic.Data.ReturnSpeed * Time.fixedDeltaTime;

					if (m_reelInRopeLength <= 0.0f)
					{
						// Once the rope reaches zero, this branch repeats every step until the
						// logic deactivates the object.
						m_projectileLogic.OnReelInFinished();
					}
					else
					{
						Vector3 centre = m_target.CachedCentre;
						Vector3 direction = Vector3.Normalize(transform.position - centre);
						// Position is set directly on the line from the target's centre, so the
						// body follows a moving target; velocity is left unchanged.
						transform.position = centre + direction * m_reelInRopeLength;
					}
					break;
			}

			// The upward clamp runs in both modes; downward and horizontal speed are untouched.
			if (m_projectileLogic.Data.LimitUpwardsSpeed)
			{
				Vector3 newVelocity = m_rigidBody.velocity;

				if (newVelocity.y > m_projectileLogic.Data.UpwardsSpeedLimit)
				{
					newVelocity.y = m_projectileLogic.Data.UpwardsSpeedLimit;

					m_rigidBody.velocity = newVelocity;
				}
			}
		}

		//================================================

		private void OnCollisionEnter(Collision collision)
		{
			m_projectileLogic.OnCollisionEnter(collision);
		}

		//================================================

		private void OnTriggerEnter(Collider other)
		{
			m_projectileLogic.OnTriggerEnter(other);
		}

		//================================================

		public void Initialise(GDProjectileLogic projectileLogic)
		{
			m_projectileLogic = projectileLogic;
		}

		//================================================

		public void StartProjectile(Vector3 startPosition, Vector3 startVelocity, float triggerSphereRadius)
		{
			transform.position = startPosition;
			m_rigidBody.velocity = startVelocity;
			m_rigidBody.angularVelocity = Vector3.zero;

			// turn on the trigger sphere if it exists.
			if (m_sphereTrigger != null)
			{
				// A radius of zero or below leaves the trigger sphere off.
				if (triggerSphereRadius > 0.0f)
				{
					m_sphereTrigger.enabled = true;
					m_sphereTrigger.radius = triggerSphereRadius;
				}
				else
				{
					m_sphereTrigger.enabled = false;
				}
			}
		}

		//================================================

		public void SetMode(Mode mode, GDObject target = null)
		{
			switch (mode)
			{
				// Free keeps any earlier target; only ReeledIn reads it.
				case Mode.Free:
					break;
				case Mode.ReeledIn:
					// The target must be non-null here, and the logic's Position must already be
					// current, because it sets the starting rope length.
					m_target = target;
					Vector3 targetCentre = m_target.CachedCentre;
					m_reelInRopeLength = Vector3.Magnitude(m_projectileLogic.Position - targetCentre);
					break;
			}

			m_mode = mode;
		}
	}
}
