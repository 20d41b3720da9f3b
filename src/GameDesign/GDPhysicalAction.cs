/*
 * Empty abstract base that groups physical actions under GDAction.
 */
namespace GameDesign
{
    public abstract class GDPhysicalAction : GDAction
    {
    }
}
