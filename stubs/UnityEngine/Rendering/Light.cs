// Stand-in for the engine's Light. Plain: nothing is lit; a light keeps its shadow setting.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public LightShadows shadows { get; set; }
    }
}
