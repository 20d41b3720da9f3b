// Stand-in for the engine's AsyncOperation: the progress of a load that the loop finishes.
namespace UnityEngine
{
    public partial class AsyncOperation
    {
        private bool m_isDone;
        private float m_progress;

        public bool isDone
        {
            get { return m_isDone; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        internal void Complete()
        {
            m_progress = 1.0f;
            m_isDone = true;
        }
    }
}
