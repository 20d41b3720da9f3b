/*
 * Callback taking a value and a ref GDContext, which names its target through
 * GDObjectSelectorSingle.
 */
namespace GameDesign
{
    public interface IGDCallback
    {
        void Invoke(float value, ref GDContext context);
        GDObjectSelectorSingle GetCallbackTarget();
    }
}
