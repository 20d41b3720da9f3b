using System.Collections.Generic;

namespace GameDesign
{
    /// <summary>
    /// A pool of custom updates that takes turns: each frame it runs at most a set number of them,
    /// going on from where the last frame stopped, so a large pool costs the same each frame.
    /// </summary>
    public class GDUpdatePool
    {
        public delegate void UpdateDelegate();

        private List<UpdateDelegate> m_updates;
        private UpdateDelegate[] m_scratch;
        private int m_updatesPerFrame;
        private int m_next;

        public GDUpdatePool(int updatesPerFrame, int capacity)
        {
            m_updatesPerFrame = updatesPerFrame;
            m_updates = new List<UpdateDelegate>(capacity);
            m_scratch = new UpdateDelegate[updatesPerFrame];
        }

        public void AddUpdate(UpdateDelegate update)
        {
            m_updates.Add(update);
        }

        /// <summary>
        /// Removing an update that isn't in the pool does nothing.
        /// </summary>
        public void RemoveUpdate(UpdateDelegate update)
        {
            int index = m_updates.IndexOf(update);
            if (index < 0)
            {
                return;
            }

            m_updates.RemoveAt(index);
            if (index < m_next)
            {
                --m_next;
            }
        }

        /// <summary>
        /// Runs this frame's turn. An update may remove itself, or others, while it runs.
        /// </summary>
        public void Update()
        {
            int total = m_updates.Count;
            if (total == 0)
            {
                m_next = 0;
                return;
            }

            int count = total < m_updatesPerFrame ? total : m_updatesPerFrame;
            for (int i = 0; i < count; ++i)
            {
                m_scratch[i] = m_updates[(m_next + i) % total];
            }
            m_next = (m_next + count) % total;

            for (int i = 0; i < count; ++i)
            {
                UpdateDelegate update = m_scratch[i];
                m_scratch[i] = null;
                update();
            }
        }
    }
}
