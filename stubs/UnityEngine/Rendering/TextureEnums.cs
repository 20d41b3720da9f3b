// Stand-in for the engine's texture enums: pixel formats, filtering and wrapping.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        DefaultHDR = 9,
        RGHalf = 13,
        R8 = 16
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1
    }
}
