using System;

namespace GameDesign
{
    /// <summary>
    /// The filters that an object must all pass.
    /// </summary>
    [Serializable]
    public class GDObjectFilterArray : Engine.ExtendedArray<GDObjectFilter>
    {
        public GDObjectFilterArray(int size) : base(size)
        {

        }
    }
}
