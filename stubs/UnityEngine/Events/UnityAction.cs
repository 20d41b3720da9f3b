// Stand-in for the engine's UnityEngine.Events.UnityAction: the call that a UnityEvent keeps.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
