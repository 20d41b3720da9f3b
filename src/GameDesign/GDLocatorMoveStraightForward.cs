using Engine;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorMoveStraightForward
	// ----------------------------------------------------------------------------
	public class GDLocatorMoveStraightForward : GDLocator
	{
		// ------------------------------------------------------------------------
		public float Speed { get { return m_speed; } }

		// ------------------------------------------------------------------------
		public override GDLocatorInstance CreateInstance() { return new GDLocatorMoveStraightForwardInstance(this); }

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		[SerializeField] private float m_speed = 100f;
	}
}
