using System.Xml.XPath;
using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Projectile that follows a randomly curved Bezier segment for a rolled duration, then flies
	/// straight on for AdditionalLifetime.
	/// </summary>
	public class GDProjectileLogicSpline : GDProjectileLogic
	{
		protected GDProjectileLogicDataSpline m_data;
		protected RaycastHit[] m_raycastHit;
		protected Engine.BezierSegment m_segment;

		//================================================

		public GDProjectileLogicSpline(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileLogicDataBase data, IGDProjectileEventReceiver eventReceiver) : base(owner, gameplayData, data, eventReceiver)
		{
			m_data = data as GDProjectileLogicDataSpline;
			m_raycastHit = new RaycastHit[16];
			m_segment = new Engine.BezierSegment();
		}

		//================================================

		public override void OnDestroy()
		{

		}

		//================================================

		public override void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			m_position = startPosition;
			m_velocity = startVelocity;
			m_ignoreCollisionRemainingDistance = ignoreCollisionsDistance;

			// Read once because each read re-rolls the random value.
			float followDuration = m_data.FollowSplineDuration;
			m_lifetime = followDuration + m_data.AdditionalLifetime;
			m_initialLifetime = m_lifetime;

			Vector3 straightPoint = startPosition + startVelocity * followDuration;
			float handleScale = m_data.TargetDistanceToCentre;

			// Yaw offset in degrees around world up; the default 0 to 360 allows any sideways
			// bend.
			float angle = UnityEngine.Random.Range(m_data.MinAngle, m_data.MaxAngle);
			Quaternion rotation = Quaternion.Euler(0.0f, angle, 0.0f);

			Vector3 finalPoint = straightPoint + handleScale * (rotation * startDirection);
				
			float distance = Vector3.Magnitude(finalPoint - startPosition);
			m_segment.Start = startPosition;
			m_segment.StartHandle = startPosition + startDirection * handleScale;
			m_segment.End = finalPoint;
			// End handle is raised by the start-to-end distance, bending the curve upward as it
			// arrives.
			m_segment.EndHandle = finalPoint + Vector3.up * distance;

			m_state = EProjectileState.Alive;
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

					if (deltaTime > 0.0f)
					{
						m_lifetime -= deltaTime;

						Vector3 moveDelta;

						if (m_lifetime >= m_data.AdditionalLifetime)
						{
							// we are in the spline period.
							float t = 1.0f - (m_lifetime - m_data.AdditionalLifetime) / (m_initialLifetime - m_data.AdditionalLifetime);

							Vector3 newPosition = m_segment.GetPosition(t);
							moveDelta = newPosition - m_position;
							m_velocity = moveDelta / deltaTime;
						}
						else
						{
							// the spline bit is done, so just follow the current velocity vector.
							moveDelta = m_velocity * deltaTime;
						}

						// do the collision traces to see if we hit any colliders.
						float distance = moveDelta.magnitude;
						// A zero-length move gives a NaN direction; spline steps and nonzero
						// velocity avoid it.
						Vector3 direction = moveDelta / distance;
						int hitCount;

						if (m_radius > 0.0f)
						{
							hitCount = Physics.SphereCastNonAlloc(m_position, m_radius, direction, m_raycastHit, distance, m_gameplayData.CollideWith);
						}
						else
						{
							hitCount = Physics.RaycastNonAlloc(m_position, direction, m_raycastHit, distance, m_gameplayData.CollideWith);
						}

						GDObject hitObject = null;
						bool hitCritical = false;
						int lowestHitIndex = -1;

						if (hitCount > 0)
						{
							// Ignore distance 0 means every hit counts from the first frame.
							lowestHitIndex = m_raycastHit.GetClosestIndex(hitCount, m_owner, 0.0f, out hitObject, out hitCritical);
						}

						if (lowestHitIndex != -1)
						{
							Collider collider = m_raycastHit[lowestHitIndex].collider;
							Vector3 normal = m_raycastHit[lowestHitIndex].normal;
							Vector3 newPosition = m_raycastHit[lowestHitIndex].point;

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
						else if (m_lifetime <= 0.0f)
						{
							m_position = m_position + moveDelta;

							m_eventReceiver.OnProjectileExpired(this, m_position);

							m_state = EProjectileState.Dead;
						}
						else
						{
							m_position = m_position + moveDelta;
						}
					}
				}
				break;
			}
		}
	}
}
