// Stand-in for the engine's UnityEngine.UI.MaskableGraphic: a graphic that a mask above it may
// clip. Plain: nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        protected MaskableGraphic()
        {
        }
    }
}
