/*
 * Builds one projectile from its design data and runs it from launch to end. A logic object moves
 * it, and any number of render objects plus one FX object show it. The logic gets this object as
 * its event receiver, so each bounce, hit, expiry and return event passes in turn to every render,
 * then the FX, then the receiver given to the constructor. Start must run before Update and
 * LateUpdate. Update advances the logic, and LateUpdate updates the visuals and moves the state
 * from Alive to Dying to Dead once the logic has stopped and every visual reports Dead.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDProjectile : IGDProjectileEventReceiver
	{
		private GDProjectileLogic m_logic;
		private GDProjectileRender[] m_renders;
		private GDProjectileFX m_FX;

		/// <summary>
		/// The projectile's own lifecycle state, set only by Start, LateUpdate and Reset. It trails
		/// the logic's state, which LateUpdate watches to decide when to wind down.
		/// </summary>
		private EProjectileState m_state;
		/// <summary>
		/// Outside listener, told of each event only after the renders and FX have handled it.
		/// </summary>
		private IGDProjectileEventReceiver m_eventReceiver;

		public GDProjectile(GDObject owner, GDProjectileGameplayData gameplayData, GDProjectileData data, IGDProjectileEventReceiver eventReceiver)
		{
			m_eventReceiver = eventReceiver;

			// The logic is built first, but the renders and FX only receive it later, in Start.
			m_logic = data.ProjectileLogic.CreateProjectileLogic(owner, gameplayData, this);

			// One render per entry in the design data. An empty array gives a projectile with no
			// renders, and every loop below still works.
			int length = data.ProjectileRenders.Length;
			m_renders = new GDProjectileRender[length];
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt] = data.ProjectileRenders[iIt].CreateProjectileRender(gameplayData);
			}

			m_FX = data.ProjectileFX.CreateProjectileFX(gameplayData);
		}

		public EProjectileState State
		{
			get { return m_state; }
		}

		public GDProjectileRender[] Renders
		{
			get { return m_renders; }
		}

		/// <summary>
		/// Tears down in the reverse of construction order: FX, then renders, then logic.
		/// </summary>
		public void OnDestroy()
		{
			if(m_FX != null)
			{
				m_FX.OnDestroy();
			}

			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnDestroy();
			}

			if(m_logic != null)
			{
				m_logic.OnDestroy();
			}
		}

		/// <summary>
		/// Sends the bounce to every render, then the FX, then the outside receiver. The other
		/// event handlers below keep this same order.
		/// </summary>
		public void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{
			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnProjectileBounced(projectileLogic, collider, impactPosition, hitNormal);
			}
			m_FX.OnProjectileBounced(projectileLogic, collider, impactPosition, hitNormal);
			m_eventReceiver.OnProjectileBounced(projectileLogic, collider, impactPosition, hitNormal);
		}

		public void OnProjectileHitTarget(GDProjectileLogic projectileLogic, GDObject obj, Vector3 impactPosition, Vector3 hitNormal, bool critical)
		{
			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnProjectileHitTarget(projectileLogic, obj, impactPosition, hitNormal, critical);
			}
			m_FX.OnProjectileHitTarget(projectileLogic, obj, impactPosition, hitNormal, critical);
			m_eventReceiver.OnProjectileHitTarget(projectileLogic, obj, impactPosition, hitNormal, critical);
		}

		public void OnProjectileHitNonTarget(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
		{
			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnProjectileHitNonTarget(projectileLogic, collider, impactPosition, hitNormal);
			}
			m_FX.OnProjectileHitNonTarget(projectileLogic, collider, impactPosition, hitNormal);
			m_eventReceiver.OnProjectileHitNonTarget(projectileLogic, collider, impactPosition, hitNormal);
		}

		public void OnProjectileExpired(GDProjectileLogic projectileLogic, Vector3 position)
		{
			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnProjectileExpired(projectileLogic, position);
			}
			m_FX.OnProjectileExpired(projectileLogic, position);
			m_eventReceiver.OnProjectileExpired(projectileLogic, position);
		}

		public void OnProjectileStartsReturning(GDProjectileLogic projectileLogic, Vector3 position)
		{
			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnProjectileStartsReturning(projectileLogic, position);
			}
			m_FX.OnProjectileStartsReturning(projectileLogic, position);
			m_eventReceiver.OnProjectileStartsReturning(projectileLogic, position);
		}

		public void OnProjectileReturned(GDProjectileLogic projectileLogic, Vector3 position)
		{
			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].OnProjectileReturned(projectileLogic, position);
			}
			m_FX.OnProjectileReturned(projectileLogic, position);
			m_eventReceiver.OnProjectileReturned(projectileLogic, position);
		}

		public virtual void Start(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			// The logic starts first so the renders and FX receive a logic already set to the
			// launch position and velocity; the FX, for one, reads both in its Start.
			m_logic.Start(startPosition, startVelocity, startDirection, lifetime, ignoreCollisionsDistance);

			int length;
			length = m_renders.Length;
			for (int iIt = 0; iIt < length; ++iIt)
			{
				m_renders[iIt].Start(m_logic);
			}

			m_FX.Start(m_logic);

			// Marked Alive only after every part has started, which is what lets Update and
			// LateUpdate do work.
			m_state = EProjectileState.Alive;
		}

		public virtual void Update()
		{
			// The logic is still driven while Dying and only stops being updated once every visual
			// has finished and the state is Dead.
			switch (m_state)
			{
				case EProjectileState.Dead:
				{
					// do nothing
					break;
				}
				case EProjectileState.Alive:
				case EProjectileState.Dying:
				{
					m_logic.Update();
					break;
				}
			}
		}

		public virtual void LateUpdate()
		{
			switch(m_state)
			{
				case EProjectileState.Dead:
				{
					// do nothing
					break;
				}
				// Visuals are updated before the state check, so in the frame the logic leaves
				// Alive they already see it and can start their own stop sequence.
				case EProjectileState.Alive:
				{
					int length;
					length = m_renders.Length;
					for (int iIt = 0; iIt < length; ++iIt)
					{
						m_renders[iIt].Update(m_logic);
					}

					m_FX.Update(m_logic);

					// Any logic state other than Alive starts the wind-down; the projectile cannot
					// become Dead before the next LateUpdate.
					if(m_logic.State != EProjectileState.Alive)
					{
						m_state = EProjectileState.Dying;
					}
					break;
				}
				case EProjectileState.Dying:
				{
					int length;
					length = m_renders.Length;

					bool allDead = true;

					// Every render is updated each frame even after one is found still alive,
					// because Update runs before the short-circuiting test. With no renders
					// allDead stays true and only the FX decides.
					for (int iIt = 0; iIt < length; ++iIt)
					{
						m_renders[iIt].Update(m_logic);
						allDead = allDead && (m_renders[iIt].State == EProjectileState.Dead);
					}

					m_FX.Update(m_logic);

					// Example: two renders already Dead while the FX is still in its force-stop
					// delay keeps the projectile Dying; it turns Dead in the first frame where all
					// three report Dead.
					if(allDead && m_FX.State == EProjectileState.Dead)
					{
						m_state = EProjectileState.Dead;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Resets the logic and marks the projectile Dead without touching renders or FX, so Update
		/// and LateUpdate do nothing until Start is called again.
		/// </summary>
		public virtual void Reset()
		{
			m_logic.Reset();
			m_state = EProjectileState.Dead;
		}
	}

	/// <summary>
	/// Named, non-generic array type of render data, built with a starting size.
	/// </summary>
	[System.Serializable]
	public class GDProjectileRenderDataArray : ExtendedArray<GDProjectileRenderData>
	{
		public GDProjectileRenderDataArray(int size)
			: base(size)
		{
		}
	}

	/// <summary>
	/// Design-time description of a projectile: its logic, its renders (one slot by default), its
	/// per-projectile FX and its shot-and-impact FX settings.
	/// </summary>
	[System.Serializable]
	public class GDProjectileData
	{
		[SerializeField]
		private GDProjectileLogicData m_projectileLogic = new GDProjectileLogicData();

		[SerializeField]
		private GDProjectileRenderDataArray m_projectileRenders = new GDProjectileRenderDataArray(1);

		[SerializeField]
		private GDProjectileSystemFXData m_shootingAndImpactFX = new GDProjectileSystemFXData();

		[SerializeField]
		private GDProjectileFXData m_perProjectileFX = new GDProjectileFXData();

		public GDProjectileLogicData ProjectileLogic { get { return m_projectileLogic; } }
		public GDProjectileRenderDataArray ProjectileRenders { get { return m_projectileRenders; } }
		public GDProjectileSystemFXData ShootingAndImpactFX { get { return m_shootingAndImpactFX; } }
		public GDProjectileFXData ProjectileFX { get { return m_perProjectileFX; } }
	}
}
