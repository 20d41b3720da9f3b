// Stand-in for the engine's GL immediate-mode drawing. Plain: there is no GPU; it keeps the matrix
// stack and the vertices of the primitive being built (dropped at End, with nothing to draw on),
// and a clear sets the colour the active render target holds.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GL
    {
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        private static readonly Stack<Matrix4x4[]> s_stack = new Stack<Matrix4x4[]>();
        private static readonly List<Vector3> s_vertices = new List<Vector3>();
        private static readonly Vector3[] s_texCoords = new Vector3[8];
        private static int s_mode = -1;

        private static Matrix4x4 s_modelview = Matrix4x4.identity;

        private static Matrix4x4 s_projection = Matrix4x4.identity;

        public static void PushMatrix()
        {
            s_stack.Push(new[] { s_modelview, s_projection });
        }

        public static void PopMatrix()
        {
            if (s_stack.Count == 0)
                return;
            Matrix4x4[] saved = s_stack.Pop();
            s_modelview = saved[0];
            s_projection = saved[1];
        }

        /// <summary>Sets up a projection mapping 0..1 in x and y to the whole target.</summary>
        public static void LoadOrtho()
        {
            s_modelview = Matrix4x4.identity;
            s_projection = Matrix4x4.Ortho(0.0f, 1.0f, 0.0f, 1.0f, -1.0f, 100.0f);
        }

        public static void Begin(int mode)
        {
            s_mode = mode;
            s_vertices.Clear();
        }

        public static void End()
        {
            s_mode = -1;
            s_vertices.Clear();
        }

        public static void Vertex3(float x, float y, float z)
        {
            if (s_mode >= 0)
                s_vertices.Add(s_modelview.MultiplyPoint(new Vector3(x, y, z)));
        }

        public static void TexCoord2(float x, float y)
        {
            s_texCoords[0] = new Vector3(x, y, 0.0f);
        }

        public static void MultiTexCoord2(int unit, float x, float y)
        {
            if (unit >= 0 && unit < s_texCoords.Length)
                s_texCoords[unit] = new Vector3(x, y, 0.0f);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture active = RenderTexture.active;
            if (clearColor && active != null)
                active.m_clearColor = backgroundColor;
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1.0f);
        }
    }
}
