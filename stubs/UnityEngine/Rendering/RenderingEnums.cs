// Stand-in for the engine's UnityEngine.Rendering enums: camera events where command buffers run,
// built-in render targets, and the blend, cull and shadow settings that materials and renderers take.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        AfterFinalPass = 9,
        BeforeReflections = 21
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CameraTarget = 2,
        GBuffer0 = 10
    }

    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    public enum CullMode
    {
        Off = 0,
        Back = 2
    }

    public enum ShadowCastingMode
    {
        On = 1
    }
}
