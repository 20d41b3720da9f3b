/*
 * Quality-level and rendering-stage enumerations for graphics settings, plus ILightQualityOwner,
 * through which an object hands out its LightQuality.
 */
namespace Engine.Graphics
{
    public enum LightingQualityLevels
    {
        Low,
        Medium,
        High,
    }

    public enum ColourGradingQualityLevels
    {
        Normal,
        High,
        VeryHigh,
    }

    public enum ShadowQualityLevels
    {
        Low,
        Medium,
        High,
    }

    public enum DepthOfFieldQualityLevels
    {       
        Low,
        Medium,
        High,
    }

    public enum VignetteQualityLevels
    {
        Low,
        High,
    }

    /// <summary>
    /// Bloom, SSAO, CTAA and Vsync put Off at 0, so a default value turns the effect off; the other
    /// quality enums default to their lowest level instead.
    /// </summary>
    public enum BloomQualityLevels
    {
        Off,
        Low,
        Medium,
        High,
    }

    public enum SSAOQualityLevels
    {
        Off,
        Low,
        Medium,
        High,
    }

    public enum CTAAQualityLevels
    {
        Off,
        Low,
        High,
    }

    public enum VsyncQualityLevels
    {
        Off,
        On,
    }

    public enum EFormatMapping
    {
        eHDRtoHDR,
        eHDRtoLDR,
        eLDRtoLDR,
        eUndefined
    }

    public enum ELightQualityLevel
    {
        eLow,
        eMedium,
        eHigh
    }

    public enum EStage
    {
        ePreTransparent,
        ePostTransparent,
        /// <summary>
        /// Max equals 2, the number of stages after ePreTransparent = 0 and ePostTransparent = 1.
        /// </summary>
        Max
    };

    public interface ILightQualityOwner
    {
        LightQuality GetLightQuality();
    }

    public enum QualityPresetsPC
    {
        Low,
        Medium,
        High,
        Ultra,
        Custom,
    }

    /// <summary>
    /// Unlike QualityPresetsPC, this starts with eOff = 0 and has platform entries, which puts
    /// eCustom at 7.
    /// </summary>
    public enum QualityPresets
    {
        eOff,
        eLow,
        eMedium,
        eHigh,
        eUltra,
        eXBoxOne,
        ePS4,
        eCustom,
    }
}
