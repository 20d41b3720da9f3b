// Stand-in for the engine's GL immediate-mode drawing. Plain: there is no GPU; it keeps the matrix
// stack and the vertices of the primitive being built (dropped at End, with nothing to draw on),
// and a clear sets the colour the active render target holds.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        private static readonly Stack<Matrix4x4[]> s_stack = new Stack<Matrix4x4[]>();
        private static readonly List<Vector3> s_vertices = new List<Vector3>();
        private static readonly Vector3[] s_texCoords = new Vector3[8];
        private static int s_mode = -1;

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        private static Matrix4x4 s_projection = Matrix4x4.identity;

        public static void PushMatrix()
        {
            s_stack.Push(new[] { modelview, s_projection });
        }

        public static void PopMatrix()
        {
            if (s_stack.Count == 0)
                return;
            Matrix4x4[] saved = s_stack.Pop();
            modelview = saved[0];
            s_projection = saved[1];
        }

        public static void LoadIdentity()
        {
            modelview = Matrix4x4.identity;
        }

        /// <summary>Sets up a projection mapping 0..1 in x and y to the whole target.</summary>
        public static void LoadOrtho()
        {
            modelview = Matrix4x4.identity;
            s_projection = Matrix4x4.Ortho(0.0f, 1.0f, 0.0f, 1.0f, -1.0f, 100.0f);
        }

        public static void LoadProjectionMatrix(Matrix4x4 mat)
        {
            s_projection = mat;
        }

        public static void MultMatrix(Matrix4x4 m)
        {
            modelview = modelview * m;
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
            Vertex(new Vector3(x, y, z));
        }

        public static void Vertex(Vector3 v)
        {
            if (s_mode >= 0)
                s_vertices.Add(modelview.MultiplyPoint(v));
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
