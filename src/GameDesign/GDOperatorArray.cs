using System;

namespace GameDesign
{
    /// <summary>
    /// A chain of operators applied to a value in array order: each entry combines the running
    /// value, as the left operand, with its own value.
    /// </summary>
    [Serializable]
    public class GDOperatorArray : Engine.ExtendedArray<GDOperator>
    {
        public GDOperatorArray(int size) : base(size)
        {

        }

        public float Perform(float value)
        {
            for (int i = 0, count = m_array.Length; i < count; ++i)
            {
                GDOperator op = m_array[i];
                if (op != null)
                {
                    value = GDOperator.Perform(op.OperatorType, value, op.Value);
                }
            }
            return value;
        }
    }
}
