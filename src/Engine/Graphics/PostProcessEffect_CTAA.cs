using UnityEngine;

namespace Engine.Graphics
{
	/// <summary>
	/// Blends each frame with the previous result for the same camera, by the setting's temporal
	/// stability, and sharpens by its adaptive enhance where the quality level allows it.
	/// </summary>
	public class PostProcessEffect_CTAA : PostProcessEffect
	{
		/// <summary>
		/// The last output of one camera, kept for the next frame's blend.
		/// </summary>
		private class CTAAEffectCache : PostProcessEffectCache
		{
			public CTAAEffectCache(Camera camera) : base(camera)
			{
			}

			public RenderTexture HistoryTexture;

			public override void Destroy()
			{
				if (HistoryTexture != null)
				{
					RenderTexture.ReleaseTemporary(HistoryTexture);
					HistoryTexture = null;
				}
				base.Destroy();
			}
		}

		private Shader								m_ctaaShader					= null;
		private Material							m_ctaaMaterial					= null;

		public PostProcessEffect_CTAA()
		{}

		public override bool RequiresHDRSupport()						{ return true; }

		public override void Initialise(PostProcessManager postProcessManager)
		{
			base.Initialise(postProcessManager);

			if (!m_effectSupported)
				return;

			m_ctaaMaterial = new Material(m_ctaaShader);
			m_ctaaMaterial.hideFlags = HideFlags.DontSave;
		}

		protected override void CreateShaders()
		{
			m_ctaaShader = Shader.Find( "Hidden/CmPostProcess/CTAA" );
		}

		protected override bool IsEffectSupported_Extra()
		{
			return (m_ctaaShader != null && m_ctaaShader.isSupported);
		}

		protected override void CreateEffectCaches()
		{
			base.CreateEffectCaches();
			ImmediateCache.Add(new PostProcessEffectCacheList(typeof(CTAAEffectCache), null, null));
		}

		public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
		{
			PostProcessSetting_CTAA ctaa = setting as PostProcessSetting_CTAA;
			PostProcessQualitySetting_CTAA ctaaQuality = ppQualitySetting as PostProcessQualitySetting_CTAA;

			CTAAEffectCache cache = null;
			for (int i = 0, iMax = ImmediateCache.Count; i < iMax; ++i)
			{
				if (ImmediateCache[i].CacheType == typeof(CTAAEffectCache))
				{
					cache = ImmediateCache[i].GetAppropriateCache(camera) as CTAAEffectCache;
					if (cache == null)
					{
						cache = new CTAAEffectCache(camera);
						ImmediateCache[i].AddCache(cache);
					}
					break;
				}
			}

			// A first frame, or a new size, has no usable history: it is started from this frame.
			if (cache.HistoryTexture != null && (cache.HistoryTexture.width != source.width || cache.HistoryTexture.height != source.height))
			{
				RenderTexture.ReleaseTemporary(cache.HistoryTexture);
				cache.HistoryTexture = null;
			}
			if (cache.HistoryTexture == null)
			{
				cache.HistoryTexture = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
				UnityEngine.Graphics.Blit(source, cache.HistoryTexture);
			}

			bool enhance = (ctaaQuality != null && ctaaQuality.AdaptiveEnhanceAllowed);
			m_ctaaMaterial.SetTexture("_HistoryTex", cache.HistoryTexture);
			m_ctaaMaterial.SetFloat("_TemporalStability", ctaa.TemporalStability);
			m_ctaaMaterial.SetFloat("_AdaptiveEnhance", enhance ? ctaa.AdaptiveEnhance : 0.0f);

			// Rendered into a new target that then becomes the history, since the destination may
			// be the screen and cannot be read back.
			RenderTexture result = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
			UnityEngine.Graphics.Blit(source, result, m_ctaaMaterial, 0);
			UnityEngine.Graphics.Blit(result, destination);

			RenderTexture.ReleaseTemporary(cache.HistoryTexture);
			cache.HistoryTexture = result;
		}
	}
}
