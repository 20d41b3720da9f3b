// Stand-in for GraphicsUtils of the engine's post-processing package (UnityEngine.PostProcessing):
// drawing a material over the whole active render target.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        /// <summary>Draws a quad covering the active target with the given pass of the material.</summary>
        public static void Blit(Material material, int pass)
        {
            GL.PushMatrix();
            GL.LoadOrtho();
            material.SetPass(pass);
            GL.Begin(GL.TRIANGLE_STRIP);
            GL.TexCoord2(0.0f, 0.0f);
            GL.Vertex3(0.0f, 0.0f, 0.1f);
            GL.TexCoord2(1.0f, 0.0f);
            GL.Vertex3(1.0f, 0.0f, 0.1f);
            GL.TexCoord2(0.0f, 1.0f);
            GL.Vertex3(0.0f, 1.0f, 0.1f);
            GL.TexCoord2(1.0f, 1.0f);
            GL.Vertex3(1.0f, 1.0f, 0.1f);
            GL.End();
            GL.PopMatrix();
        }
    }
}
