//------------------------------------------------------------------------------------------
// SSAO Pass 1 : Occlusion estimation based on camera depth texture only (not the 
//               normals) this approach is often referred to as HDAO. 
// SSAO Pass 2 : Occlusion estimation based on camera depth and the depth normals texture.
// SSAO Pass 3 : Occlusion estimation based on data in the g-buffer (Unity5 only).

// SSAO Reconstruct and Smooth Pass 1 (Using camera depth texture).
// SSAO Reconstruct and Smooth Pass 2 (Using camera depth and depth normals textures).
// SSAO Reconstruct and Smooth Pass 3 (Using g-buffer).

// SSAO occlusion combiner that only applies to ambient lighting.
// SSAO occlusion combiner that can be used beyond the deferred ambient pass. For example 
// it can be used for Forward rendering or with some custom lighting model.
//------------------------------------------------------------------------------------------
// Shader: Hidden/CmPostProcess/ScreenSpaceAmbientOcclusion
//------------------------------------------------------------------------------------------
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
//------------------------------------------------------------------------------------------
namespace Engine.Graphics
{

/// <summary>
/// Full-screen ambient occlusion effect. It renders through a per-camera command buffer, while the
/// immediate RenderEffect path stays inactive.
/// </summary>
public class PostProcessEffect_ScreenSpaceAmbientOcclusion : PostProcessEffect
{
    //------------------------------------------------------------------------------------------
    public enum EOcclusionSource
    {
        eDepthTexture,
        eDepthNormalsTexture,
        eGBuffer
    }

    //------------------------------------------------------------------------------------------
    public enum ESampleCount
    {
        eLowest,
        eLow,
        eMedium,
        eHigh,
        eVariable
    }

    //------------------------------------------------------------------------------------------
    private enum EPassId
    {
        /// <summary>
        /// These values are used as shader pass indices, so their order has to match the pass order
        /// in the shader.
        /// </summary>
        OcclusionEstimationCameraDepth = 0,
        OcclusionEstimationCameraDepthNormal = 1,
        OcclusionEstimationGBuffer = 2,
        NoiseReductionCameraDepthNormalPass1 = 3,
        NoiseReductionGBufferPass1 = 4,
        NoiseReductionCameraDepthNormalPass2 = 5,
        NoiseReductionGBufferPass2 = 6,
        OcclusionCombiner = 7,
        OcclusionCombinerAmbientOnly = 8,
        /// <summary>
        /// Pass 9 is selected only when the setting's DebugMode is set.
        /// </summary>
        DebugView = 9
    }

    //------------------------------------------------------------------------------------------
    public readonly static int[] c_sampleCountValues = { 3, 6, 12, 20 };

    //------------------------------------------------------------------------------------------
    private Shader m_ambientOcclusionShader;
    private Material m_ambientOcclusionMaterialForImageEffect;
    //------------------------------------------------------------------------------------------
    private static PostProcessTemporaryRenderTargetInfo s_quarterSourceSizeR8Info;
    /// <summary>
    /// Shared by every instance. IsEffectSupported_Extra may switch the format of both entries to
    /// ARGB32.
    /// </summary>
    private static PostProcessTemporaryRenderTargetInfo s_matchingSourceSizeR8Info;
    //------------------------------------------------------------------------------------------

    //------------------------------------------------------------------------------------------
    public PostProcessEffect_ScreenSpaceAmbientOcclusion()
    {
    }

    //------------------------------------------------------------------------------------------
    static PostProcessEffect_ScreenSpaceAmbientOcclusion()
    {
        // A scale of 1.0 on each axis gives a target the same size as the source.
        s_matchingSourceSizeR8Info = new PostProcessTemporaryRenderTargetInfo(true, true, 1.0f, 1.0f, 
                                                                              RenderTextureFormat.R8);
        // Occlusion is a linear scalar, so sRGB conversion must not be applied on read or write.
        s_matchingSourceSizeR8Info.m_readWriteMode = RenderTextureReadWrite.Linear;
        //
        s_quarterSourceSizeR8Info = new PostProcessTemporaryRenderTargetInfo(true, true, 0.5f, 0.5f,
                                                                             RenderTextureFormat.R8);
        // The "quarter" name refers to area: halving each axis leaves a quarter of the pixels.
        s_quarterSourceSizeR8Info.m_readWriteMode = RenderTextureReadWrite.Linear;
    }

