/*
 * Serializable choice of how a projectile is drawn. m_type picks one of three render data objects,
 * both factory methods forward to that object, and they return null for a type value outside the
 * enum.
 */
using UnityEngine;
using System.Xml.XPath;

namespace GameDesign
{
	[System.Serializable]
	public class GDProjectileRenderData
	{
		public enum EType
		{
			Particle,
			Model,
			HitScan,
		}

		/// <summary>
		/// All three data objects are created and serialized whatever the type, so switching the
		/// type in the inspector keeps each one's settings; only the selected one is used.
		/// </summary>
		[SerializeField] private EType m_type;

		[SerializeField] private GDProjectileRenderDataParticle m_particleData = new GDProjectileRenderDataParticle();
		[SerializeField] private GDProjectileRenderDataModel m_modelData = new GDProjectileRenderDataModel();
		[SerializeField] private GDProjectileRenderDataHitScan m_hitScanData = new GDProjectileRenderDataHitScan();

		//================================================

		public GDProjectileRender CreateProjectileRender(GDProjectileGameplayData gameplayData)
		{
			switch (m_type)
			{
				case EType.Particle:
					return m_particleData.CreateProjectileRender(gameplayData);

				case EType.Model:
					return m_modelData.CreateProjectileRender(gameplayData);

				case EType.HitScan:
					return m_hitScanData.CreateProjectileRender(gameplayData);
			}

			return null;
		}

		//================================================

		public GDProjectileRenderPool CreateProjectileRenderPool(GameObject rootObject, int projectileCount, int renderIndex)
		{
			// Pool creation can return null even for a known type, since the base render data
			// returns null unless a subclass overrides it.
			switch (m_type)
			{
				case EType.Particle:
					return m_particleData.CreateProjectileRenderPool(rootObject, projectileCount, renderIndex);

				case EType.Model:
					return m_modelData.CreateProjectileRenderPool(rootObject, projectileCount, renderIndex);

				case EType.HitScan:
					return m_hitScanData.CreateProjectileRenderPool(rootObject, projectileCount, renderIndex);
			}

			return null;
		}
	}
}
