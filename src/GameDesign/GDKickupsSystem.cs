/*
 * A game subsystem that keeps one pool of kickup effect components per surface kickups asset.
 * Initialise reads the surface mappings and creates a Kickups root object. It then registers a
 * pool, under its own child object, for each mapping that has a material and kickups. LateUpdate
 * lets every pool clean up finished effects. Get and release both look the pool up by asset, so an
 * unregistered asset throws KeyNotFoundException.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDKickupsSystem : GameSubsystem
	{
		private static GDKickupsSystem s_instance = null;
		
		private System.Collections.Generic.Dictionary<GDSurfaceKickups, GDKickupsFXPool> m_fxPool;
		
		private GameObject m_worldFXObject;
		
		#region Public Methods
		public GDKickupsSystem()
		{
			// The most recently constructed instance becomes the singleton, and OnDestroy resets
			// it to null.
			s_instance = this;
		}
		
		public static GDKickupsSystem Instance()
		{
			return s_instance;
		}
		
		public override void OnDestroy()
		{
			GameObject.Destroy(m_worldFXObject);
			s_instance = null;
		}
		
		public override void Initialise()
		{
			base.Initialise();
			
			m_fxPool = new System.Collections.Generic.Dictionary<GDSurfaceKickups, GDKickupsFXPool>();
			m_worldFXObject = new GameObject("Kickups");
			GDSurfaceMappings mappings = GameAssetSystem.GetAsset<GDSurfaceMappings>();

			foreach (GDSurfaceMapping mapping in mappings.Mappings.Array)
			{
				if (mapping.Material != null && mapping != null && mapping.SurfaceKickups != null)
				{
					RegisterKickups(mapping.SurfaceKickups);
				}
			}
		}
		
		public override void LateUpdate()
		{
			base.LateUpdate();
			
			foreach (var pool in m_fxPool)
			{
				pool.Value.CleanupFinishedFX();
			}
		}
		
		public override GDUpdateType GetRequiredUpdates()
		{
			return GDUpdateType.LateUpdate;
		}
		
		public GDKickupsFXComponent GetKickupFX(GDSurfaceKickups fx)
		{
			return m_fxPool[fx].GetKickupFX();
		}
		
		public void ReleaseKickupFX(GDKickupsFXComponent kickupFX)
		{
			m_fxPool[kickupFX.KickupsAsset].ReleaseKickupFX(kickupFX);
		}
		
		public void ClearAllFX()
		{
			foreach (var pool in m_fxPool)
			{
				pool.Value.ClearAllFX();
			}
		}
		#endregion
		
		#region Private Methods
		private void RegisterKickups(GDSurfaceKickups fx)
		{
			// Several mappings can share one kickups asset; this check gives them a single shared
			// pool.
			if (!m_fxPool.ContainsKey(fx))
			{
				GameObject root = new GameObject(fx.name);
				
				root.transform.SetParent(m_worldFXObject.transform);
				
				m_fxPool.Add(fx, new GDKickupsFXPool(fx, root));
			}
		}
		#endregion
	}
}
