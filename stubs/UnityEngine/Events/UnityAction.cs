// Stand-in for the engine's UnityEngine.Events.UnityAction delegates: the listeners of a UnityEvent.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
