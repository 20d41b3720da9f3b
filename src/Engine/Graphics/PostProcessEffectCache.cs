/*
 * Keeps per-camera post-process state and rebuilds it only when the camera's pixel size changes.
 * RebuildCacheIfAppropriate compares against the stored size, stores the new size, then runs
 * PreCacheRebuild, the caller's delegate and PostCacheRebuild in that order. UpdateCache just
 * forwards to its delegate with no check. PostProcessEffectCacheList holds cache objects in a
 * list, finds the one for a camera by linear scan, and destroys caches as it drops them through
 * RemoveIfExtant or Clear.
 */
using UnityEngine;

namespace Engine.Graphics
{
	public class PostProcessEffectCache
	{
		public delegate void CacheOpDelegate(PostProcessEffectCache effectCache, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting);

		private Camera				m_cachedCamera					= null;

		/// <summary>
		/// Both start at -1 so the first RebuildCacheIfAppropriate call rebuilds for any
		/// non-negative camera size.
		/// </summary>
		private int					m_cachedCameraPixelWidth		= -1;
		private int					m_cachedCameraPixelHeight		= -1;

		public PostProcessEffectCache(Camera camera)
		{
			m_cachedCamera = camera;
		}

		public Camera CachedCamera								{ get { return m_cachedCamera; } }
		
		public virtual void Destroy()
		{
		}

		public void RebuildCacheIfAppropriate(CacheOpDelegate			cacheRebuildDelegate,
												PostProcessSetting		setting,
												PostProcessQualitySetting ppQualitySetting)
		{
			if (TestForChanges(setting, ppQualitySetting))
			{
				// The size is stored before the hooks run. A null delegate still runs both
				// PreCacheRebuild and PostCacheRebuild.
				CacheCurrentValues(setting, ppQualitySetting);

				PreCacheRebuild();

				if (cacheRebuildDelegate != null)
				{
					cacheRebuildDelegate(this, setting, ppQualitySetting);
				}

				PostCacheRebuild();
			}
		}

		protected virtual void PreCacheRebuild()
		{
		}

		protected virtual void PostCacheRebuild()
		{
		}

		public void UpdateCache(CacheOpDelegate			cacheUpdateDelegate,
								PostProcessSetting		setting,
								PostProcessQualitySetting ppQualitySetting)
		{
			if (cacheUpdateDelegate != null)
			{
				cacheUpdateDelegate(this, setting, ppQualitySetting);
			}
		}

		/// <summary>
		/// This base version ignores the setting arguments, which overrides can use to widen what
		/// counts as a change. For example, 1920x1080 stored and a camera now at 1280x720 returns
		/// true.
		/// </summary>
		protected virtual bool TestForChanges(PostProcessSetting setting,
												PostProcessQualitySetting ppQualitySetting)
		{
			return ((m_cachedCameraPixelWidth != m_cachedCamera.pixelWidth )  ||
					(m_cachedCameraPixelHeight != m_cachedCamera.pixelHeight));
		}

		protected virtual void CacheCurrentValues(PostProcessSetting setting,
													PostProcessQualitySetting ppQualitySetting)
		{
			m_cachedCameraPixelWidth	= m_cachedCamera.pixelWidth;
			m_cachedCameraPixelHeight	= m_cachedCamera.pixelHeight;
		}
	}

	public class PostProcessEffectCacheList
	{
		private System.Type							m_cacheType;
		private PostProcessEffectCache.CacheOpDelegate	m_rebuildCacheDelegate;
		private PostProcessEffectCache.CacheOpDelegate	m_updateCacheDelegate;
		private System.Collections.Generic.List<PostProcessEffectCache>	m_cacheList			= new System.Collections.Generic.List<PostProcessEffectCache>();

		public PostProcessEffectCacheList(System.Type												cacheType,
											PostProcessEffectCache.CacheOpDelegate					rebuildCacheDelegate,
											PostProcessEffectCache.CacheOpDelegate					updateCacheDelegate)
		{
			m_cacheType					= cacheType;
			m_rebuildCacheDelegate		= rebuildCacheDelegate;
			m_updateCacheDelegate		= updateCacheDelegate;
		}

		public System.Type CacheType													{ get { return m_cacheType; } }
		public PostProcessEffectCache.CacheOpDelegate RebuildCacheDelegate			{ get { return m_rebuildCacheDelegate; } }
		public PostProcessEffectCache.CacheOpDelegate UpdateCacheDelegate				{ get { return m_updateCacheDelegate; } }

		public PostProcessEffectCache GetAppropriateCache(Camera cacheCamera)
		{            
			int cacheCount			= m_cacheList.Count;

			for (int cacheIndex = 0; cacheIndex < cacheCount; ++cacheIndex)
			{
				if (m_cacheList[cacheIndex].CachedCamera == cacheCamera)
				{
					return m_cacheList[cacheIndex];
				}
			}

            return null;
		}

		public void RemoveIfExtant(Camera cacheCamera)
		{
			PostProcessEffectCache cache	= GetAppropriateCache(cacheCamera);

			if (cache != null)
			{
				cache.Destroy();
				m_cacheList.Remove(cache);
			}
		}

		public void Clear()
		{
			int cacheCount			= m_cacheList.Count;

			for (int cacheIndex = 0; cacheIndex < cacheCount; ++cacheIndex)
			{
				m_cacheList[cacheIndex].Destroy();
			}

			m_cacheList.Clear();
		}

		/// <summary>
		/// Appends without looking for an existing cache for the same camera, so
		/// GetAppropriateCache returns the earliest one added.
		/// </summary>
		public void AddCache(PostProcessEffectCache newCache)
		{
			m_cacheList.Add(newCache);
		}

		/// <summary>
		/// Unlike RemoveIfExtant and Clear, this does not call Destroy on the cache.
		/// </summary>
		public void RemoveCache(PostProcessEffectCache cache)
		{
			m_cacheList.Remove(cache);
		}
	}
}
