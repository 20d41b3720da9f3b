// Stand-in for the engine's Coroutine: the handle of a routine that the loop steps once a frame.
namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal bool m_finished;

        internal Coroutine()
        {
        }
    }
}
