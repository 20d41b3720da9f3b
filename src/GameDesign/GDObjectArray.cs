using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of linked objects.
    /// </summary>
    [Serializable]
    public class GDObjectArray : Engine.ExtendedArray<GDObject>
    {
        public GDObjectArray(int size) : base(size)
        {

        }
    }
}
