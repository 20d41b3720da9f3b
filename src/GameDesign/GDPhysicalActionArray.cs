using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of actions on physics state.
    /// </summary>
    [Serializable]
    public class GDPhysicalActionArray : GDActionArrayBase<GDPhysicalAction>
    {
        public GDPhysicalActionArray() : base(0)
        {

        }

        public GDPhysicalActionArray(int size) : base(size)
        {

        }
    }
}
