/*
 * Asset settings for a homing locator whose speeds, acceleration, turn rates and cruise height are
 * curves rather than constants. Each physics tick the instance measures horizontal distance to the
 * target, maps it to 0 at MaxDistance or beyond and to 1 at zero distance, and evaluates every
 * curve at that value. CreateInstance builds a GDLocatorHomingDynamicInstance.
 */
using Engine;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorHomingDynamic
	// ----------------------------------------------------------------------------
	public class GDLocatorHomingDynamic : GDLocator
	{
		// ------------------------------------------------------------------------
		public GDTargetting Targetting { get { return m_targetting; } }
		public float StartSpeed { get { return m_startSpeed; } }
		public float MaxDistance { get { return m_maxDistance; } }
		public AnimationCurve MinSpeed { get { return m_minSpeed; } }
		public AnimationCurve MaxSpeed { get { return m_maxSpeed; } }
		public AnimationCurve Acceleration { get { return m_acceleration; } }
		public AnimationCurve HorizontalRotationSpeed { get { return m_horizontalRotationSpeed; } }
		public AnimationCurve VerticalRotationSpeed { get { return m_verticalRotationSpeed; } }
		public AnimationCurve CruiseHeight { get { return m_cruiseHeight; } }
		public float CruiseLookForward { get { return m_cruiseLookForward; } }
		public float TargetLookaheadRatio { get { return m_targetLookaheadRatio; } }

		// ------------------------------------------------------------------------
		public override GDLocatorInstance CreateInstance() { return new GDLocatorHomingDynamicInstance(this); }

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		[SerializeField] private GDTargetting m_targetting;
		[SerializeField] private float m_startSpeed = 10;
		/// <summary>
		/// Example: with 10, a target 2.5 units away horizontally evaluates the curves at 0.75,
		/// while anything 10 or more away, or no target, evaluates them at 0.
		/// </summary>
		[SerializeField] private float m_maxDistance = 10;		// Max distance to start adjusting home values based on distance from target
		[SerializeField] private AnimationCurve m_minSpeed;
		[SerializeField] private AnimationCurve m_maxSpeed;
		[SerializeField] private AnimationCurve m_acceleration;
		[FormerlySerializedAs("m_rotationSpeed")]
		[SerializeField] private AnimationCurve m_horizontalRotationSpeed;
		[SerializeField] private AnimationCurve m_verticalRotationSpeed;
		[SerializeField] private AnimationCurve m_cruiseHeight;
		[SerializeField] private float m_cruiseLookForward = 10;
		[Tooltip("How many seconds to look ahead of the target per unity distance")]
		[SerializeField] private float m_targetLookaheadRatio = 100f;
	}
}
