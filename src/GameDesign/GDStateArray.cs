using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of states.
    /// </summary>
    [Serializable]
    public class GDStateArray : Engine.ExtendedArray<GDState>
    {
        public GDStateArray() : base(0)
        {

        }

        public GDStateArray(int size) : base(size)
        {

        }
    }
}
