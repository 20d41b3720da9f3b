/*
 * Base for render settings: every subclass must create a per-projectile render, while pooled
 * rendering is optional and returns null unless overridden.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public abstract class GDProjectileRenderDataBase
	{
		public abstract GDProjectileRender CreateProjectileRender(GDProjectileGameplayData gameplayData);

		public virtual GDProjectileRenderPool CreateProjectileRenderPool(GameObject rootObject, int projectileCount, int renderIndex)
		{
			return null;
		}
	}
}
