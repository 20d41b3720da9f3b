// Stand-in for GraphicsUtils of the engine's post-processing package (UnityEngine.PostProcessing):
// drawing a material over the whole active render target. Plain: there is no GPU, so the draw
// sets the material's pass and leaves nothing to read.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Blit(Material material, int pass)
        {
            material.SetPass(pass);
        }
    }
}
