// Stand-in for the engine's QualitySettings. Plain: the project's quality levels are not loaded, so
// the levels are the engine's default list, starting at the first; the settings keep what they are
// set to.
namespace UnityEngine
{
    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public sealed class QualitySettings : Object
    {
        private static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        private static int s_level;

        private QualitySettings()
        {
        }

        public static string[] names
        {
            get { return (string[])s_names.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index)
        {
            if (index < 0 || index >= s_names.Length)
                return;
            s_level = index;
        }

        public static int vSyncCount { get; set; }

        public static int pixelLightCount { get; set; }

        public static int masterTextureLimit { get; set; }

        public static AnisotropicFiltering anisotropicFiltering { get; set; }

        public static bool realtimeReflectionProbes { get; set; }

        public static float lodBias { get; set; }

        public static int particleRaycastBudget { get; set; }

        public static ShadowResolution shadowResolution { get; set; }

        public static float shadowDistance { get; set; }

        public static int shadowCascades { get; set; }
    }
}
