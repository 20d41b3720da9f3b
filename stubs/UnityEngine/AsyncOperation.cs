// Stand-in for the engine's AsyncOperation: the progress of a load that the loop finishes.
using System;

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

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed;

        internal void SetProgress(float progress)
        {
            m_progress = progress;
        }

        internal void Complete()
        {
            m_progress = 1.0f;
            m_isDone = true;
            if (completed != null)
                completed(this);
        }
    }
}
