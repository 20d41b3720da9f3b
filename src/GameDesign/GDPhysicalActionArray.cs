using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of physical actions, executed in array order on one context. Empty slots
    /// are passed over.
    /// </summary>
    [Serializable]
    public class GDPhysicalActionArray : Engine.ExtendedArray<GDPhysicalAction>
    {
        public GDPhysicalActionArray() : base(0)
        {

        }

        public GDPhysicalActionArray(int size) : base(size)
        {

        }

        public void Execute(ref GDContext context)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                GDPhysicalAction action = m_array[i];
                if (action != null)
                {
                    action.Execute(ref context);
                }
            }
        }

        public void DebugDraw(ref GDContext context)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                GDPhysicalAction action = m_array[i];
                if (action != null)
                {
                    action.DebugDraw(ref context);
                }
            }
        }
    }
}
