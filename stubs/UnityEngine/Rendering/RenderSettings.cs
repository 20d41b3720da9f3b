// Stand-in for the engine's RenderSettings: a scene's lighting and fog settings. Scene assets are
// not loaded, so they are the engine's defaults until the code sets them.
namespace UnityEngine
{
    public sealed class RenderSettings : Object
    {
        private RenderSettings()
        {
        }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    }
}
