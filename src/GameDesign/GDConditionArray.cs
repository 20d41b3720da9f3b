using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of conditions that must all be fulfilled. An empty list is fulfilled, and
    /// empty slots are passed over.
    /// </summary>
    [Serializable]
    public class GDConditionArray : Engine.ExtendedArray<GDCondition>
    {
        public GDConditionArray() : base(0)
        {

        }

        public GDConditionArray(int size) : base(size)
        {

        }

        /// <summary>
        /// Stops at the first condition that fails, so the ones after it are not evaluated.
        /// </summary>
        public bool AreFulfilled(ref GDContext context)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                GDCondition condition = m_array[i];
                if (condition != null && !condition.IsFulfilled(ref context))
                {
                    return false;
                }
            }
            return true;
        }

        public void DebugDraw(ref GDContext context)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                GDCondition condition = m_array[i];
                if (condition != null)
                {
                    condition.DebugDraw(ref context);
                }
            }
        }
    }
}
