/*
 * Abstract base for a projectile's visual side. It receives the events the logic raises (bounce,
 * hit, non-target hit, expiry, return start and return end) through IGDProjectileEventReceiver,
 * with empty defaults so a subclass overrides only the ones it shows. Subclasses implement Start,
 * Update and OnDestroy, each given the GDProjectileLogic whose state they draw. They keep their
 * own EProjectileState in m_state, exposed read-only through State.
 */
using UnityEngine;
using System.Xml.XPath;

namespace GameDesign
{
	public abstract class GDProjectileRender : IGDProjectileEventReceiver
	{
		/// <summary>
		/// Set only by subclasses; the base class never changes it.
		/// </summary>
		protected EProjectileState m_state;

		public EProjectileState State { get { return m_state; } }

		//================================================

		public GDProjectileRender(GDProjectileGameplayData gameplayData, GDProjectileRenderDataBase data)
		{
		
		}

		//================================================

		public abstract void OnDestroy();
		
		//================================================

		public abstract void Start(GDProjectileLogic projectileLogic);
		
		//================================================
		
		public abstract void Update(GDProjectileLogic projectileLogic);
		
		//================================================

		public virtual void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{

		}

		//================================================

		public virtual void OnProjectileHitTarget(GDProjectileLogic projectileLogic, GDObject obj, Vector3 impactPosition, Vector3 hitNormal, bool critical)
		{

		}

		//================================================

		public virtual void OnProjectileHitNonTarget(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{

		}

		//================================================

		public virtual void OnProjectileExpired(GDProjectileLogic projectileLogic, Vector3 position)
		{

		}

		//================================================

		public virtual void OnProjectileStartsReturning(GDProjectileLogic projectileLogic, Vector3 position)
		{
			
		}

		//================================================

		public virtual void OnProjectileReturned(GDProjectileLogic projectileLogic, Vector3 position)
		{
			
		}
	}
}
