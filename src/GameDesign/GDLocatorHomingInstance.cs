/*
 * Flies an object forward at a speed that grows by acceleration up to a maximum, turning toward a
 * target by a limited number of degrees per physics tick. Subclasses fill the protected speed,
 * turn and height fields in Initialise and then call InitialiseSpeedAndVelocity. Update refreshes
 * the optional targetting each frame; FixedUpdate asks GetTargetDirection for an aim, then turns,
 * accelerates and moves the stored transform, which GetTransform and GetVelocity return. Without a
 * target it raycasts ahead and down, and climbs over ground it would hit.
 */
using Engine;
using NetworkUtils;
using System;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorHomingInstance
	// ----------------------------------------------------------------------------
	public class GDLocatorHomingInstance : GDLocatorInstance
	{
		// ------------------------------------------------------------------------
		public GDLocatorHomingInstance()
		{
		}

		// ------------------------------------------------------------------------
		//
		// Realistically, a constructor should be used to initialise the locator instance and not
		// the Initialise member function. However, due to its dependancy on the member process (and therefore
		// the player too) there isn't an easy way to convert GDLocatorHomingInstance to a constructor model.
		//
		// Since this is the case, it's very easy to forget to call base.Initialise() in this Initialise method
		// if a child class inherits from this one.
		//
		public override void Initialise(GDObject self)
		{
			base.Initialise(self);
			m_transform.CopyFrom(m_self.Transform);
			// Room for four hits; RaycastNonAlloc in FixedUpdate records at most that many.
			m_raycastHit = new RaycastHit[4];
		}

		// ------------------------------------------------------------------------
		public override GDContext GetLocatorContext()
		{
			GDContext context = base.GetLocatorContext();
			if (m_targetting != null)
			{
				// The targetting's target replaces the context's, even when it is null.
				context.CurrentTarget = m_targetting.CurrentTarget;
			}

			return context;
		}

		// ------------------------------------------------------------------------
		public override void Reset()
		{
			m_transform.CopyFrom(m_self.Transform);

			if (m_self.Context.Parent != null)
			{
				m_velocity = m_self.Context.Parent.GetVelocity();
				// Example: a parent moving at 30 with start 10, minimum 50 and maximum 100 gives
				// 50. The velocity keeps the parent's direction until FixedUpdate points it along
				// forward.
				m_speed = Mathf.Clamp(m_velocity.magnitude + m_startSpeed, m_minSpeed, m_maxSpeed);
			}
			else
			{
				m_velocity = m_transform.Forward * m_startSpeed;
				// Without a parent, the start speed is not clamped to the minimum.
				m_speed = m_startSpeed;
			}
		}

		public override bool Update()
		{
			if (m_self.Status == GDObjectStatus.Active && m_targetting != null)
			{
				m_targetting.Update();
				// Passes the current speed to CalculateTarget; the method always returns false, so
				// no per-frame transform recalculation is requested.
				m_targetting.CalculateTarget(m_velocity.magnitude);
				m_targetting.UpdateDirections(0);
			}

			return false;
		}

		public override bool FixedUpdate()
		{
			if (m_self.Status == GDObjectStatus.Active)
			{
				Vector3 desiredDirection;
				bool hasTarget = GetTargetDirection(out desiredDirection);
				if (hasTarget)
				{
					float horizontalAngle = GetHorizontalAngle(ref desiredDirection);
					float verticalAngle = GetVerticalAngle(ref desiredDirection);
					// Roll is always zero; pitch is negated because a positive Unity x rotation
					// tilts forward downward.
					m_transform.Rotation = Quaternion.Euler(new Vector3(-verticalAngle, horizontalAngle, 0));
				}
				else
				{
					var currentPos = m_transform.Position;
					var intendedPos = m_transform.Position + m_transform.Forward * m_cruiseLookForward;
					// Aims at a point CruiseLookForward ahead and twice the cruise height below: a
					// level forward with look-ahead 10 and height 5 gives a ray of length about
					// 14.1.
					var direction = intendedPos - Vector3.up * m_cruiseHeight * 2 - currentPos;
					var directionMag = direction.magnitude;
					var directionNorm = direction / directionMag;
					// Layer mask 1 limits the ray to layer 0.
					var rayNumResults = Physics.RaycastNonAlloc(currentPos, directionNorm, m_raycastHit, directionMag, 1);
					if (rayNumResults > 0)
					{
						var index = m_raycastHit.GetClosestIndex(rayNumResults);
						// Only hits whose normal is within about 45.6 degrees of straight up
						// count; for steeper faces the heading is left unchanged.
						if (m_raycastHit[index].normal.y > 0.7)
						{
							var hitPoint = m_raycastHit[index].point;
							// Aims at the cruise height above the hit so the object pulls up over
							// the ground.
							var safePoint = hitPoint + Vector3.up * m_cruiseHeight;
							desiredDirection = Vector3.Normalize(safePoint - currentPos);
							float horizontalAngle = GetHorizontalAngle(ref desiredDirection);
							float verticalAngle = GetVerticalAngle(ref desiredDirection);
							m_transform.Rotation = Quaternion.Euler(-verticalAngle, horizontalAngle, 0);
						}
					}
				}

				// Speed is capped at the maximum only, and a speed below the minimum is not
				// raised; acceleration 20 with a 0.02 s tick adds 0.4 per tick.
				m_speed = Math.Min(m_speed + m_acceleration * Time.fixedDeltaTime, m_maxSpeed);
				m_velocity = m_transform.Forward * m_speed;
				m_transform.Position += m_velocity * Time.fixedDeltaTime;
			}

			// Returns true even when inactive.
			return true;
		}

		// ------------------------------------------------------------------------
		public override Engine.GenericTransform GetTransform(ref GDContext context, out bool isTransformValid)
		{
			isTransformValid = true;
			return m_transform;
		}

		// ------------------------------------------------------------------------
		public override Vector3 GetVelocity(ref GDContext context, out bool isVelocityValid)
		{
			isVelocityValid = true;
			return m_velocity;
		}

		// ------------------------------------------------------------------------
		//
		// Protected Methods
		//
		// ------------------------------------------------------------------------
		protected void InitialiseSpeedAndVelocity()
		{
			if (m_self.Context.Parent != null)
			{
				m_velocity = m_self.Context.Parent.GetVelocity();
				m_speed = Mathf.Clamp(m_velocity.magnitude + m_startSpeed, m_minSpeed, m_maxSpeed);
			}
			else
			{
				m_velocity = m_transform.Forward * m_startSpeed;
				m_speed = m_startSpeed;
			}
		}

		// ------------------------------------------------------------------------
		protected virtual bool GetTargetDirection(out Vector3 targetDirection)
		{
			bool hasTarget = false;
			targetDirection = default(Vector3);
			if (m_targetting != null)
			{
				hasTarget = m_targetting.GetTargetDirection(out targetDirection);
			}
			else if (m_self.Context.CurrentTarget != null)
			{
				// Direct the object towards its CurrentTarget
				Vector3 attachedPos = m_transform.Position;
				Vector3 targetPos = m_self.Context.CurrentTarget.CachedCentre;
				Vector3 interceptPos = default(Vector3);
				// Passes zero as this object's velocity and m_speed as its speed; when it returns
				// false, the aim stays on the target's centre.
				if (VectorUtils.CalculateInterceptionPoint(targetPos, m_self.Context.CurrentTarget.GetVelocity(), attachedPos, Vector3.zero,
					m_speed, out interceptPos))
				{
					targetPos = interceptPos;
				}

				targetDirection = Vector3.Normalize(targetPos - attachedPos);
				hasTarget = true;
			}

			return hasTarget;
		}

		// ------------------------------------------------------------------------
		protected virtual float GetHorizontalAngle(ref Vector3 desiredDirection)
		{
			float desiredAngle = VectorUtils.AngleOfVectorInZXPlane(desiredDirection);

			Vector3 currentDirection = m_transform.Forward;
			float currentAngle = VectorUtils.AngleOfVectorInZXPlane(currentDirection);
			// The desired angle is put relative to the current one with CenterAround (period 360),
			// then clamped to at most rotation speed times tick length either way: 360 degrees per
			// second at 0.02 s allows 7.2 degrees.
			float centerAngle = desiredAngle.CenterAround(currentAngle, 360);
			float horizontalAmount = m_horizontalRotationSpeed * Time.fixedDeltaTime;
			return Mathf.Clamp(centerAngle, currentAngle - horizontalAmount, currentAngle + horizontalAmount);
		}

		// ------------------------------------------------------------------------
		protected virtual float GetVerticalAngle(ref Vector3 desiredDirection)
		{
			Vector3 currentDirection = m_transform.Forward;
			float currentXzPlane = Mathf.Sqrt(currentDirection.x * currentDirection.x + currentDirection.z * currentDirection.z);
			// Pitch comes from the horizontal length: direction (0.89,0.45,0) gives about 26.6
			// degrees.
			float currentAngle = Mathf.Rad2Deg * Mathf.Atan2(currentDirection.y, currentXzPlane);

			float desiredXzPlane = Mathf.Sqrt(desiredDirection.x * desiredDirection.x + desiredDirection.z * desiredDirection.z);
			float desiredAngle = Mathf.Rad2Deg * Mathf.Atan2(desiredDirection.y, desiredXzPlane);

			float centerAngle = desiredAngle.CenterAround(currentAngle, 360);
			float verticalAmount = m_verticalRotationSpeed * Time.fixedDeltaTime;
			return Mathf.Clamp(centerAngle, currentAngle - verticalAmount, currentAngle + verticalAmount);
		}

		// ------------------------------------------------------------------------
		public override void DebugDraw()
		{
			if (m_targetting != null)
			{
				m_targetting.DebugDraw();
			}
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		protected GDTargettingInstance m_targetting;
		/// <summary>
		/// Reused every tick, so the ground check allocates nothing.
		/// </summary>
		protected RaycastHit[] m_raycastHit;

		protected Engine.GenericTransform m_transform = Engine.GenericTransform.Identity;
		protected Vector3 m_velocity = Vector3.zero;
		/// <summary>
		/// Scalar speed along forward; m_velocity is rebuilt from it each active tick.
		/// </summary>
		protected float m_speed;
		protected float m_startSpeed;
		protected float m_minSpeed;
		protected float m_maxSpeed;
		protected float m_acceleration;
		protected float m_horizontalRotationSpeed;
		protected float m_verticalRotationSpeed;
		protected float m_cruiseHeight;
		protected float m_cruiseLookForward;
	}
}