    //------------------------------------------------------------------------------------------
    public override bool RequiresDepthSupport()
    {
        return false;
    }

    //------------------------------------------------------------------------------------------
    public override bool RequiresHDRSupport()
    {
        return false;
    }

    //------------------------------------------------------------------------------------------
    public override bool RequiresComputeShaderSupport()
    {
        return false;
    }

    //------------------------------------------------------------------------------------------
    public override void Initialise(PostProcessManager postProcessManager)
    {
        base.Initialise(postProcessManager);

        // When the effect is unsupported no material is created, so any later use has to be
        // skipped by the supported check.
        if (!m_effectSupported) return;

        m_ambientOcclusionMaterialForImageEffect = new Material(m_ambientOcclusionShader);
        // DontSave keeps the material out of scene serialization. Because of that it has to be
        // destroyed explicitly in Shutdown.
        m_ambientOcclusionMaterialForImageEffect.hideFlags = HideFlags.DontSave;
    }

    //------------------------------------------------------------------------------------------
    protected override void CreateShaders()
    {
        //Hidden/CmPostProcess/ScreenSpaceAmbientOcclusion
        m_ambientOcclusionShader = Shader.Find("Hidden/CmPostProcess/ScreenSpaceAmbientOcclusion");
    }

    //------------------------------------------------------------------------------------------
    protected override bool IsEffectSupported_Extra()
    {
        // A missing shader means Shader.Find returned null. Either that or an unsupported shader
        // disables the whole effect.
        if (m_ambientOcclusionShader == null || !m_ambientOcclusionShader.isSupported) return false;

        // Devices without R8 render textures fall back to ARGB32. Only one channel carries the
        // occlusion value, so the rest of the memory is unused.
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8))
        {
            // Fallback to ARGB32 if R8 is not supported
            s_matchingSourceSizeR8Info.m_format = RenderTextureFormat.ARGB32;
            s_quarterSourceSizeR8Info.m_format = RenderTextureFormat.ARGB32;
        }

