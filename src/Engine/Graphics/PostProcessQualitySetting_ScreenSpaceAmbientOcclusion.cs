/*
 * Quality options the SSAO effect reads: Downsampling halves occlusion target size, SampleCount
 * picks the shader sample value, OcclusionSource picks estimation and blur passes.
 */
using UnityEngine;


namespace Engine.Graphics
{
    public class PostProcessQualitySetting_ScreenSpaceAmbientOcclusion : PostProcessQualitySetting
    {
        public bool Downsampling;
        /// <summary>
        /// eVariable matches no switch case, so the shader sample value stays 3.
        /// </summary>
        public PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount SampleCount = PostProcessEffect_ScreenSpaceAmbientOcclusion.ESampleCount.eMedium;
        public PostProcessEffect_ScreenSpaceAmbientOcclusion.EOcclusionSource OcclusionSource = PostProcessEffect_ScreenSpaceAmbientOcclusion.EOcclusionSource.eDepthNormalsTexture;
    }

}
