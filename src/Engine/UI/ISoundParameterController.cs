/*
 * Publishes ValueChanged, passing a float to OnParameterValueSet handlers.
 */
namespace Engine.UI
{
    public delegate void OnParameterValueSet(float value);

    public interface ISoundParameterController
    {
        event OnParameterValueSet ValueChanged;
    }
}
