// Stand-in for the engine's SystemInfo: what the engine reports of the machine's graphics. No
// graphics card is here: the renderer is the engine stand-in's plain one, which draws nothing and
// accepts every feature it is asked for, as a shader model 5.0 device.
namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static int graphicsDeviceID
        {
            get { return 0; }
        }

        public static int graphicsShaderLevel
        {
            get { return 50; }
        }

        public static bool supportsComputeShaders
        {
            get { return true; }
        }

        public static bool supportsRenderTextures
        {
            get { return true; }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }
    }
}
