// Stand-in for the engine's MonoBehaviour: a scripted component. The loop calls its message
// methods (Awake, Start, Update...) by name, and runs its coroutines once a frame.
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enableSent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            EngineLoop.StopCoroutine(routine);
        }
    }
}
