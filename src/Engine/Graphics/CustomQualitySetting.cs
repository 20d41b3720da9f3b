/*
 * Holds one quality level for each of eight graphics features as a mutable value type, so
 * assigning it to another variable copies every level instead of sharing them.
 */
namespace Engine.Graphics
{
    public struct CustomQualitySetting
    {
        public BloomQualityLevels BloomQuality { get; set; }
        public CTAAQualityLevels CTAAQuality { get; set; }
        public DepthOfFieldQualityLevels DepthOfFieldQuality { get; set; }
        public ColourGradingQualityLevels ColourGradingQuality { get; set; }
        public VignetteQualityLevels VignetteQuality { get; set; }
        public SSAOQualityLevels SSAOQuality { get; set; }
        public LightingQualityLevels LightingQuality { get; set; }
        public ShadowQualityLevels ShadowQuality { get; set; }
    }
}
