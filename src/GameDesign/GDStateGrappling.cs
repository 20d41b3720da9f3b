/*
 * Pulls the owner toward a target along a rope, and ends once the owner reaches, passes or loses
 * the target. Activation measures the rope from an attachment point to the target's collider
 * surface, keeps that point in the target's local space, and turns off collisions between the two
 * objects. Each update redraws the rope effect and runs a two-stage machine. ReelIn shortens an
 * allowed rope length and overrides the rigid body velocity while the owner is beyond it. Recover
 * waits out a timer and then deactivates, which restores collisions and stops the effect.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDStateGrappling : GDState
	{
		[SerializeField]
		float m_reelInSpeed = 100.0f;

		[SerializeField]
		float m_cutoffLength = 3.0f;					// When the rope is less than or equal to this length, OnCollideWithTarget is executed.

		[SerializeField]
		float m_ignoreCollisionDuration = 1.0f;			// How long collisions with the target stay ignored after reaching it.

		[SerializeField]
		GDActionArray m_onCollideWithTarget = new GDActionArray(0);	// Executed when the rope approaches the target, or hits it.

		[SerializeField]
		GDActionArray m_onGrapplingCancelled = new GDActionArray(0);	// Executed when the grappling is cancelled.

		[SerializeField]
		string m_attachmentPointModelNode = string.Empty;

		public GDStateGrappling()
		{
		}

		public float	ReelInSpeed			{ get { return m_reelInSpeed; } }
		public GDActionArray	OnCollideWithTarget	{ get { return m_onCollideWithTarget; } }
		public GDActionArray	OnGrapplingCancelled	{ get { return m_onGrapplingCancelled; } }
		public float	CutoffLength		{ get { return m_cutoffLength; } }
		public float	IgnoreCollisionDuration	{ get { return m_ignoreCollisionDuration; } }
		public string	AttachmentPointModelNode	{ get { return m_attachmentPointModelNode; } }

		public override GDStateInstance CreateInstance(GDObject owner)
		{
			return new GDStateGrapplingInstance(this, owner);
		}
	}

	public class GDStateGrapplingInstance : GDStateInstance
	{
		/// <summary>
		/// In ReelIn the owner is pulled toward the target. In Recover the instance only counts
		/// down until deactivation.
		/// </summary>
		enum EState
		{
			ReelIn,
			Recover
		}

		GDStateGrappling m_grapplingState;
		/// <summary>
		/// Allowed rope length, which shrinks by ReelInSpeed per second while reeling in.
		/// </summary>
		float m_ropeLength;
		GDObject m_target;
		/// <summary>
		/// Owner speed at activation, restored when reeling ends by contact or cancellation.
		/// </summary>
		float m_initialSpeed;
		EState m_currentState;
		float m_recoverCountdownTimer;
		ModelNode m_attachmentPointModelNode;
		/// <summary>
		/// Rope end on the target, in the target's local space, so it follows the target as it
		/// moves and turns.
		/// </summary>
		Vector3 m_hitOffset;
		GDRopeFX m_ropeFX;

		public GDStateGrapplingInstance(GDState state, GDObject owner) : base(state, owner)
		{
			m_grapplingState = state as GDStateGrappling;
			// Resolved once by name. When it is null, the owner's centre is used as the rope start
			// everywhere.
			m_attachmentPointModelNode = m_owner.GetModelNode(m_grapplingState.AttachmentPointModelNode);

			// Keeps the first GDRopeFX among the FX components. It stays null when there is none,
			// and then every rope effect call is skipped.
			for (int i = m_owner.FXComponents.Length, j = 0; j < i; j++)
			{
				m_ropeFX = m_owner.FXComponents[j] as GDRopeFX;

				if (m_ropeFX != null)
				{
					break;
				}
			}
		}

		protected override void OnActivate(ref GDContext context)
		{
			base.OnActivate(ref context);

			// Without a target, deactivation is left to the first update, after activation has finished.
			if (context.CurrentTarget == null)
			{
				// Can't target anything
				m_target = null;
				m_currentState = EState.Recover;
				m_recoverCountdownTimer = -1.0f;
			}
			else
			{
				m_target = context.CurrentTarget;
				var attachmentPoint = m_attachmentPointModelNode != null ? m_attachmentPointModelNode.Transform.position : m_owner.CachedCentre;
				var targetPoint = m_target.CachedCentre;

				// Work out rope length and attachment point on target
				var ropeVector = targetPoint - attachmentPoint;
				var ropeLength = ropeVector.magnitude;

				var ray = new Ray(attachmentPoint, ropeVector / ropeLength);
				RaycastHit hit;
				var collider = m_target.PhysicsCollider;
				// The ray is cast only against the target's own collider, up to the distance
				// between the centres. On a hit, the rope ends on the collider surface instead of
				// at the centre.
				if (collider.Raycast(ray, out hit, ropeLength))
				{
					ropeLength = hit.distance;
					targetPoint = hit.point;
				}
				m_hitOffset = m_target.CachedInverseTransformPoint(targetPoint);

				// Initialise state
				m_ropeLength = ropeLength;
				m_initialSpeed = m_owner.GetVelocity().magnitude;
				m_currentState = EState.ReelIn;

				// Collisions stay ignored until OnDeactivate, which includes the Recover period
				// after contact.
				SetIgnoreCollisions(m_owner, m_target, true);

				if (m_ropeFX != null)
				{
					var endA = new GenericTransform(m_owner);
					var endB = new GenericTransform(m_target);
					endA.Position = attachmentPoint;
					endB.Position = targetPoint;
					m_ropeFX.SetEndpoints(endA, endB);
					m_ropeFX.Play();
				}
			}
		}

		protected override void OnRefresh(ref GDContext context)
		{
			base.OnRefresh(ref context);
		}

		protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
		{
			base.OnDeactivate(removeMode, ref context);

			// Reset physics
			if (m_target != null)
			{
				SetIgnoreCollisions(m_owner, m_target, false);
			}

			if (m_ropeFX != null)
			{
				m_ropeFX.Stop();
			}
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			if (m_currentState == EState.ReelIn && m_target != null && m_ropeFX != null)
			{
				var attachmentPoint = m_attachmentPointModelNode != null ? m_attachmentPointModelNode.Transform.position : m_owner.CachedCentre;
				var targetPoint = m_target.CachedTransformPoint(m_hitOffset);

				var endA = new GenericTransform(m_owner);
				var endB = new GenericTransform(m_target);
				endA.Position = attachmentPoint;
				endB.Position = targetPoint;
				m_ropeFX.SetEndpoints(endA, endB);
			}

			UpdatePhysics();
		}

		void CancelReelIn()
		{
			m_currentState = EState.Recover;
			// A zero timer is not below zero. The Recover branch therefore decrements it first and
			// deactivates on the following update.
			m_recoverCountdownTimer = 0;

			// Execute callback and reset velocity
			var context = m_owner.Context;
			context.CurrentTarget = m_target;
			m_grapplingState.OnGrapplingCancelled.Execute(ref context);
			m_owner.SetSpeed(m_initialSpeed, GDChangeSpeedMode.SetSpeedValue, true, ref context);

			if (m_ropeFX != null)
			{
				m_ropeFX.Stop();
			}
		}

		void CollideWithTarget()
		{
			m_currentState = EState.Recover;
			// Deactivation, and with it the restoring of collisions, waits IgnoreCollisionDuration
			// seconds.
			m_recoverCountdownTimer = m_grapplingState.IgnoreCollisionDuration;

			// Execute callback and reset velocity
			var context = m_owner.Context;
			context.CurrentTarget = m_target;
			m_grapplingState.OnCollideWithTarget.Execute(ref context);
			m_owner.SetSpeed(m_initialSpeed, GDChangeSpeedMode.SetSpeedValue, true, ref context);

			if (m_ropeFX != null)
			{
				m_ropeFX.Stop();
			}
		}

		protected void UpdatePhysics()
		{
			switch (m_currentState)
			{
				case EState.ReelIn:
				{
					if (m_target == null || !m_target.IsTargetableBy(m_owner))
					{
						// Lost target before ever getting there
						CancelReelIn();
					}
					else
					{
						var attachmentPoint = m_attachmentPointModelNode != null ? m_attachmentPointModelNode.Transform.position : m_owner.CachedCentre;
						var targetPoint = m_target.CachedTransformPoint(m_hitOffset);

						var heading = targetPoint - attachmentPoint;
						var currentRopeLength = heading.magnitude;
						// The allowed length shrinks every frame whether or not the owner moves.
						// For example, at 100 per second and 0.02 s frames it drops by 2.
						m_ropeLength -= m_grapplingState.ReelInSpeed * Time.deltaTime;

						// The target counts as reached when the owner is within CutoffLength, or
						// when the target is no longer ahead of the owner's forward direction, so
						// overshooting also counts.
						if (currentRopeLength <= m_grapplingState.CutoffLength || Vector3.Dot(m_owner.CachedForward, heading) <= 0)
						{
							CollideWithTarget();
						}
						else if (currentRopeLength > m_ropeLength)
						{
							var body = m_owner.GetRigidBody();
							if (body != null)
							{
								var direction = heading / currentRopeLength;
								var velocity = direction * m_grapplingState.ReelInSpeed;
								var targetVelocity = Vector3.Dot(direction, m_target.GetVelocity());
								// Only the part of the target's velocity that points away from the
								// owner along the rope is added, so the pull still closes in on a
								// retreating target. An approaching target adds nothing.
								if (targetVelocity > 0)
								{
									velocity += direction * targetVelocity;
								}
								body.velocity = velocity;
								body.rotation = Quaternion.LookRotation(direction);
							}
						}
					}
					break;
				}

				case EState.Recover:
				{
					// This is reached on the first update after activating without a target (timer
					// -1), one update after a cancel (timer 0), or IgnoreCollisionDuration after
					// contact.
					if (m_recoverCountdownTimer < 0)
					{
						var context = m_owner.Context;
						context.CurrentTarget = m_target;
						m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDConstants.DefaultRemoteAffectMode, ref context);
					}
					else
					{
						m_recoverCountdownTimer -= Time.deltaTime;
					}

					break;
				}

				default:
				{
					break;
				}
			}
		}

		public override void OnCollisionEnterLocal(Collision collision, ref GDContext context)
		{
			// Touching the target itself runs OnCollideWithTarget without changing stage. The
			// reel-in stage still ends only through the distance checks or a cancel.
			if (context.CurrentAggressor == m_target)
			{
				// Hit target
				var c = m_owner.Context;
				c.CurrentTarget = m_target;
				m_grapplingState.OnCollideWithTarget.Execute(ref c);
			}
			else if (m_currentState == EState.ReelIn && collision.contacts.Length > 0 && m_target != null)
			{
				// Test for collision anywhere on the rope.

				var attachmentPoint = m_attachmentPointModelNode != null ? m_attachmentPointModelNode.Transform.position : m_owner.CachedCentre;
				var targetPoint = m_target.CachedTransformPoint(m_hitOffset);

				var direction = Vector3.Normalize(targetPoint - attachmentPoint);

				// Cancel if the contact normal is similar but reversed (stops rope falling through floor).
				for (int i = collision.contacts.Length, j = 0; j < i; j++)
				{
					var contact = collision.contacts[j];

					// A dot product below -0.7 means the contact normal lies within about 45
					// degrees of the reverse rope direction.
					if (Vector3.Dot(contact.normal, direction) < -0.7f)
					{
						CancelReelIn();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Toggles every pairing of the two objects' colliders. Does nothing if either object is
		/// null.
		/// </summary>
		public void SetIgnoreCollisions(GDObject objA, GDObject objB, bool ignore)
		{
			if (objA != null && objB != null)
			{
				var collidersA = objA.Colliders;
				var collidersB = objB.Colliders;

				for (int i = collidersA.Length, j = 0; j < i; j++)
				{
					var collider = collidersA[j];

					for (int k = collidersB.Length, l = 0; l < k; l++)
					{
						var collider2 = collidersB[l];
						Physics.IgnoreCollision(collider, collider2, ignore);
					}
				}
			}
		}
	}
}
