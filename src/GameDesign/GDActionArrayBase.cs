using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of actions of one kind, executed in array order on one context. Empty
    /// slots are passed over.
    /// </summary>
    [Serializable]
    public class GDActionArrayBase<T> : Engine.ExtendedArray<T> where T : GDAction
    {
        public GDActionArrayBase(int size) : base(size)
        {

        }

        /// <summary>
        /// Each action sees the context as the actions before it left it.
        /// </summary>
        public void Execute(ref GDContext context)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                T action = m_array[i];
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
                T action = m_array[i];
                if (action != null)
                {
                    action.DebugDraw(ref context);
                }
            }
        }
    }
}
