/*
 * Names two world lighting modes, Level and FrontendScene, numbered from zero.
 */
namespace Rendering
{
    public enum WorldLightMode
    {
        Level,
        FrontendScene,
    }
}
