/*
 * Object asked through PrepareRender to prepare itself before rendering.
 */
namespace GameDesign
{
    public interface IGDRenderable
    {
        void PrepareRender();
    }
}
