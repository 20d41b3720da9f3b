/*
 * Moves a snapshot of the object's transform straight along its forward axis at the asset's
 * constant speed on each active physics tick. Initialise and Reset both retake the snapshot from
 * the object, so Reset returns it to the object's current placement; the rotation never changes.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorMoveStraightForwardInstance
	// ----------------------------------------------------------------------------
	public class GDLocatorMoveStraightForwardInstance : GDLocatorInstance
	{
		// ------------------------------------------------------------------------
		public GDLocatorMoveStraightForwardInstance(GDLocatorMoveStraightForward locatorAsset)
		{
			m_locatorAsset = locatorAsset;
		}

		// ------------------------------------------------------------------------
		public override void Initialise(GDObject self)
		{
			base.Initialise(self);
			m_transform = new Engine.GenericTransform(m_self);
		}

		// ------------------------------------------------------------------------
		public override void Reset()
		{
			m_transform = new Engine.GenericTransform(m_self);
		}

		// ------------------------------------------------------------------------
		public override bool FixedUpdate()
		{
			if (m_self.Status == GDObjectStatus.Active)
			{
				// Example: speed 100 and a 0.02 s tick move 2 units per tick.
				m_transform.Position = m_transform.Position + m_transform.Forward * m_locatorAsset.Speed * Time.fixedDeltaTime;
				// Returns true only on ticks that moved, signalling that the transform needs
				// recalculating.
				return true;
			}

			return false;
		}

		// ------------------------------------------------------------------------
		public override GenericTransform GetTransform(ref GDContext context, out bool isTransformValid)
		{
			isTransformValid = true;
			return m_transform;
		}

		// ------------------------------------------------------------------------
		public override Vector3 GetVelocity(ref GDContext context, out bool isVelocityValid)
		{
			isVelocityValid = true;
			// Reported even while inactive and not moving, as forward times speed.
			return m_transform.Forward * m_locatorAsset.Speed;
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		private GDLocatorMoveStraightForward m_locatorAsset;
		private Engine.GenericTransform m_transform;
	}
}
