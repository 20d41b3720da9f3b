using System;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Projectile that hovers at a fixed altitude over terrain, snapping down to ground under it
	/// and dying against walls or steep slopes.
	/// </summary>
	public class GDProjectileLogicGrounded : GDProjectileLogic
	{
		protected GDProjectileLogicDataGrounded m_data;
		protected RaycastHit[] m_raycastHit;
		protected float m_minNormalUp;
		// Total distance flown so far, checked against the range.
		private float m_distanceTravelled;

		//================================================

		public GDProjectileLogicGrounded(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileLogicDataBase data, IGDProjectileEventReceiver eventReceiver) : base(owner, gameplayData, data, eventReceiver)
		{
			m_data = data as GDProjectileLogicDataGrounded;
			m_raycastHit = new RaycastHit[16];
			// Ground under the projectile counts as followable only while its normal's y exceeds
			// this cosine.
			m_minNormalUp = Mathf.Cos(m_data.ThresholdCollisionAngle * Mathf.Deg2Rad);
		}

		//================================================

		public override void OnDestroy()
		{

		}

		//================================================

		public override void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			base.Start(startPosition, startVelocity, startDirection, lifetime, ignoreCollisionsDistance);
			m_distanceTravelled = 0.0f;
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

					// A zero delta time (paused) is skipped entirely, also avoiding a divide by
					// zero when velocity is rebuilt from moveDelta.
					if (deltaTime > 0.0f)
					{
						m_lifetime -= deltaTime;

						m_velocity += Vector3.down * m_data.Gravity * deltaTime;

						if (m_velocity.y > m_data.UpVelocityLimit)
						{
							m_velocity.y = m_data.UpVelocityLimit;
						}

						int hitCount, lowestHitIndex;

						// calculate the up velocity based off the terrain followed height.
						Vector3 moveDelta = (m_velocity * deltaTime) + 0.5f * m_data.Gravity * deltaTime * deltaTime * Vector3.down;

						const int terrainLayerMask = (1 << 0);
						// Probes from the predicted position down by Altitude, so ground is only
						// followed when within that height.
						hitCount = Physics.RaycastNonAlloc(m_position + moveDelta, -Vector3.up, m_raycastHit, m_data.Altitude, terrainLayerMask);

						if (hitCount > 0)
						{
							lowestHitIndex = m_raycastHit.GetClosestIndex(hitCount);

							if (m_raycastHit[lowestHitIndex].normal.y > m_minNormalUp)
							{
								Vector3 adjustedPosition = m_raycastHit[lowestHitIndex].point + Vector3.up * m_data.Altitude;
								moveDelta = adjustedPosition - m_position;
								// Velocity is rebuilt from the snapped move so the next frame
								// continues along the terrain.
								m_velocity = moveDelta / deltaTime;
							}
						}

						// do the collision traces to see if we hit any colliders.
						// adjust the distance and direction to allow for aiming at the ground when it's near-ish.
						float distance = moveDelta.magnitude;
						bool didExpire = false;

						// A move past the remaining range is cut to end on it and marks the
						// projectile to expire this frame.
						float remainingRange = m_gameplayData.Range - m_distanceTravelled;
						if (distance > remainingRange)
						{
							moveDelta *= remainingRange / distance;
							distance = remainingRange;
							didExpire = true;
						}

						Vector3 direction = moveDelta / distance;
						Vector3 hitOffset = Vector3.zero;
						float extraRemainingDistance = 0.0f;
						const float hitOffsetMagnitude = 2.0f;

						// On the first update the traces start 2 units behind the spawn point so a
						// wall the projectile spawned in is still detected.
						if (m_firstUpdate)
						{
							m_firstUpdate = false;
							extraRemainingDistance = hitOffsetMagnitude;
							hitOffset = -direction * extraRemainingDistance;
						}

						hitCount = Physics.RaycastNonAlloc(m_position + hitOffset, direction, m_raycastHit, distance + extraRemainingDistance, terrainLayerMask, QueryTriggerInteraction.Ignore);

						// if we hit a wall, or non flat terrain the projectile should expire.
						for (int i = 0; i < hitCount; ++i)
						{
							// Normal y of 0.7 or less (steeper than about 45 degrees) counts as a
							// wall and kills the projectile.
							if (m_raycastHit[i].normal.y <= 0.7f)
							{
								m_eventReceiver.OnProjectileHitNonTarget(this, m_raycastHit[i].collider, m_raycastHit[i].point, m_raycastHit[i].normal);
								m_state = EProjectileState.Dead;
								break;
							}
						}

						if (m_state == EProjectileState.Alive)
						{
							// Layer 0 is excluded here because terrain was already handled by the
							// trace above.
							LayerMask filterMask = m_gameplayData.CollideWith & ~(1 << 0);
							if (m_radius > 0.0f)
							{
								// do a capsule cast for the radius rather the mere raycast.
								hitCount = Physics.SphereCastNonAlloc(m_position + hitOffset, m_radius, direction, m_raycastHit, distance + extraRemainingDistance, filterMask);
							}
							else
							{
								hitCount = Physics.RaycastNonAlloc(m_position + hitOffset, direction, m_raycastHit, distance + extraRemainingDistance, filterMask);
							}

							GDObject hitObject = null;
							bool hitCritical = false;

							lowestHitIndex = -1;

							if (hitCount > 0)
							{
								lowestHitIndex = m_raycastHit.GetClosestIndex(hitCount, m_minNormalUp, m_owner, m_ignoreCollisionRemainingDistance, out hitObject, out hitCritical);
							}

							if (lowestHitIndex != -1)
							{
								Collider collider = m_raycastHit[lowestHitIndex].collider;
								Vector3 normal = m_raycastHit[lowestHitIndex].normal;
								Vector3 newPosition = m_raycastHit[lowestHitIndex].point;

								// if the point is the zero vector something funky has happened (possibly the check for a point inside a collider following a raycast) so use the projectile position instead.
								if (newPosition == Vector3.zero)
								{
									newPosition = m_position;
								}

								// if we hit a collider at a distance greater than zero also take into account the radius of the thing.
								if (m_raycastHit[lowestHitIndex].distance > 0.0f)
								{
									newPosition += m_radius * normal;
								}
								// else we started inside a collider, so don't use the point of collision
								else
								{
									newPosition = m_position;
								}

								m_position = newPosition;

								if (hitObject != null)
								{
									AddForceToPhysicalObject(hitObject);
								}

								// if the hit object is not the target object then fall through to the hit non target case.
								if (hitObject != null && (m_gameplayData.TargetFilter == null || m_gameplayData.TargetFilter.TestObject(hitObject, m_owner)))
								{
									m_eventReceiver.OnProjectileHitTarget(this, hitObject, newPosition, normal, hitCritical);
								}
								else
								{
									// at this point either the object didn't exist or it was some valid exciting type of object.
									m_eventReceiver.OnProjectileHitNonTarget(this, collider, newPosition, normal);
								}

								m_state = EProjectileState.Dead;
							}
							else if (m_lifetime <= 0.0f || didExpire)
							{
								m_position = m_position + moveDelta;

								m_eventReceiver.OnProjectileExpired(this, m_position);

								m_state = EProjectileState.Dead;
							}
							else
							{
								m_position = m_position + moveDelta;
								m_distanceTravelled += distance;
							}
						}
					}
				}
				break;
			}
		}

		//================================================

		public override void Reset()
		{
			m_state = EProjectileState.Dead;
		}
	}
}
