// Stand-in for the engine's SystemInfo, its render texture part: the plain renderer accepts every
// render texture format, as it accepts every feature it is asked for.
namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return supportsRenderTextures;
        }
    }
}
