using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of actions, executed in array order on one context. Empty slots are passed
    /// over.
    /// </summary>
    [Serializable]
    public class GDActionArray : Engine.ExtendedArray<GDAction>
    {
        public GDActionArray() : base(0)
        {

        }

        public GDActionArray(int size) : base(size)
        {

        }

        /// <summary>
        /// Each action sees the context as the actions before it left it.
        /// </summary>
        public void Execute(ref GDContext context)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                GDAction action = m_array[i];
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
                GDAction action = m_array[i];
                if (action != null)
                {
                    action.DebugDraw(ref context);
                }
            }
        }
    }
}
