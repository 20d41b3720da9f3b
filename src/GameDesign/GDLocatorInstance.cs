/*
 * Base for every per-object locator runtime: subclasses must answer GetTransform and GetVelocity,
 * each with a validity flag, and may override the remaining hooks, which do nothing here.
 * Initialise stores the owning object in m_self, which derived methods read afterwards, so
 * overrides have to call base.Initialise before touching it. GetLocatorContext returns that
 * object's context, and the homing subclass replaces the current target there.
 */
using NetworkUtils;
using UnityEngine;

namespace GameDesign
{
	// ----------------------------------------------------------------------------
	// GDLocatorInstance
	// ----------------------------------------------------------------------------
	public abstract class GDLocatorInstance
	{
		// ------------------------------------------------------------------------
		public abstract Engine.GenericTransform GetTransform(ref GDContext context, out bool isTransformValid);
		/// <summary>
		/// The implementations shown return default or zero values together with a false flag, so
		/// callers should use the result only when the flag is true.
		/// </summary>
		public abstract Vector3 GetVelocity(ref GDContext context, out bool isVelocityValid);

		// ------------------------------------------------------------------------
		public virtual void Initialise(GDObject self)
		{
			// Every other method here that reads m_self needs this to have run first.
			m_self = self;
		}

		// ------------------------------------------------------------------------
		public virtual void Reset()
		{
		}

		// ------------------------------------------------------------------------
		public virtual void OnOwnerDestroyed()
		{
		}

		// ------------------------------------------------------------------------
		// Description:
		//   Called every frame.
		// Returns:
		//   Returns true if the locator's transform requires to be recalculated.
		//
		public virtual bool Update()
		{
			return false;
		}

		// ------------------------------------------------------------------------
		// Description:
		//   Called every physics tick.
		// Returns:
		//   Returns true if the locator's transform requires to be recalculated.
		//
		public virtual bool FixedUpdate()
		{
			return false;
		}

		// ------------------------------------------------------------------------
		public virtual void OnNetworkSerialize(Writer writer)
		{
		}

		// ------------------------------------------------------------------------
		public virtual void OnNetworkDeserialize(Reader reader)
		{
		}

		// ------------------------------------------------------------------------
		public virtual void OnCollisionEnterLocal(GDObject obj, Collision collision)
		{
		}

		// ------------------------------------------------------------------------
		public virtual void OnCollisionStayLocal(GDObject obj, Collision collision)
		{
		}

		// ------------------------------------------------------------------------
		public virtual void OnCollisionExitLocal(GDObject obj, Collision collision)
		{
		}

		// ------------------------------------------------------------------------
		public virtual void ApplyExclusionVelocity(Vector3 velocity)
		{
		}

		// ------------------------------------------------------------------------
		public virtual GDContext GetLocatorContext()
		{
			// Overrides can adjust the returned context; the homing locator substitutes its
			// targetting's target.
			return m_self.Context;
		}

		// ------------------------------------------------------------------------
		public virtual void DebugDraw()
		{
		}

		// ------------------------------------------------------------------------
		//
		// Member Data
		//
		// ------------------------------------------------------------------------
		protected GDObject m_self;
	}
}
