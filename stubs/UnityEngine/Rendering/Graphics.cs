// Stand-in for the engine's Graphics: blits, render targets and immediate mesh draws. Plain: there
// is no GPU; a blit makes its destination the active target and hands its source to the material
// as _MainTex, as the engine does; a draw goes to the active target and leaves nothing to read.
namespace UnityEngine
{
    public static class Graphics
    {
        private static readonly int s_mainTexId = Shader.PropertyToID("_MainTex");

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
            if (mat != null)
            {
                if (source != null)
                    mat.SetTexture(s_mainTexId, source);
                mat.SetPass(pass < 0 ? 0 : pass);
            }
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest, mat, -1);
        }

        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null, -1);
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer)
        {
            RenderTexture.active = colorBuffers.Length > 0 ? colorBuffers[0].m_owner : null;
        }

        /// <summary>Queues the mesh for this frame's render; with nothing to draw on, it is let go.</summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }
    }
}
