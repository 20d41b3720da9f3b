// Stand-in for the engine's Light. Plain: nothing is lit; a light keeps its kind, colour and settings.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1.0f;

        public float range { get; set; } = 10.0f;

        public float spotAngle { get; set; } = 30.0f;

        public LightShadows shadows { get; set; }

        public float shadowStrength { get; set; } = 1.0f;

        public int cullingMask { get; set; } = -1;
    }
}
