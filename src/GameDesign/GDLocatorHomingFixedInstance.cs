/*
 * Homing locator whose numbers stay as the asset set them: Initialise copies them into the base
 * class's fields once, using the single rotation speed for both horizontal and vertical turns, and
 * the base class does all the movement.
 */
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorHomingFixedInstance
	// ----------------------------------------------------------------------------
	public class GDLocatorHomingFixedInstance : GDLocatorHomingInstance
	{
		// ------------------------------------------------------------------------
		public GDLocatorHomingFixedInstance(GDLocatorHoming locatorAsset)
		{
			m_locatorAsset = locatorAsset;
		}

		// ------------------------------------------------------------------------
		public override void Initialise(GDObject self)
		{
			base.Initialise(self);
			m_startSpeed = m_locatorAsset.StartSpeed;
			m_minSpeed = m_locatorAsset.MinSpeed;
			m_maxSpeed = m_locatorAsset.MaxSpeed;
			m_acceleration = m_locatorAsset.Acceleration;
			m_horizontalRotationSpeed = m_locatorAsset.RotationSpeed;
			m_verticalRotationSpeed = m_locatorAsset.RotationSpeed;
			m_cruiseHeight = m_locatorAsset.CruiseHeight;
			m_cruiseLookForward = m_locatorAsset.CruiseLookForward;

			// Runs after minimum and maximum speed are copied, since the parent-velocity clamp
			// reads them.
			InitialiseSpeedAndVelocity();

			if (m_locatorAsset.Targetting != null)
			{
				// Created only when the asset has targetting; otherwise the base steers at the
				// context's current target.
				m_targetting = new GDTargettingInstance(m_locatorAsset.Targetting, null, m_self, m_self.Transform);
			}
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		private GDLocatorHoming m_locatorAsset;
	}
}
