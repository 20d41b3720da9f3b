/*
 * Asset settings for a homing locator with fixed speeds: optional targetting, start, minimum and
 * maximum speed, acceleration, one rotation speed in degrees per second, and a cruise height and
 * look-ahead distance used to keep clear of the ground. CreateInstance builds a
 * GDLocatorHomingFixedInstance, which copies these numbers once at Initialise.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorHoming
	// ----------------------------------------------------------------------------
	public class GDLocatorHoming : GDLocator
	{
		// ------------------------------------------------------------------------
		public GDTargetting Targetting { get { return m_targetting; } }
		public float StartSpeed { get { return m_startSpeed; } }
		public float MinSpeed { get { return m_minSpeed; } }
		public float MaxSpeed { get { return m_maxSpeed; } }
		public float Acceleration { get { return m_acceleration; } }
		public float RotationSpeed { get { return m_rotationSpeed; } }
		public float CruiseHeight { get { return m_cruiseHeight; } }
		public float CruiseLookForward { get { return m_cruiseLookForward; } }

		// ------------------------------------------------------------------------
		public override GDLocatorInstance CreateInstance() { return new GDLocatorHomingFixedInstance(this); }

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		[SerializeField] private GDTargetting m_targetting;
		[SerializeField] private float m_acceleration;
		[SerializeField] private float m_startSpeed = 10;
		/// <summary>
		/// Only the initial speed is clamped to this, and only when there is a parent; later ticks
		/// cap speed at the maximum but never raise it to this.
		/// </summary>
		[SerializeField] private float m_minSpeed = 50;
		[SerializeField] private float m_maxSpeed = 100;
		[SerializeField] private float m_rotationSpeed = 360;
		[SerializeField] private float m_cruiseHeight = 5;
		[SerializeField] private float m_cruiseLookForward = 10;
	}
}
