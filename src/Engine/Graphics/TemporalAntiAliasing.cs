/*
 * Performs temporal anti-aliasing by shifting each camera's projection a sub-pixel amount per
 * frame and blending the new frame with an accumulated history texture. OnCameraPreCull finds or
 * creates a per-camera TAAEffectCache, advances its Halton sample index, builds an off-centre
 * projection and publishes the jitter in UV units. RenderEffect then writes both the output and a
 * new history in one multiple-render-target draw and swaps that history into the cache.
 * OnCameraPostRender restores the camera's normal projection. The cache owns the history texture
 * across frames and reallocates it at camera size when rebuilt.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Engine.Graphics
{
    public class PostProcessQualitySetting_TemporalAntiAliasing : PostProcessQualitySetting
    {
        public float        sharpen = 0;
        public float        jitterSpread = 0.7f;
        public float        stationaryBlending = 0.98f;
        public float        motionBlending = 0.80f;
        public float        motionAmplification = 30.0f;
    }

    public class PostProcessEffect_TemporalAntiAliasing : PostProcessEffect
    {
        private const int k_SampleCount = 8;

        /// <summary>
        /// Per-camera state: the history render texture and the current position in the jitter
        /// sequence.
        /// </summary>
        private class TAAEffectCache : PostProcessEffectCache
        {
            public TAAEffectCache(Camera camera) : base(camera)
            {
            }
            public RenderTexture    HistoryTexture
            {
                get { return m_historyTexture; }
                set { m_historyTexture = value; }
            }
            public int              SampleIndex
            {
                get { return m_sampleIndex; }
                set { m_sampleIndex = value; }
            }

            /// <summary>
            /// Releases the old history before a rebuild so the temporary is returned.
            /// PostCacheRebuild then allocates a fresh one at the camera's current pixel size.
            /// </summary>
            protected override void PreCacheRebuild()
            {
                if( m_historyTexture != null )
                {
                    RenderTexture.ReleaseTemporary(m_historyTexture);
                    m_historyTexture = null;
                }

                base.PreCacheRebuild();
            }
            protected override void PostCacheRebuild()
            {
                base.PostCacheRebuild();
                m_historyTexture = RenderTexture.GetTemporary(CachedCamera.pixelWidth, CachedCamera.pixelHeight, 0, RenderTextureFormat.DefaultHDR, RenderTextureReadWrite.Linear);
                // HideAndDontSave keeps the texture hidden and prevents it from being saved.
                m_historyTexture.hideFlags = HideFlags.HideAndDontSave;
            }

            private RenderTexture   m_historyTexture;
            private int             m_sampleIndex;
        }

        private Shader              m_taaShader;
        private Material            m_taaMaterial;

        /// <summary>
        /// Passed with the source texture to Manager.GetTemporaryRenderTarget each frame, to get
        /// the target that becomes the next history.
        /// </summary>
        private static readonly PostProcessTemporaryRenderTargetInfo c_tempTargetInfo =
            new PostProcessTemporaryRenderTargetInfo(true, true, 1.0f, 1.0f)
            {
                m_isSourceFormat = true,
                m_readWriteMode = RenderTextureReadWrite.Linear
            };

        /// <summary>
        /// The latest jitter in UV units. It is static, so with several cameras it holds the value
        /// from whichever camera was pre-culled last.
        /// </summary>
        public static Vector4       Jitter
        {
            get;
            private set;
        }

        /// <summary>
        /// Reused every frame. Slot 0 is the output and slot 1 is the new history.
        /// </summary>
        private readonly RenderBuffer[] m_MRT = new RenderBuffer[2];

        public PostProcessEffect_TemporalAntiAliasing()
        {
        }

        public override bool RequiresDepthSupport()
        {
            return false;
        }
        public override bool RequiresHDRSupport()
        {
            return false;
        }
        public override bool RequiresComputeShaderSupport()
        {
            return false;
        }
        /// <summary>
        /// Motion vectors are required, and GetCameraDepthTextureMode requests them together with
        /// depth.
        /// </summary>
        public override bool RequiresMotionVectorsSupport()
        {
            return true;
        }

        public override void Initialise(PostProcessManager postProcessManager)
        {
            base.Initialise(postProcessManager);

            if (!m_effectSupported)
                return;

            // Created only when the effect is supported. OnCameraPreCull and RenderEffect both set
            // values on this material.
            m_taaMaterial = new Material(m_taaShader);
            m_taaMaterial.hideFlags = HideFlags.DontSave;
        }

        protected override void CreateEffectCaches()
        {
            base.CreateEffectCaches();

            // Registers a cache list keyed by TAAEffectCache. Both per-frame methods find it by
            // searching ImmediateCache for this type.
            ImmediateCache.Add(new PostProcessEffectCacheList(typeof(TAAEffectCache), null, null));
        }
        protected override void CreateShaders()
        {
            m_taaShader = Shader.Find("Hidden/CmPostProcess/TAA");
        }
        protected override bool IsEffectSupported_Extra()
        {
            if (m_taaShader == null || !m_taaShader.isSupported)
                return false;

            return true;
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
        {
            if (!base.IsRenderEffectActive(setting, ppQualitySetting, camera))
                return false;

            return true;
        }
        public override DepthTextureMode GetCameraDepthTextureMode(PostProcessQualitySetting ppQualitySetting)
        {
            DepthTextureMode mode = DepthTextureMode.None;

            // Always motion vectors plus depth, regardless of the quality setting.
            mode = DepthTextureMode.MotionVectors | DepthTextureMode.Depth;

            return mode;
        }

        public override void OnCameraPreCull(Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
        {
            base.OnCameraPreCull(camera, setting, ppQualitySetting);

            PostProcessSetting_TemporalAntiAliasing antiAliasingSetting = setting as PostProcessSetting_TemporalAntiAliasing;

            PostProcessEffectCacheList cacheList = null;
            TAAEffectCache effectCache = null;
            for (int i = 0, iMax = ImmediateCache.Count; i < iMax; ++i)
            {
                if (ImmediateCache[i].CacheType == typeof(TAAEffectCache))
                {
                    cacheList = ImmediateCache[i];
                    effectCache = ImmediateCache[i].GetAppropriateCache(camera) as TAAEffectCache;
                    break;
                }
            }

            // Without the registered list, no jitter is applied. A missing per-camera cache is
            // created and added below.
            if (cacheList == null)
                return;

            if (effectCache == null)
            {
                effectCache = new TAAEffectCache(camera);
                cacheList.AddCache(effectCache);
            }

            // Called before the jitter is generated and the frame renders, so any rebuild of the
            // history happens first.
            effectCache.RebuildCacheIfAppropriate(cacheList.RebuildCacheDelegate, setting, ppQualitySetting);

            // The offset is in pixels, each component in [0,1). Example: sample index 1 gives
            // (0.5, 1/3), and a jitterSpread of 0.7 turns that into (0.35, 0.233).
            Vector2 jitter = GenerateRandomOffset(effectCache);
            jitter *= antiAliasingSetting.jitterSpread;

            // Unity uses nonJitteredProjectionMatrix for motion vectors, so the unjittered matrix
            // is saved before it is replaced.
            camera.nonJitteredProjectionMatrix = camera.projectionMatrix;
            camera.projectionMatrix = GetPerspectiveProjectionMatrix(camera, jitter);

            // Converts pixels to UV units: 0.35 / 1920 ≈ 0.000182.
            jitter.x *= 1.0f / camera.pixelWidth;
            jitter.y *= 1.0f / camera.pixelHeight;

            PostProcessEffect_TemporalAntiAliasing.Jitter = new Vector4(jitter.x, jitter.y, 0.0f, 0.0f);

            m_taaMaterial.SetVector("_Jitter", PostProcessEffect_TemporalAntiAliasing.Jitter);
        }

        public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
        {
            PostProcessSetting_TemporalAntiAliasing antiAliasingSetting = setting as PostProcessSetting_TemporalAntiAliasing;
            
            PostProcessEffectCacheList cacheList = null;
            TAAEffectCache effectCache = null;
            for (int i = 0, iMax = ImmediateCache.Count; i < iMax; ++i)
            {
                if (ImmediateCache[i].CacheType == typeof(TAAEffectCache))
                {
                    cacheList = ImmediateCache[i];
                    effectCache = ImmediateCache[i].GetAppropriateCache(camera) as TAAEffectCache;
                    break;
                }
            }

            // Returns without writing destination if no cache exists for this camera.
            if (cacheList == null || effectCache == null)
                return;

            m_taaMaterial.SetVector("_SharpenParameters", new Vector4(antiAliasingSetting.sharpen, 0, 0, 0));
            // z is motionAmplification times 100, so 30 becomes 3000.
            m_taaMaterial.SetVector("_FinalBlendParameters", new Vector4(antiAliasingSetting.stationaryBlending, antiAliasingSetting.motionBlending, 100.0f * antiAliasingSetting.motionAmplification, 0));
            m_taaMaterial.SetTexture("_MainTex", source);
            m_taaMaterial.SetTexture("_HistoryTex", effectCache.HistoryTexture);

            PostProcessTemporaryRenderTarget m_historyTexture = Manager.GetTemporaryRenderTarget(c_tempTargetInfo, source);

            m_MRT[0] = destination.colorBuffer;
            m_MRT[1] = m_historyTexture.m_renderTarget.colorBuffer;
            // One draw writes the anti-aliased frame to destination and the second output to the
            // new history target, using source's depth buffer.
            UnityEngine.Graphics.SetRenderTarget(m_MRT, source.depthBuffer);

            GraphicsUtils.Blit(m_taaMaterial, 0);

            // Swaps histories: the previous one is released, and the target just written becomes
            // the history read next frame.
            RenderTexture.ReleaseTemporary(effectCache.HistoryTexture);
            effectCache.HistoryTexture = m_historyTexture.m_renderTarget;
        }
        public override void OnCameraPostRender(Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, VFXCameraAttachment vfxAttachment)
        {
            base.OnCameraPostRender(camera, setting, ppQualitySetting, vfxAttachment);
            // Undoes the jittered projection set in OnCameraPreCull, so it must run after every
            // jittered frame.
            camera.ResetProjectionMatrix();
        }

        /// <summary>
        /// Radical inverse: mirrors the base-radix digits of index across the point. Radix 2 gives
        /// 1→0.5, 2→0.25, 3→0.75. Radix 3 gives 1→1/3, 2→2/3, 3→1/9. An index of zero or less
        /// returns 0.
        /// </summary>
        private float GetHaltonValue(int index, int radix)
        {
            float result = 0.0f;
            float fraction = 1.0f / (float)radix;
            while (index > 0)
            {
                result += (float)(index % radix) * fraction;

                index /= radix;
                fraction /= (float)radix;
            }
            return result;
        }
        /// <summary>
        /// Catmull-Rom cubic weight for distance k: 1.5k³−2.5k²+1 up to 1, and −0.5k³+2.5k²−4k+2
        /// above 1. Example: k=0 gives 1, k=0.5 gives 0.5625, and k=1 and k=2 both give 0.
        /// </summary>
        private float GetCatmullRomValue(float k)
        {
            k = Mathf.Abs(k);
            if (k > 1.0f)
                return ((-0.5f * k + 2.5f) * k - 4.0f) * k + 2.0f;
            else
                return ((1.5f * k - 2.5f) * k) * k + 1.0f;
        }
        /// <summary>
        /// Uses Halton bases 2 and 3 for x and y, then advances the index, wrapping after
        /// k_SampleCount (8) frames so the pattern repeats. Index 0 yields (0,0).
        /// </summary>
        private Vector2 GenerateRandomOffset(TAAEffectCache effectCache)
        {
            Vector2 offset = new Vector2(GetHaltonValue(effectCache.SampleIndex & 1023, 2), GetHaltonValue(effectCache.SampleIndex & 1023, 3));
            if (++effectCache.SampleIndex >= k_SampleCount)
                effectCache.SampleIndex = 0;

            return offset;
        }
        /// <summary>
        /// Builds an OpenGL-style perspective matrix with its frustum shifted by offset pixels. At
        /// unit distance one pixel spans 2·right/pixelWidth, so offset is converted to that scale
        /// before the bounds are multiplied by the near plane.
        /// </summary>
        private Matrix4x4 GetPerspectiveProjectionMatrix(Camera camera, Vector2 offset)
        {
            float top = Mathf.Tan((0.5f * Mathf.Deg2Rad) * camera.fieldOfView);
            float right = top * camera.aspect;

            offset.x *= 2.0f * right / camera.pixelWidth;
            offset.y *= 2.0f * top / camera.pixelHeight;

            float left = (offset.x - right) * camera.nearClipPlane;
            right = (offset.x + right) * camera.nearClipPlane;
            float bottom = (offset.y - top) * camera.nearClipPlane;
            top = (offset.y + top) * camera.nearClipPlane;

            Matrix4x4 matrix;
            matrix = new Matrix4x4();
            // With zero offset, left equals -right and bottom equals -top, so [0,2] and [1,2] are
            // 0 and the matrix is the usual symmetric projection. A non-zero offset skews those
            // two terms.
            matrix[0, 0] = 2.0f * camera.nearClipPlane / (right - left);
            matrix[0, 1] = 0.0f;
            matrix[0, 2] = (right + left) / (right - left);
            matrix[0, 3] = 0.0f;

            matrix[1, 0] = 0.0f;
            matrix[1, 1] = 2.0f * camera.nearClipPlane / (top - bottom);
            matrix[1, 2] = (top + bottom) / (top - bottom);
            matrix[1, 3] = 0.0f;

            matrix[2, 0] = 0.0f;
            matrix[2, 1] = 0.0f;
            matrix[2, 2] = -(camera.farClipPlane + camera.nearClipPlane) / (camera.farClipPlane - camera.nearClipPlane);
            matrix[2, 3] = -(2.0f * camera.farClipPlane * camera.nearClipPlane) / (camera.farClipPlane - camera.nearClipPlane);

            matrix[3, 0] = 0.0f;
            matrix[3, 1] = 0.0f;
            // Copies -z into w for the perspective divide.
            matrix[3, 2] = -1.0f;
            matrix[3, 3] = 0.0f;

            return matrix;
        }
    }
}
