// Stand-in for the engine's UnityEngine.EventSystems.UIBehaviour: the base of the UI components,
// whose message methods Awake and OnDestroy subclasses override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour()
        {
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
