// Stand-in for the engine's Graphics: blits, render targets and immediate mesh draws. Plain: there
// is no GPU; a blit makes its destination the active target; a draw goes to the active target and
// leaves nothing to read.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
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

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }
    }
}
