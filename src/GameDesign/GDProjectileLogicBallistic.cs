namespace GameDesign
{
	using UnityEngine;

	#region Ballistic
	/// <summary>
	/// Projectile moved manually each frame with optional gravity, sweeping a sphere or ray along
	/// each step to find the first hit.
	/// </summary>
	public class GDProjectileLogicBallistic : GDProjectileLogic
	{
		public GDProjectileLogicBallistic(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileLogicDataBase data, IGDProjectileEventReceiver eventReceiver) : base(owner, gameplayData, data, eventReceiver)
		{
			m_data = data as GDProjectileLogicDataBallistic;
			// Holds up to 16 hits per sweep; any extra hits in one step are not reported.
			m_raycastHit = new RaycastHit[16];
		}

		public override void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			base.Start(startPosition, startVelocity, startDirection, lifetime, ignoreCollisionsDistance);
			m_distanceTravelled = 0.0f;
		}

		public override void OnDestroy()
		{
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
				// A paused frame (zero delta) neither ages nor moves the projectile, and avoids
				// dividing by a zero travel distance.
				if(fDeltaTime > 0.0f)
				{
					m_lifetime -= fDeltaTime;
					// Gravity is applied before the step, so with gravity 10 and delta 0.1 the
					// vertical speed drops by 1 before moving.
					m_velocity -= Vector3.up * m_data.Gravity * fDeltaTime;

					Vector3 travelDelta = m_velocity * fDeltaTime;
					float travelDistance = travelDelta.magnitude;

					// If we're going to go beyond the range now, we want to do a collision test anyway to see if we should trigger a collision event.
					bool rangeExceeded = false;
					// Range caps the total distance flown; a step that would carry the projectile
					// past the remaining range is scaled to end exactly on it and then expires.
					float remainingRange = m_gameplayData.Range - m_distanceTravelled;
					if(travelDistance > remainingRange)
					{
						// Adjust travelDelta so that it lands on end of range.
						travelDelta *= remainingRange / travelDistance;

						travelDistance = remainingRange;
						rangeExceeded = true;
					}

					// Direction the projectile will be travelling.
					Vector3 travelDirection = travelDelta / travelDistance;

					// Begin collision test, start this far behind the projectile position in case of 'mover'
					Vector3 rayBackPadding = Vector3.zero;
					float rayBackPaddingDist = 0;
					// Only on the first step the sweep starts 2 units behind the spawn and is
					// lengthened by 2, so something overlapping the muzzle is still found.
					if(m_firstUpdate)
					{
						m_firstUpdate = false;
						rayBackPaddingDist = 2.0f;
						rayBackPadding = -travelDirection * rayBackPaddingDist;
					}

					// Always do a collision test so we can decide where to finish travel delta.
					int hitCount;
					if(m_radius > 0.0f)
					{
						hitCount = Physics.SphereCastNonAlloc(m_position + rayBackPadding, m_radius, travelDirection, m_raycastHit, travelDistance + rayBackPaddingDist, m_gameplayData.CollideWith);
					}
					else
					{
						hitCount = Physics.RaycastNonAlloc(m_position + rayBackPadding, travelDirection, m_raycastHit, travelDistance + rayBackPaddingDist, m_gameplayData.CollideWith);
					}

					// Sort out which closest collision we should resolve.
					GDObject hitTarget = null;
					bool directTargetHit = false;
					int hitIdx = -1;
					if(hitCount > 0)
					{
						// Picks the nearest valid hit, skipping the owner and hits within the
						// ignore-collision distance; -1 means nothing counts.
						hitIdx = m_raycastHit.GetClosestIndex(hitCount, m_owner, m_ignoreCollisionRemainingDistance, out hitTarget, out directTargetHit);
					}

					if(hitIdx != -1)
					{
						// Got a hit.
						Collider hitCollider = m_raycastHit[hitIdx].collider;
						Vector3 hitNormal = m_raycastHit[hitIdx].normal;

						// Fix hit position.
						Vector3 fudgedHit = m_raycastHit[hitIdx].point;
						// Zero is used as a marker for an invalid hit point, so a genuine hit
						// exactly at the world origin is also replaced.
						if(fudgedHit == Vector3.zero)
						{
							// It's odd but with some mesh colliders, raycast hit point returns as zero.
							fudgedHit = m_position;
						}
						// Offsetting by the radius along the normal puts the projectile's centre,
						// not its surface, at the reported position.
						if(m_raycastHit[hitIdx].distance > 0.0f)
						{
							// Fudged hit is the center of the hit sphere circle when we are doing an sphere cast.
							fudgedHit += m_radius * hitNormal;
						}
						else
						{
							// If our radius was so big that raycast thinks the hit point is behind us, set it back to the start of the raycast.
							fudgedHit = m_position;
						}

						m_position = fudgedHit;

						// Hit GDObjects that fail the filter are reported as non-target hits, as
						// are plain colliders.
						if(hitTarget != null && (m_gameplayData.TargetFilter == null || m_gameplayData.TargetFilter.TestObject(hitTarget, m_owner)))
						{
							m_eventReceiver.OnProjectileHitTarget(this, hitTarget, fudgedHit, hitNormal, directTargetHit);
						}
						else
						{
							m_eventReceiver.OnProjectileHitNonTarget(this, hitCollider, fudgedHit, hitNormal);
						}

						// The push applies whether or not the hit object passed the target filter.
						if(hitTarget != null)
						{
							AddForceToPhysicalObject(hitTarget);
						}
						m_state = EProjectileState.Dead;
					}
					else if(m_lifetime <= 0.0f || rangeExceeded)
					{
						m_position += travelDelta;

						m_eventReceiver.OnProjectileExpired(this, m_position);

						// Expired.
						m_state = EProjectileState.Dead;
					}
					else
					{
						m_position += travelDelta;
						m_distanceTravelled += travelDistance;
					}
				}
				break;
			}
		}

		protected GDProjectileLogicDataBallistic m_data;

		// Used only to avoid creating Raycast hits array all the time.
		protected RaycastHit[] m_raycastHit;

		// Total distance flown so far, checked against the range.
		private float m_distanceTravelled;
	}
	#endregion
}
