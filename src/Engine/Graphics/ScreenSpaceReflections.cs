/*
 * Renders screen-space reflections by recording a command buffer that runs after the camera's
 * final pass. A quality object sets resolution, ray march limits and upsampling. A setting object
 * supplies intensity, distance and blur values. UpdateMaterialForCommandBuffer copies both, plus
 * camera projection data, into the buffer's material. BuildCommandsForCommandBuffer records the
 * pass chain: ray trace into a hit-point texture, resolve the hits to colour, blur into a
 * five-level pyramid, composite, then write the result back over the camera target.
 * SSRCommandBuffer tracks the two quality values that change texture sizes or filter modes, so
 * changes to them can be detected.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Rendering;

namespace Engine.Graphics
{
    /// <summary>
    /// Per-quality-level options. UpdateMaterialForCommandBuffer sends RaytraceIterationCount to
    /// the shader as _MaxSteps and RayStepSize as _RayStepSize.
    /// </summary>
    public class PostProcessQualitySetting_ScreenSpaceReflection : PostProcessQualitySetting
    {
        /// <summary>
        /// eHalf halves both camera pixel dimensions, using integer division, for every reflection
        /// buffer. The final composite target stays at full size.
        /// </summary>
        public PostProcessEffect_ScreenSpaceReflection.ESSRResolution Resolution;
        public bool HighlightSuppression;
        public bool TreatBackfaceHitAsMiss;

        public int RaytraceIterationCount = 256;
        public int RayStepSize = 3;
        public bool TraceBehindObjects = true;
        /// <summary>
        /// When true, _FilteredReflections is allocated with point filtering instead of bilinear,
        /// and _BilateralUpsampling is set to 1.
        /// </summary>
        public bool BilateralUpsample = true;
    }

    [System.Serializable]
    public class PostProcessSetting_ScreenSpaceReflection : PostProcessSetting
    {
        [System.Serializable]
        public class SSRIntensitySettings
        {
            [Range(0.0f, 2.0f)]
            public float ReflectionMultiplier = 1.0f;
            [Range(0.0f, 1000.0f)]
            public float FadeDistance = 100.0f;
            [Range(0.0f, 1.0f)]
            public float FresnelFade = 0.2f;
            [Range(0.1f, 10.0f)]
            public float FresnelFadePower = 2.0f;
        }

        [System.Serializable]
        public class SSRReflectionSettings
        {
            public PostProcessEffect_ScreenSpaceReflection.ESSRBlendType BlendType;
            [Range(0.1f, 300.0f)]
            public float MaxReflectionDistance = 100.0f;
            [Range(0.01f, 10.0f)]
            public float WidthModifier = 0.5f;
            [Range(0.1f, 8.0f)]
            public float ReflectionBlur = 1.0f;
            /// <summary>
            /// Sent as _AllowBackwardsRays. This is separate from the quality flag
            /// TreatBackfaceHitAsMiss.
            /// </summary>
            public bool ReflectBackfaces = true;
        }

        [System.Serializable]
        public class SSRScreenEdgeMaskSettings
        {
            [Range(0.0f, 1.0f)]
            public float Intensity = 0.03f;
        }

        public SSRIntensitySettings Intensity = new SSRIntensitySettings();
        public SSRReflectionSettings Reflection = new SSRReflectionSettings();
        public SSRScreenEdgeMaskSettings ScreenEdgeMask = new SSRScreenEdgeMaskSettings();

        public override void Initialise()
        {
        }
    }

    public class PostProcessEffect_ScreenSpaceReflection : PostProcessEffect
    {
        public enum ESSRResolution
        {
            eFull,
            eHalf,
        }

        public enum ESSRBlendType
        {
            ePhysicallyBased,
            eAdditive
        }

        /// <summary>
        /// Each value is cast to int and passed to Blit as the shader pass index. The order here
        /// must therefore match the pass order in the shader, and inserting or reordering entries
        /// changes which pass runs.
        /// </summary>
        private enum PassId
        {
            RayTraceStep = 0,
            CompositeFinal,
            Blur,
            CompositeSSR,
            MinMipGeneration,
            HitPointToReflections,
            BilateralKeyPack,
            BlitDepthAsCSZ,
            PoissonBlur,
        }

        /// <summary>
        /// Number of reflection pyramid levels. It sizes m_reflectionTextures and bounds both
        /// loops, and CreateShaders assigns exactly indices 0 to 4, so raising it needs matching
        /// property IDs there.
        /// </summary>
        private const int c_maxMip = 5;

        /// <summary>
        /// Extends the base change test with the two quality values that
        /// BuildCommandsForCommandBuffer bakes into its recorded texture allocations.
        /// </summary>
        private class SSRCommandBuffer : PostProcessCommandBuffer
        {
            private bool m_cachedBilateralUpsample;
            private ESSRResolution m_cachedResolution;

            public SSRCommandBuffer(Camera camera, string bufferName, CameraEvent cameraEvent, Shader shader)
                : base(camera, bufferName, cameraEvent, shader)
            {
            }

            protected override bool TestForChanges(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
            {
                // If the base already reports a change, the comparisons below short-circuit.
                bool change = base.TestForChanges(setting, ppQualitySetting);

                var quality = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceReflection;

                // The cast result is dereferenced without a check, so the quality object passed in
                // must be the SSR quality type.
                change = change || quality.BilateralUpsample != m_cachedBilateralUpsample;
                change = change || quality.Resolution != m_cachedResolution;

                return change;
            }

            protected override void CacheCurrentValues(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
            {
                // Keep this in step with TestForChanges: every field compared there must be stored
                // here.
                base.CacheCurrentValues(setting, ppQualitySetting);

                var quality = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceReflection;

                m_cachedBilateralUpsample = quality.BilateralUpsample;
                m_cachedResolution = quality.Resolution;
            }
        }


        private Shader m_ssrShader;
        /// <summary>
        /// These are shader property IDs, not textures. GetTemporaryRT binds each temporary to the
        /// global shader property of the same name, so later passes can sample earlier results by
        /// name.
        /// </summary>
        private int m_hitPointTexture;
        private int[] m_reflectionTextures;
        private int m_filteredReflections;
        private int m_blurTexture;
        private int m_finalReflectionTexture;
        private int m_tempTexture;

        public PostProcessEffect_ScreenSpaceReflection()
        {
        }
        public override bool RequiresDepthSupport()
        {
            return true;
        }
        public override bool RequiresHDRSupport()
        {
            return true;
        }
        public override bool RequiresComputeShaderSupport()
        {
            return false;
        }

        /// <summary>
        /// The effect runs only through its command buffer, and only while both the setting and the
        /// quality level are enabled.
        /// </summary>
        protected override bool IsUsingCommandBuffers(Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
        {
            return setting.m_settingEnabled && ppQualitySetting.Enabled;
        }
        protected override PostProcessCommandBuffer CreateCommandBuffer(Camera camera)
        {
            // Recorded at CameraEvent.AfterFinalPass, so it reads and overwrites the camera target
            // after the camera's final pass.
            return new SSRCommandBuffer(camera, "SSR", CameraEvent.AfterFinalPass, m_ssrShader);
        }

        public override void Initialise(PostProcessManager postProcessManager)
        {
            base.Initialise(postProcessManager);

            if (!m_effectSupported)
                return;
        }

        protected override void CreateShaders()
        {
            // Shader.Find returns null when the shader is absent, and IsEffectSupported_Extra then
            // reports the effect as unsupported.
            m_ssrShader = Shader.Find("Hidden/CmPostProcess/ScreenSpaceReflection");

            m_reflectionTextures = new int[c_maxMip];

            m_hitPointTexture = Shader.PropertyToID("_HitPointTexture");
            m_reflectionTextures[0] = Shader.PropertyToID("_ReflectionTexture0");
            m_reflectionTextures[1] = Shader.PropertyToID("_ReflectionTexture1");
            m_reflectionTextures[2] = Shader.PropertyToID("_ReflectionTexture2");
            m_reflectionTextures[3] = Shader.PropertyToID("_ReflectionTexture3");
            m_reflectionTextures[4] = Shader.PropertyToID("_ReflectionTexture4");
            m_blurTexture = Shader.PropertyToID("_BlurTexture");
            m_filteredReflections = Shader.PropertyToID("_FilteredReflections");
            m_finalReflectionTexture = Shader.PropertyToID("_FinalReflectionTexture");
            m_tempTexture = Shader.PropertyToID("_TempTexture");
        }
        protected override bool IsEffectSupported_Extra()
        {
            if (m_ssrShader == null || !m_ssrShader.isSupported)
                return false;

            return true;
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        protected override void BuildCommandsForCommandBuffer(PostProcessEffectCache effectCache, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
        {
            PostProcessCommandBuffer buffer = effectCache as PostProcessCommandBuffer;

            var ssrQuality = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceReflection;

            var commandBuffer = buffer.Commands;
            var material = buffer.BufferMaterial;
            var camera = buffer.CachedCamera;

            // Example: a 1920x1080 camera at eHalf gives 960x540. Odd sizes round down, so 1081
            // rows become 540.
            bool isHalfResolution = ssrQuality.Resolution == ESSRResolution.eHalf;
            int width = isHalfResolution == true ? camera.pixelWidth / 2 : camera.pixelWidth;
            int height = isHalfResolution == true ? camera.pixelHeight / 2 : camera.pixelHeight;

            // Hit points are stored as half-float RGBA with linear read/write.
            commandBuffer.GetTemporaryRT(m_hitPointTexture, width, height, 0, FilterMode.Bilinear, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);

            // Each level halves the previous one by bit shift. From 960x540 the five levels are
            // 960x540, 480x270, 240x135, 120x67 and 60x33.
            for (int i = 0; i < c_maxMip; i++)
            {
                commandBuffer.GetTemporaryRT(m_reflectionTextures[i], width >> i, height >> i, 0, FilterMode.Bilinear, RenderTextureFormat.ARGBHalf);
            }

            commandBuffer.GetTemporaryRT(m_filteredReflections, width, height, 0, ssrQuality.BilateralUpsample ? FilterMode.Point : FilterMode.Bilinear, RenderTextureFormat.ARGBHalf);
            commandBuffer.GetTemporaryRT(m_finalReflectionTexture, width, height, 0, FilterMode.Point, RenderTextureFormat.ARGBHalf);

            // Ray march from the camera target into the hit-point texture. The next pass turns
            // those hits into reflection colour in _FilteredReflections.
            commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, m_hitPointTexture, material, (int)PassId.RayTraceStep);   

            commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, m_filteredReflections, material, (int)PassId.HitPointToReflections);
            
            // The Poisson blur fills pyramid level 0, which the loop below reduces from.
            commandBuffer.Blit(m_filteredReflections, m_reflectionTextures[0], material, (int)PassId.PoissonBlur);

            // Builds each level from the one above with a separable blur. A horizontal pass goes
            // from level mip-1 into a temporary sized for level mip, then a vertical pass goes
            // from that temporary into level mip.
            for (int mip = 1; mip < c_maxMip; mip++)
            {
                int inputMip = m_reflectionTextures[mip - 1];
                int passOffset = mip;

                // Allocated and released on every iteration because its size shrinks with each
                // level.
                commandBuffer.GetTemporaryRT(m_blurTexture, width >> passOffset, height >> passOffset, 0, FilterMode.Bilinear, RenderTextureFormat.ARGBHalf);

                commandBuffer.SetGlobalVector("_Axis", new Vector4(1.0f, 0.0f, 0.0f, 0.0f));
                // Tells the blur pass which level it reads, which is the source level, one below
                // mip.
                commandBuffer.SetGlobalFloat("_CurrentMipLevel", (float)(mip - 1));

                commandBuffer.Blit(inputMip, m_blurTexture, material, (int)PassId.Blur);

                commandBuffer.SetGlobalVector("_Axis", new Vector4(0.0f, 1.0f, 0.0f, 0.0f));

                // Now points at the target level, which the vertical pass writes.
                inputMip = m_reflectionTextures[mip];

                commandBuffer.Blit(m_blurTexture, inputMip, material, (int)PassId.Blur);

                commandBuffer.ReleaseTemporaryRT(m_blurTexture);
            }

            // Only level 0 is the Blit source. Coarser levels remain available to the shader
            // through their global texture names.
            commandBuffer.Blit(m_reflectionTextures[0], m_finalReflectionTexture, material, (int)PassId.CompositeSSR);

            // Full camera resolution regardless of eHalf, because this target holds the final
            // image.
            commandBuffer.GetTemporaryRT(m_tempTexture, camera.pixelWidth, camera.pixelHeight, 0, FilterMode.Point, RenderTextureFormat.ARGBHalf);

            // Composites into a temporary and then copies back, because the camera target is both
            // the input and the output of this step.
            commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, m_tempTexture, material, (int)PassId.CompositeFinal);
            commandBuffer.Blit(m_tempTexture, BuiltinRenderTextureType.CameraTarget);

            commandBuffer.ReleaseTemporaryRT(m_tempTexture);
        }
        /// <summary>
        /// Sets only material state, so nothing here alters the recorded command list. It covers
        /// quality values, setting values and camera-derived projection data.
        /// </summary>
        protected override void UpdateMaterialForCommandBuffer(PostProcessEffectCache effectCache, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
        {
            PostProcessCommandBuffer buffer = effectCache as PostProcessCommandBuffer;

            var ssrQuality = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceReflection;

            var material = buffer.BufferMaterial;
            var camera = buffer.CachedCamera;
            
            var ssrSetting = setting as PostProcessSetting_ScreenSpaceReflection;

            bool isHalfResolution = ssrQuality.Resolution == ESSRResolution.eHalf;
            int width = isHalfResolution == true ? camera.pixelWidth / 2 : camera.pixelWidth;
            int height = isHalfResolution == true ? camera.pixelHeight / 2 : camera.pixelHeight;

            material.SetInt("_RayStepSize", ssrQuality.RayStepSize);

            // Without an SSR setting, blending falls back to physically based and backface
            // reflections are turned off.
            var blendType = ssrSetting != null ? ssrSetting.Reflection.BlendType : ESSRBlendType.ePhysicallyBased;
            material.SetInt("_AdditiveReflection", blendType == ESSRBlendType.eAdditive ? 1 : 0);
            material.SetInt("_BilateralUpsampling", ssrQuality.BilateralUpsample ? 1 : 0);
            material.SetInt("_TreatBackfaceHitAsMiss", ssrQuality.TreatBackfaceHitAsMiss ? 1 : 0);
            bool reflectBackFaces = ssrSetting != null ? ssrSetting.Reflection.ReflectBackfaces : false;
            material.SetInt("_AllowBackwardsRays", reflectBackFaces ? 1 : 0);
            material.SetInt("_TraceBehindObjects", ssrQuality.TraceBehindObjects ? 1 : 0);
            material.SetInt("_MaxSteps", ssrQuality.RaytraceIterationCount);
            // Always 0 here.
            material.SetInt("_FullResolutionFiltering", 0);
            material.SetInt("_HalfResolution", ssrQuality.Resolution == ESSRResolution.eHalf ? 1 : 0);
            material.SetInt("_HighlightSuppression", ssrQuality.HighlightSuppression ? 1 : 0);

            // Horizontal pixel count divided by -2·tan(half fieldOfView), where fieldOfView is
            // Unity's vertical angle. Example: 1920 pixels wide at 90 degrees gives 1920 / (-2 ×
            // 1) = -960.
            float pixelsPerMeterAtOneMeter = (float)camera.pixelWidth / (-2.0f * (float)(Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f)));
            material.SetFloat("_PixelsPerMeterAtOneMeter", pixelsPerMeterAtOneMeter);

            float screenFade = ssrSetting != null ? ssrSetting.ScreenEdgeMask.Intensity : 0.0f;
            material.SetFloat("_ScreenEdgeFading", screenFade);
            float reflectionBlur = ssrSetting != null ? ssrSetting.Reflection.ReflectionBlur : 0.0f;
            material.SetFloat("_ReflectionBlur", reflectionBlur);

            float maxDistance = ssrSetting != null ? ssrSetting.Reflection.MaxReflectionDistance : 0.0f;
            material.SetFloat("_MaxRayTraceDistance", maxDistance);
            float fadeDiatance = ssrSetting != null ? ssrSetting.Intensity.FadeDistance : 0.0f;
            material.SetFloat("_FadeDistance", fadeDiatance);
            float layerThickness = ssrSetting != null ? ssrSetting.Reflection.WidthModifier : 0.0f;
            material.SetFloat("_LayerThickness", layerThickness);

            float ssrIntensity = ssrSetting != null ? ssrSetting.Intensity.ReflectionMultiplier : 0.0f; 
            material.SetFloat("_SSRMultiplier", ssrIntensity);
            float fresnelFade = ssrSetting != null ? ssrSetting.Intensity.FresnelFade : 0.0f;
            material.SetFloat("_FresnelFade", fresnelFade);
            float fresnelFadePower = ssrSetting != null ? ssrSetting.Intensity.FresnelFadePower : 0.0f;
            material.SetFloat("_FresnelFadePower", fresnelFadePower);

            // Unity's single-index Matrix4x4 accessor is column-major. So proj[0] is element
            // [0,0], proj[5] is [1,1], proj[2] is [2,0] and proj[6] is [2,1].
            var proj = camera.projectionMatrix;
            // Per-pixel scales in x and y plus offsets. Example: at 1080 rows with proj[5] = 1.732
            // (a 60 degree vertical FOV), the y scale is -2 / (1080 × 1.732) ≈ -0.00107.
            Vector4 ProjInfo = new Vector4((-2.0f / ((float)camera.pixelWidth * proj[0])), 
                                           (-2.0f / ((float)camera.pixelHeight * proj[5])), 
                                           ((1.0f - proj[2]) / proj[0]), 
                                           ((1.0f + proj[6]) / proj[5]));

            // An infinite far plane gives (near, -1, 1). Otherwise the value is (near·far,
            // near-far, far), so near 0.3 and far 1000 give (300, -999.7, 1000).
            Vector3 cameraClipInfo = float.IsPositiveInfinity(camera.farClipPlane) ? 
                                    new Vector3(camera.nearClipPlane, -1.0f, 1.0f) : 
                                    new Vector3(camera.nearClipPlane * camera.farClipPlane, camera.nearClipPlane - camera.farClipPlane, camera.farClipPlane);

            material.SetVector("_ReflectionBufferSize", new Vector2(width, height));
            material.SetVector("_ScreenSize", new Vector2(camera.pixelWidth, camera.pixelHeight));
            material.SetVector("_InvScreenSize", new Vector2(1.0f / (float)camera.pixelWidth, 1.0f / (float)camera.pixelHeight));
            material.SetVector("_ProjInfo", ProjInfo);
            material.SetVector("_CameraClipInfo", (Vector4)cameraClipInfo);
            
            // Maps normalized device coordinates to pixels: x = -1 becomes 0 and x = +1 becomes
            // pixelWidth (for example 1920), and likewise for y. z and w pass through unchanged.
            Matrix4x4 P;
            P = new Matrix4x4();
            P.SetRow(0, new Vector4((float)(camera.pixelWidth / 2.0f), 0.0f, 0.0f, (float)(camera.pixelWidth / 2.0f)));
            P.SetRow(1, new Vector4(0.0f, (float)(camera.pixelHeight / 2.0f), 0.0f, (float)(camera.pixelHeight / 2.0f)));
            P.SetRow(2, new Vector4(0.0f, 0.0f, 1.0f, 0.0f));
            P.SetRow(3, new Vector4(0.0f, 0.0f, 0.0f, 1.0f));

            // Applied after the projection, so a camera-space point multiplied by this matrix and
            // then divided by its w lands in pixel coordinates.
            Matrix4x4 projectToPixelMatrix = P * proj;

            material.SetMatrix("_ProjectToPixelMatrix", projectToPixelMatrix);
            material.SetMatrix("_WorldToCameraMatrix", camera.worldToCameraMatrix);
            // Inverse of the view matrix, recomputed on every update.
            material.SetMatrix("_CameraToWorldMatrix", camera.worldToCameraMatrix.inverse);
        }
       
        /// <summary>
        /// Always false. This effect draws only through its command buffer, and RenderEffect below
        /// is empty.
        /// </summary>
        public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
        {
            return false;
        }

        public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
        {
        }
    }
}
