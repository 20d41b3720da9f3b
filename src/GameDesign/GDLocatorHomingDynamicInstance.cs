/*
 * Steers toward a point ahead of the target instead of at it, and retunes the homing numbers from
 * the target's distance every physics tick. Initialise and FixedUpdate both call
 * UpdateTargetDirection, which stores a normalised aim direction and whether a target exists, and
 * then UpdateHomingValues, which fills the base class's speed, acceleration, turn and height
 * fields from the asset curves. The base FixedUpdate then reads the stored direction through the
 * overridden GetTargetDirection.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorHomingDynamicInstance
	// ----------------------------------------------------------------------------
	public partial class GDLocatorHomingDynamicInstance : GDLocatorHomingInstance
	{
		// ------------------------------------------------------------------------
		public GDLocatorHomingDynamicInstance(GDLocatorHomingDynamic locatorAsset)
		{
			m_locatorAsset = locatorAsset;
		}

		// ------------------------------------------------------------------------
		public override void Initialise(GDObject self)
		{
			base.Initialise(self);
			m_startSpeed = m_locatorAsset.StartSpeed;
			m_cruiseLookForward = m_locatorAsset.CruiseLookForward;

			float targetDistance;
			// Runs before the targetting instance below exists, so here the target can only come
			// from the object's context; it runs after base.Initialise so that m_transform holds
			// the object's position.
			UpdateTargetDirection(out targetDistance);
			UpdateHomingValues(targetDistance);
			// Runs after the curves set minimum and maximum speed, which the parent-velocity clamp
			// inside uses.
			InitialiseSpeedAndVelocity();

			if (m_locatorAsset.Targetting != null)
			{
				m_targetting = new GDTargettingInstance(m_locatorAsset.Targetting, null, m_self, m_self.Transform);
			}
		}

		// ------------------------------------------------------------------------
		public override bool FixedUpdate()
		{
			if (m_self != null && m_self.Status == GDObjectStatus.Active)
			{
				float targetDistance;
				UpdateTargetDirection(out targetDistance);
				// Refreshed before base.FixedUpdate so the turn this tick uses this tick's
				// direction and limits.
				UpdateHomingValues(targetDistance);
			}

			return base.FixedUpdate();
		}

		// ------------------------------------------------------------------------
		//
		// Protected Methods
		//
		// ------------------------------------------------------------------------
		protected override bool GetTargetDirection(out Vector3 targetDirection)
		{
			targetDirection = m_targetDirection;
			return m_hasValidTarget;
		}

		// ------------------------------------------------------------------------
		//
		// Private Methods
		//
		// ------------------------------------------------------------------------
		private void UpdateTargetDirection(out float distance)
		{
			m_hasValidTarget = false;
			m_targetDirection = default(Vector3);

			// Read only when GetTargetInfo returns true, by which point it has been overwritten.
			Vector3 targetVelocity = Vector3.one;
			Engine.GenericTransform targetTransform = new GenericTransform();
			m_hasValidTarget = GetTargetInfo(ref targetTransform, ref targetVelocity);

			// Without a target the distance stays at MaxDistance, which maps the curves to their
			// far end.
			distance = m_locatorAsset.MaxDistance;
			if (m_hasValidTarget)
			{
				Vector3 currentPosition = m_transform.Position;
				// Calculate where to intercept the target
				Vector3 interceptPosition = CalculateInterceptPosition(m_transform, m_velocity, targetTransform, targetVelocity);

				// Calculate distance between the target and the attached object
				Vector3 targetPosition = targetTransform.Position;
				// Heights are zeroed so the distance is horizontal only: self at (0,0,0) and
				// target at (3,50,4) give 5.
				targetPosition.y = 0;
				Vector3 localPosition = currentPosition;
				localPosition.y = 0;
				Vector3 distanceToTarget = targetPosition - localPosition;
				distance = distanceToTarget.magnitude;

				// Calculate the direction between the target position and the intercept position,
				// plus increase the height so that the locator will try to fly above the ground
				Vector3 deltaPosition = interceptPosition - currentPosition;
				// Example: an intercept 10 units ahead on x with cruise height 5 gives (10,5,0),
				// normalised to about (0.89,0.45,0).
				deltaPosition += Vector3.up * m_cruiseHeight;
				m_targetDirection = Vector3.Normalize(deltaPosition);
			}
		}

		// ------------------------------------------------------------------------
		/// <summary>
		/// The target is the targetting's once it exists, else the object's current target. With
		/// neither, false is returned and the arguments are left as they are.
		/// </summary>
		private bool GetTargetInfo(ref Engine.GenericTransform targetTransform, ref Vector3 targetVelocity)
		{
			GDObject target = m_targetting != null ? m_targetting.CurrentTarget : m_self.Context.CurrentTarget;
			if (target == null)
			{
				return false;
			}

			targetTransform = new Engine.GenericTransform(target);
			targetVelocity = target.GetVelocity();
			return true;
		}

		// ------------------------------------------------------------------------
		private void UpdateHomingValues(float distance)
		{
			// Clamped so that all distances past MaxDistance evaluate the curves at 0.
			float scaled = 1 - GenericUtils.Clamp(distance / m_locatorAsset.MaxDistance, 0f, 1f);
			m_minSpeed = m_locatorAsset.MinSpeed.Evaluate(scaled);
			m_maxSpeed = m_locatorAsset.MaxSpeed.Evaluate(scaled);
			m_acceleration = m_locatorAsset.Acceleration.Evaluate(scaled);
			m_horizontalRotationSpeed = m_locatorAsset.HorizontalRotationSpeed.Evaluate(scaled);
			m_verticalRotationSpeed = m_locatorAsset.VerticalRotationSpeed.Evaluate(scaled);
			m_cruiseHeight = m_locatorAsset.CruiseHeight.Evaluate(scaled);
		}

		// ------------------------------------------------------------------------
		private Vector3 CalculateInterceptPosition(Engine.GenericTransform currentTransform, Vector3 currentVelocity, Engine.GenericTransform targetTransform, Vector3 targetVelocity)
		{
			float seconds = 0f;
			Vector3 dist = currentTransform.Position - targetTransform.Position;
			float mag = dist.magnitude;
			seconds = mag / m_locatorAsset.TargetLookaheadRatio;

			Vector3 interceptPosition = targetTransform.Position;
			// Scale the targetVelocity by how much the target is facing the current homing object
			float facingTarget = Vector3.Dot(targetVelocity, targetTransform.Forward);
			Vector3 targetScaledVelocity = targetTransform.Forward * facingTarget;
			// Example: forward (0,0,1), velocity (4,0,6) and 0.5 s give an intercept (0,0,3) from
			// the target.
			interceptPosition += targetScaledVelocity * seconds;
			return interceptPosition;
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		private GDLocatorHomingDynamic m_locatorAsset;
		/// <summary>
		/// Returned by GetTargetDirection; false makes the base fly on without a target.
		/// </summary>
		private bool m_hasValidTarget;

		private Vector3 m_targetDirection = default(Vector3);
	}
}
