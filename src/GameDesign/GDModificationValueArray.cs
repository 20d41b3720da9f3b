using System;

namespace GameDesign
{
    /// <summary>
    /// The modifications, each with its value, that a status or a vehicle applies.
    /// </summary>
    [Serializable]
    public class GDModificationValueArray : Engine.ExtendedArray<GDModificationValue>
    {
        public GDModificationValueArray() : base(0)
        {

        }

        public GDModificationValueArray(int size) : base(size)
        {

        }
    }
}
