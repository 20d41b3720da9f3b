using System;
using System.Collections.Generic;

namespace GameDesign
{
    /// <summary>
    /// Plays the staggered updates that objects register: an update with a frame skip of N runs
    /// once every N frames of its update stage, and the objects sharing a component type are
    /// spread over those frames so they don't all run on the same one.
    /// </summary>
    public class GDStaggeredUpdatesPlayer
    {
        private struct Entry
        {
            public GDObject Object;
            public int      UpdateIndex;
            public int      FrameSkip;
            public int      Offset;
        }

        private List<Entry>[] m_entries;
        private List<Entry> m_scratchList;
        private int[] m_frames;
        private Dictionary<Type, int> m_nextOffsets;

        public GDStaggeredUpdatesPlayer()
        {
            int count = (int)GDStandardUpdateType.Count;
            m_entries = new List<Entry>[count];
            for (int i = 0; i < count; ++i)
            {
                m_entries[i] = new List<Entry>(64);
            }
            m_scratchList = new List<Entry>(64);
            m_frames = new int[count];
            m_nextOffsets = new Dictionary<Type, int>();
        }

        /// <summary>
        /// Takes every staggered update the object has registered so far.
        /// </summary>
        public void AddObject(GDObject obj)
        {
            List<GDObject.StaggeredUpdate> updates = obj.StaggeredUpdates;
            if (updates == null)
            {
                return;
            }

            for (int i = 0, count = updates.Count; i < count; ++i)
            {
                GDObject.StaggeredUpdate update = updates[i];

                int offset;
                m_nextOffsets.TryGetValue(update.Type, out offset);
                m_nextOffsets[update.Type] = offset + 1;

                Entry entry = new Entry();
                entry.Object = obj;
                entry.UpdateIndex = i;
                entry.FrameSkip = Math.Max(update.FrameSkip, 1);
                entry.Offset = offset;
                m_entries[(int)update.UpdateType].Add(entry);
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
        /// Steps the given stage one frame and runs the updates whose turn it is. Objects may
        /// unsubscribe from within their update.
        /// </summary>
        public void Update(GDStandardUpdateType updateType)
        {
            int stage = (int)updateType;
            int frame = m_frames[stage]++;

            m_scratchList.Clear();
            m_scratchList.AddRange(m_entries[stage]);

            for (int i = 0, count = m_scratchList.Count; i < count; ++i)
            {
                Entry entry = m_scratchList[i];
                if ((frame + entry.Offset) % entry.FrameSkip == 0)
                {
                    entry.Object.RunStaggeredUpdate(entry.UpdateIndex);
                }
            }
        }

        public void Reset()
        {
            for (int i = 0; i < m_entries.Length; ++i)
            {
                m_entries[i].Clear();
                m_frames[i] = 0;
            }
            m_nextOffsets.Clear();
        }
    }
}
