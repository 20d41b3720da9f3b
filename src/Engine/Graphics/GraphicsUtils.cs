using UnityEngine;

namespace Engine.Graphics
{
    public static class GraphicsUtils
    {
        /// <summary>
        /// Draws one full-screen quad with the given pass of the material into whatever render
        /// targets are set, for passes that write several targets at once.
        /// </summary>
        public static void Blit(Material material, int pass)
        {
            GL.PushMatrix();
            GL.LoadOrtho();

            material.SetPass(pass);

            GL.Begin(GL.QUADS);
            GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(0.0f, 0.0f, 0.1f);
            GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(1.0f, 0.0f, 0.1f);
            GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(1.0f, 1.0f, 0.1f);
            GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(0.0f, 1.0f, 0.1f);
            GL.End();

            GL.PopMatrix();
        }
    }
}
