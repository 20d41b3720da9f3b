/*
 * Abstract pooled renderer, updated with the whole GDProjectilePool and torn down through
 * OnDestroy.
 */
namespace GameDesign
{
	public abstract class GDProjectileRenderPool
	{
		public abstract void OnDestroy();
		public abstract void Update(GDProjectilePool projectilePool);
	}
}