        return true;
    }

    //------------------------------------------------------------------------------------------
    public override void Shutdown()
    {
        if (m_ambientOcclusionMaterialForImageEffect != null) {
            // DestroyImmediate is used because this material was created at runtime with DontSave.
            Object.DestroyImmediate(m_ambientOcclusionMaterialForImageEffect);
        }
        m_ambientOcclusionMaterialForImageEffect = null;

        base.Shutdown();
    }

    //------------------------------------------------------------------------------------------
    protected override PostProcessCommandBuffer CreateCommandBuffer(Camera camera)
    {
        // The buffer runs at BeforeReflections, so the ambient-only occlusion lands before deferred lighting resolves.
        return new AOCommandBuffer(camera, "SSAO", CameraEvent.BeforeReflections, m_ambientOcclusionShader);
    }
    
    //------------------------------------------------------------------------------------------
    protected override bool IsUsingCommandBuffers(Camera camera, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
    {
        var settingSSAO = setting as PostProcessSetting_ScreenSpaceAmbientOcclusion;
        var qualitySSAO = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceAmbientOcclusion;

        // Command buffers are used only when both the per-scene setting and the quality preset
        // enable the effect. If either cast fails, this dereferences null.
        bool useCommandBuffer = settingSSAO.m_settingEnabled && qualitySSAO.Enabled;

        if (useCommandBuffer)
            return true;
        else
            return false;
    }

    //------------------------------------------------------------------------------------------
    public override DepthTextureMode GetCameraDepthTextureMode(PostProcessQualitySetting ppQualitySetting)
    {
        var qualitySSAO = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceAmbientOcclusion;
        // The depth-only source needs only camera depth. The depth-normals and g-buffer sources
        // both request the DepthNormals texture.
        if (qualitySSAO.OcclusionSource == EOcclusionSource.eDepthTexture)
            return DepthTextureMode.Depth;
        else
            return DepthTextureMode.DepthNormals;
    }

    //------------------------------------------------------------------------------------------
    public override bool IsRenderEffectActive(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera)
    {
        // Always false, so the effect only takes the command-buffer route.
        return false;
    }

    //------------------------------------------------------------------------------------------
    public override void RenderEffect(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting, Camera camera, VFXCameraAttachment vfxAttachment, RenderTexture source, RenderTexture destination)
    {
    }

    //------------------------------------------------------------------------------------------
    protected override void UpdateMaterialForCommandBuffer(PostProcessEffectCache effectCache, PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
    {
        var ppCmdBuffer = effectCache as PostProcessCommandBuffer;
        var aoSetting = setting as PostProcessSetting_ScreenSpaceAmbientOcclusion;
        var aoQualitySetting = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceAmbientOcclusion;

        // The values are written to the command buffer's own material, not to
        // m_ambientOcclusionMaterialForImageEffect.
        UpdateAOMaterialProperties(ppCmdBuffer.BufferMaterial, aoSetting, aoQualitySetting);
    }

    //------------------------------------------------------------------------------------------
    private void UpdateAOMaterialProperties(Material material, 
                                            PostProcessSetting_ScreenSpaceAmbientOcclusion setting, 
                                            PostProcessQualitySetting_ScreenSpaceAmbientOcclusion aoQualitySetting)
    {
        // With no setting, both intensity and radius fall back to 0.
        float intensity = (setting != null) ? setting.Intensity : 0.0f;
        float radius = (setting != null) ? setting.Radius : 0.0f;

        material.SetFloat("_Intensity", intensity);
        material.SetFloat("_Radius", radius);
        // Half-resolution occlusion tells the shader to sample at 0.5 scale.
        material.SetFloat("_TargetScale", aoQualitySetting.Downsampling ? 0.5f : 1.0f);

        // eVariable, or any unlisted value, keeps this default of 3.
        int sampleIndex = 3;

        switch (aoQualitySetting.SampleCount)
        {
            case ESampleCount.eLowest:
                sampleIndex = 3;
                break;
            case ESampleCount.eLow:
                sampleIndex = 5;
                break;
            case ESampleCount.eMedium:
                sampleIndex = 7;
                break;
            case ESampleCount.eHigh:
                sampleIndex = 13;
                break;
        }

        // The shader receives these indices (3, 5, 7, 13), not the values from
        // c_sampleCountValues.
        material.SetInt("_SampleCount", sampleIndex);
    }

    //------------------------------------------------------------------------------------------
    private void ExecuteAOPass(RenderTexture source, RenderTexture destination, 
                               PostProcessSetting_ScreenSpaceAmbientOcclusion setting,
                               PostProcessQualitySetting_ScreenSpaceAmbientOcclusion aoQualitySetting)
    {
        // Scales the second pair of blur offsets so they cover the same screen distance when the
        // target is half size.
        int blurDownsampleScale = (aoQualitySetting.Downsampling) ? 2 : 1;

        // The estimation target is half size only when downsampling. Every later blur target is
        // half size whatever the setting.
        PostProcessTemporaryRenderTarget occlusionTarget = Manager.GetTemporaryRenderTarget(
            aoQualitySetting.Downsampling ? s_quarterSourceSizeR8Info : s_matchingSourceSizeR8Info, source);

        // Estimate ambient occlusion either via camera depth texture, depth normals texture, or g-buffer normals.
        // Pass 0 | DepthTexCameraDepth : Estimate the Ambient Occlusion value using the camera 
        //                                depth texture and store it into the single channel
        //                                of the render target.
        // Pass 1 | DepthNormTexCameraDepthNormals : Estimate the Ambient Occlusion value using the adaptive
        //                                           depth normals texture and store it into the 
        //                                           single channel of the render target.
        // Pass 2 | OcclusionEstimationGBuffer : Estimate the Ambient Occlusion using the g-buffer normals and 
        //                                        camera depth texture and store the value into
        //                                        the single channel of the render target.
        EPassId occlusionEstimationPass = (aoQualitySetting.OcclusionSource == EOcclusionSource.eDepthTexture) ? 
                                          EPassId.OcclusionEstimationCameraDepth : EPassId.OcclusionEstimationCameraDepthNormal;

        // The g-buffer source overrides the choice made on the previous line.
        if (aoQualitySetting.OcclusionSource == EOcclusionSource.eGBuffer) occlusionEstimationPass = EPassId.OcclusionEstimationGBuffer;

        // The source is null because the pass reads camera textures through globals and not from
        // _MainTex.
        UnityEngine.Graphics.Blit(null, occlusionTarget.m_renderTarget, m_ambientOcclusionMaterialForImageEffect, (int)occlusionEstimationPass);

        //---------------------------------------------------------
        // Blur the generated occlusion (horizontal then vertical, 
        // we use 2 extra buffers at half resolution.
        //---------------------------------------------------------
        // Pass 3/4 | NoiseReductionCameraDepthNormalPass1 / NoiseReductionGBufferPass1 : First noise 
        //                                                    reduction pass, for the depth normal 
        //                                                    and the g-buffer based occlusion 
        //                                                    estimation respectively.
        // Pass 5/6 | NoiseReductionCameraDepthNormalPass2 / NoiseReductionGBufferPass2 : Second noise 
        //                                                      reduction pass, for the depth normal 
        //                                                      and the g-buffer based occlusion 
        //                                                      estimation respectively.
        EPassId blurPass1 = (aoQualitySetting.OcclusionSource == EOcclusionSource.eGBuffer) ? 
                            EPassId.NoiseReductionGBufferPass1 : EPassId.NoiseReductionCameraDepthNormalPass1;
        EPassId blurPass2 = (aoQualitySetting.OcclusionSource == EOcclusionSource.eGBuffer) ? 
                            EPassId.NoiseReductionGBufferPass2 : EPassId.NoiseReductionCameraDepthNormalPass2;
        //
        PostProcessTemporaryRenderTarget temporaryBlurTarget1 = Manager.GetTemporaryRenderTarget(
            s_quarterSourceSizeR8Info, source);
        //
        m_ambientOcclusionMaterialForImageEffect.SetVector("_BlurVector", Vector2.right * 2);
        // The first blur pass runs horizontally and then vertically, with a stride of 2 texels.
        UnityEngine.Graphics.Blit(occlusionTarget.m_renderTarget, temporaryBlurTarget1.m_renderTarget, 
                      m_ambientOcclusionMaterialForImageEffect, (int)blurPass1);
        //
        Manager.ReleaseTemporaryRenderTarget(ref occlusionTarget);
        // Each input is released before a new target is acquired, so at most two occlusion targets
        // exist at any moment.
        occlusionTarget = Manager.GetTemporaryRenderTarget(s_quarterSourceSizeR8Info, source);

        // When downsampling, the vertical stride becomes 2*2=4, while the horizontal stride stays
        // at 2.
        m_ambientOcclusionMaterialForImageEffect.SetVector("_BlurVector", Vector2.up * 2 * blurDownsampleScale);
        UnityEngine.Graphics.Blit(temporaryBlurTarget1.m_renderTarget, occlusionTarget.m_renderTarget, 
                      m_ambientOcclusionMaterialForImageEffect, (int)blurPass1);
        //
        Manager.ReleaseTemporaryRenderTarget(ref temporaryBlurTarget1);
        temporaryBlurTarget1 = Manager.GetTemporaryRenderTarget(s_quarterSourceSizeR8Info, source);

        // The second, finer blur pass uses stride 1, or 2 when downsampling.
        m_ambientOcclusionMaterialForImageEffect.SetVector("_BlurVector", Vector2.right * blurDownsampleScale);
        UnityEngine.Graphics.Blit(occlusionTarget.m_renderTarget, temporaryBlurTarget1.m_renderTarget, 
                      m_ambientOcclusionMaterialForImageEffect, (int)blurPass2);
        //
        Manager.ReleaseTemporaryRenderTarget(ref occlusionTarget);
        occlusionTarget = Manager.GetTemporaryRenderTarget(s_quarterSourceSizeR8Info, source);

        m_ambientOcclusionMaterialForImageEffect.SetVector("_BlurVector", Vector2.up * blurDownsampleScale);
        UnityEngine.Graphics.Blit(temporaryBlurTarget1.m_renderTarget, occlusionTarget.m_renderTarget, 
                      m_ambientOcclusionMaterialForImageEffect, (int)blurPass2);
        //
        Manager.ReleaseTemporaryRenderTarget(ref temporaryBlurTarget1);

        // Send the occlusion result to the material used in the final combiner pass.
        m_ambientOcclusionMaterialForImageEffect.SetTexture("_OcclusionTexture", occlusionTarget.m_renderTarget);

        // Pass 7 | OcclusionCombiner : Final combiner pass when ambient occlusion is applied 
        //                               to all forward renderered object and deferred ambient.
        // Pass 9 | DebugView : Shows the occlusion result when debug mode is enabled.
        EPassId currentCombinerPass = setting != null && setting.DebugMode ? EPassId.DebugView : EPassId.OcclusionCombiner;
        // The occlusion texture must stay alive through this combine, which is why it is released
        // only afterwards.
        UnityEngine.Graphics.Blit(source, destination, m_ambientOcclusionMaterialForImageEffect, (int)currentCombinerPass);
        //
        Manager.ReleaseTemporaryRenderTarget(ref occlusionTarget);
    }

    //------------------------------------------------------------------------------------------
    protected override void BuildCommandsForCommandBuffer(PostProcessEffectCache effectCache, PostProcessSetting setting, 
                                                          PostProcessQualitySetting ppQualitySetting)
    {
        var commandBufferCache = effectCache as PostProcessCommandBuffer;
        var qualitySetting = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceAmbientOcclusion;

        //---------------------------------------------------------
        // The AO Algorithm. Consist of the following 3 steps :
        //
        // SSAO Pass 1 : Occlusion estimation based on camera depth texture only (not the 
        //               normals) this approach is often referred to as HDAO. This shader 
        //               pass renders into a half resolution target.
        //
        // SSAO Pass 2 : Blur pass that removes noise, obviously in any noise reduction aglorithm 
        //               care must be taken to blur the signal of interest and get rid 
        //               of the noise while preserving edges. In this instance because 
        //               we are dealing with real values (ambient occlusion) rather 
        //               than color values, the blur is sensitive to depth discontinuities, 
        //               a concept commonly referred to as as a bilateral blur. Bilateral 
        //               blurs take into account the spatial closeness of the pixels and 
        //               intensity closeness (of the color associated with that pixel).
        //
        // SSAO Pass 3 : Final combiner pass (SSAO plus color texture).
        //---------------------------------------------------------
        var sourceCamera = commandBufferCache.CachedCamera;
        // Fetch a targets required with this post processor
        var cmdBuffer = commandBufferCache.Commands;
        var aoMat = commandBufferCache.BufferMaterial;
        // The targets are sized from the camera's pixel rect, not from any source texture.
        int width = sourceCamera.pixelWidth, height = sourceCamera.pixelHeight;

        // Integer division: a 1921-pixel width at half resolution gives 960.
        int blurDownSample = (qualitySetting.Downsampling) ? 2 : 1;
        RenderTextureFormat rFormat = RenderTextureFormat.R8;

        // This mirrors the R8 fallback in IsEffectSupported_Extra.
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8))
            rFormat = RenderTextureFormat.ARGB32;

        const RenderTextureReadWrite readWrite = RenderTextureReadWrite.Linear;
        const FilterMode Filter = FilterMode.Bilinear;

        int OccInt = Shader.PropertyToID("_OcclusionTexture");
        // The property ID doubles as the temporary RT name, so the final pass can read this result
        // as _OcclusionTexture.
        cmdBuffer.GetTemporaryRT(OccInt, width / blurDownSample, height / blurDownSample, 0, Filter, rFormat, readWrite);

        // The passes follow OcclusionSource; the g-buffer passes are used only when the camera renders deferred.
        bool useGBuffer = qualitySetting.OcclusionSource == EOcclusionSource.eGBuffer &&
                          sourceCamera.actualRenderingPath == RenderingPath.DeferredShading;
        EPassId estimationPass = useGBuffer ? EPassId.OcclusionEstimationGBuffer :
                                 (qualitySetting.OcclusionSource == EOcclusionSource.eDepthTexture) ?
                                 EPassId.OcclusionEstimationCameraDepth : EPassId.OcclusionEstimationCameraDepthNormal;
        int blurPass1 = (int)(useGBuffer ? EPassId.NoiseReductionGBufferPass1 : EPassId.NoiseReductionCameraDepthNormalPass1);
        int blurPass2 = (int)(useGBuffer ? EPassId.NoiseReductionGBufferPass2 : EPassId.NoiseReductionCameraDepthNormalPass2);
        cmdBuffer.Blit(null, OccInt, aoMat, (int)estimationPass);

        int BlurInt = Shader.PropertyToID("_OcclusionBlurTexture");
        cmdBuffer.GetTemporaryRT(BlurInt, width / blurDownSample, height / blurDownSample, 0, Filter, rFormat, readWrite);
        cmdBuffer.SetGlobalVector("_BlurVector", Vector2.right * 2);
        // blurPass1 is the first blur. _BlurVector is set globally, so it is visible to
        // every material.
        cmdBuffer.Blit(OccInt, BlurInt, aoMat, blurPass1);
        cmdBuffer.ReleaseTemporaryRT(OccInt);

        // The same ID is reacquired, which gives a fresh target to ping-pong into.
        cmdBuffer.GetTemporaryRT(OccInt, width / blurDownSample, height / blurDownSample, 0, Filter, rFormat, readWrite);
        cmdBuffer.SetGlobalVector("_BlurVector", Vector2.up * 2 * blurDownSample);
        cmdBuffer.Blit(BlurInt, OccInt, aoMat, blurPass1);
        cmdBuffer.ReleaseTemporaryRT(BlurInt);

        cmdBuffer.GetTemporaryRT(BlurInt, width / blurDownSample, height / blurDownSample, 0, Filter, rFormat, readWrite);
        cmdBuffer.SetGlobalVector("_BlurVector", Vector2.right * blurDownSample);
        // blurPass2 is the second blur.
        cmdBuffer.Blit(OccInt, BlurInt, aoMat, blurPass2);
        cmdBuffer.ReleaseTemporaryRT(OccInt);

        cmdBuffer.GetTemporaryRT(OccInt, width / blurDownSample, height / blurDownSample, 0, Filter, rFormat, readWrite);
        cmdBuffer.SetGlobalVector("_BlurVector", Vector2.up * blurDownSample);
        cmdBuffer.Blit(BlurInt, OccInt, aoMat, blurPass2);
        cmdBuffer.ReleaseTemporaryRT(BlurInt);

        // The mesh is static and built once, then shared by every instance and every camera.
        if (m_quadMesh == null)
        {
            m_quadMesh = new Mesh();

            // Use single mesh to blit with double-buffers bound
            // Split into 2 draws due to limitations of CommandBuffer.SetRenderTarget
            m_quadMesh.SetVertices(new List<Vector3>(c_quadMeshVerts));
            m_quadMesh.SetUVs(0, new List<Vector2>(c_quadMeshUVs));
            m_quadMesh.SetTriangles(c_quadMeshTriangles, 0);
        }

        // Pass 8 is the ambient-only combiner, drawn into GBuffer0 and the camera target together.
        int finalPassIndex = 8;
        RenderTargetIdentifier[] finalRenderers = { BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.CameraTarget };
        // Binding two colour targets at once is done through SetRenderTarget with an array. A
        // plain Blit would write to only one of them.
        cmdBuffer.SetRenderTarget(finalRenderers, BuiltinRenderTextureType.CameraTarget);
        // This rebinds the final blurred result, which replaces the temporary RT that was last
        // bound under this name.
        cmdBuffer.SetGlobalTexture("_OcclusionTexture", OccInt);
        // An identity matrix is used, so the shader has to place the 0..1 quad over the full
        // screen by itself.
        cmdBuffer.DrawMesh(m_quadMesh, Matrix4x4.identity, aoMat, 0, finalPassIndex);
        cmdBuffer.ReleaseTemporaryRT(OccInt);
    }

    //------------------------------------------------------------------------------------------
    private class AOCommandBuffer : PostProcessCommandBuffer
    {
        //------------------------------------------------------------------------------------------
        public AOCommandBuffer(Camera camera, string bufferName, CameraEvent cameraEvent, Shader shader) : 
               base(camera, bufferName, cameraEvent, shader)
        {
        }

        //------------------------------------------------------------------------------------------
        protected override bool TestForChanges(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
        {
            // AO Specific
            bool changes = base.TestForChanges(setting, ppQualitySetting);
            var qualitySetting = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceAmbientOcclusion;

            // Downsampling changes the sizes of the temporary RTs that get baked into the buffer,
            // so a toggle forces a rebuild.
            changes |= (qualitySetting.Downsampling != m_cachedDownsampling);

            return changes;
        }

        //------------------------------------------------------------------------------------------
        protected override void CacheCurrentValues(PostProcessSetting setting, PostProcessQualitySetting ppQualitySetting)
        {
            base.CacheCurrentValues(setting, ppQualitySetting);

            var qualitySetting = ppQualitySetting as PostProcessQualitySetting_ScreenSpaceAmbientOcclusion;

            // This must match the value tested in TestForChanges, or the buffer would rebuild
            // every frame or never.
            m_cachedDownsampling = qualitySetting.Downsampling;
        }

        //------------------------------------------------------------------------------------------
        private bool m_cachedDownsampling;
    };

    //------------------------------------------------------------------------------------------
    // Static vertices of a quad mesh for use in double-buffered CommandBuffer passes
    private static readonly Vector3[] c_quadMeshVerts = {
        new Vector3 (1f, 1f, 0.1f),
        new Vector3 (1f, 0f, 0.1f),
        new Vector3 (0f, 1f, 0.1f),
        new Vector3 (0f, 0f, 0.1f) };

    // Static uvs of the same quad mesh
    private static readonly Vector2[] c_quadMeshUVs = { new Vector2 (1f, 1f), new Vector2 (1f, 0f), new Vector2 (0f, 1f), new Vector2 (0f, 0f) };
    /// <summary>
    /// Two triangles share vertices 1 and 2 to cover the unit quad.
    /// </summary>
    private static readonly int[] c_quadMeshTriangles = { 0, 1, 2, 2, 1, 3 };

    // Static cached quad mesh
    private static Mesh m_quadMesh;
}
//------------------------------------------------------------------------------------------
}
