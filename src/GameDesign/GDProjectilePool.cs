/*
 * Keeps a fixed set of GDProjectile instances created up front, plus one render pool per render
 * data entry. EmitProjectile takes a free projectile and starts it. Each frame, Update steps every
 * projectile in use, and LateUpdate runs their late step, returns the dead ones to the free set,
 * and then updates the render pools with this pool. Reset forces every projectile in use back to
 * the free set, and OnDestroy tears down all projectiles and render pools.
 */
namespace GameDesign
{
	using System.Collections.Generic;
	using UnityEngine;

	public class GDProjectilePool : GDObjectPool<GDProjectile>
	{
		public GDProjectilePool(GDObject owner, GameObject rootObject, GDProjectileGameplayData gameplayData, GDProjectileData data, IGDProjectileEventReceiver eventReceiver, int projectileCount) : base(projectileCount)
		{
			int renderCount = data.ProjectileRenders.Length;
			m_renderPools = new GDProjectileRenderPool[renderCount];

			for(int renderIdx = 0; renderIdx < renderCount; ++renderIdx)
			{
				GDProjectileRenderData renderData = data.ProjectileRenders[renderIdx];
				// Each render pool is sized for the full projectile count and receives its index
				// in the render list.
				m_renderPools[renderIdx] = renderData.CreateProjectileRenderPool(rootObject, projectileCount, renderIdx);
			}

			for(int projectileIdx = 0; projectileIdx < projectileCount; ++projectileIdx)
			{
				Add(new GDProjectile(owner, gameplayData, data, eventReceiver));
			}
			// Sized to the projectile count so the removal list can hold a dead entry for every
			// projectile.
			m_projectilesToRemove = new List<GDProjectile>(projectileCount);
		}

		public void OnDestroy()
		{
			int availableSize = m_available.Count;
			for(int i = 0; i < availableSize; ++i)
			{
				m_available[i].OnDestroy();
			}

			HashSet<GDProjectile>.Enumerator usedEnum = m_used.GetEnumerator();
			for(; usedEnum.MoveNext();)
			{
				usedEnum.Current.OnDestroy();
			}

			availableSize = m_renderPools.Length;
			for(int i = 0; i < availableSize; ++i)
			{
				GDProjectileRenderPool pool = m_renderPools[i];
				if(pool != null)
				{
					pool.OnDestroy();
				}
			}
		}

		/// <summary>
		/// When GetAvailableObject yields null because every projectile is in flight, the shot is
		/// dropped without an error.
		/// </summary>
		public virtual void EmitProjectile(Vector3 startPosition, Vector3 startVelocity, Vector3 startDirection, float lifetime, float ignoreCollisionsDistance)
		{
			GDProjectile projectile = GetAvailableObject();
			if(projectile != null)
			{
				projectile.Start(startPosition, startVelocity, startDirection, lifetime, ignoreCollisionsDistance);
			}
		}

		public virtual void Update()
		{
			HashSet<GDProjectile>.Enumerator enumerator = m_used.GetEnumerator();
			for(;enumerator.MoveNext();)
			{
				GDProjectile projectile = enumerator.Current;
				projectile.Update();
			}
		}

		public virtual void LateUpdate()
		{
			HashSet<GDProjectile>.Enumerator enumerator = m_used.GetEnumerator();

			// Dead projectiles are collected first and released after the loop, because a HashSet
			// may not be modified while it is being enumerated.
			m_projectilesToRemove.Clear();
			for(;enumerator.MoveNext();)
			{
				GDProjectile projectile = enumerator.Current;
				projectile.LateUpdate();

				if(projectile.State == EProjectileState.Dead)
				{
					m_projectilesToRemove.Add(projectile);
				}
			}

			int amount = m_projectilesToRemove.Count;
			for(int i = 0; i < amount; ++i)
			{
				ReleaseObject(m_projectilesToRemove[i]);
			}

			// Render pools update after the releases, so they see only projectiles that are still
			// in use.
			amount = m_renderPools.Length;
			for(int i = 0; i < amount; ++i)
			{
				if(m_renderPools[i] != null)
				{
					m_renderPools[i].Update(this);
				}
			}
		}

		/// <summary>
		/// Bypasses ReleaseObject and moves projectiles straight into m_available, clearing m_used
		/// once enumeration has finished.
		/// </summary>
		public virtual void Reset()
		{
			HashSet<GDProjectile>.Enumerator enumerator = m_used.GetEnumerator();
			for(;enumerator.MoveNext();)
			{
				GDProjectile projectile = enumerator.Current;
				projectile.Reset();
				m_available.Add(projectile);
			}
			m_used.Clear();
		}

		/// <summary>
		/// Enumerates only projectiles in use; m_used must not change while this enumerator is
		/// active.
		/// </summary>
		public HashSet<GDProjectile>.Enumerator GetEnumerator()
		{
			return m_used.GetEnumerator();
		}

		private GDProjectileRenderPool[] m_renderPools;

		// Used only to avoid recreating an array in LateUpdate unnecessarily.
		private List<GDProjectile> m_projectilesToRemove;
	}
}
