using System.Collections.Generic;
using System.Threading.Tasks;

namespace GameDesign
{
    /// <summary>
    /// Plays the parallel updates that objects register: Start hands the updates of one stage to
    /// worker threads, and IsComplete tells when they have all run.
    /// </summary>
    public class GDParallelUpdatesPlayer
    {
        private struct Entry
        {
            public GDObject Object;
            public int      UpdateIndex;
        }

        private List<Entry>[] m_entries;
        private Task[] m_tasks;

        public GDParallelUpdatesPlayer()
        {
            int count = (int)GDStandardUpdateType.Count;
            m_entries = new List<Entry>[count];
            for (int i = 0; i < count; ++i)
            {
                m_entries[i] = new List<Entry>(64);
            }
            m_tasks = new Task[count];
        }

        /// <summary>
        /// Takes every parallel update the object has registered so far.
        /// </summary>
        public void AddObject(GDObject obj)
        {
            List<GDObject.ParallelUpdate> updates = obj.ParallelUpdates;
            if (updates == null)
            {
                return;
            }

            for (int i = 0, count = updates.Count; i < count; ++i)
            {
                Entry entry = new Entry();
                entry.Object = obj;
                entry.UpdateIndex = i;
                m_entries[(int)updates[i].UpdateType].Add(entry);
            }
        }

        public void RemoveObject(GDObject obj)
        {
            for (int i = 0; i < m_entries.Length; ++i)
            {
                m_entries[i].RemoveAll(entry => entry.Object == obj);
            }
        }

        /// <summary>
        /// Starts the updates of the given stage on worker threads and returns at once.
        /// </summary>
        public void Start(GDStandardUpdateType updateType)
        {
            int stage = (int)updateType;
            Entry[] entries = m_entries[stage].ToArray();
            if (entries.Length == 0)
            {
                m_tasks[stage] = null;
                return;
            }

            m_tasks[stage] = Task.Run(() =>
            {
                Parallel.For(0, entries.Length, i => entries[i].Object.RunParallelUpdate(entries[i].UpdateIndex));
            });
        }

        /// <summary>
        /// True once every update started for the stage has run. A failure in one of them is
        /// thrown here, on the caller's thread.
        /// </summary>
        public bool IsComplete(GDStandardUpdateType updateType)
        {
            Task task = m_tasks[(int)updateType];
            if (task == null)
            {
                return true;
            }
            if (!task.IsCompleted)
            {
                return false;
            }

            m_tasks[(int)updateType] = null;
            task.GetAwaiter().GetResult();
            return true;
        }

        /// <summary>
        /// Waits for the updates still running, then forgets every object.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_tasks.Length; ++i)
            {
                if (m_tasks[i] != null)
                {
                    m_tasks[i].Wait();
                    m_tasks[i] = null;
                }
                m_entries[i].Clear();
            }
        }
    }
}
