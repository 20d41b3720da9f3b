// Stand-in for the engine's GL immediate-mode drawing. Plain: there is no GPU, so the matrices,
// primitives and clears that the code sends have nothing to draw on and are let go.
namespace UnityEngine
{
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void MultiTexCoord2(int unit, float x, float y)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}
