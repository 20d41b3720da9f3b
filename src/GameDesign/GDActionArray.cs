using System;

namespace GameDesign
{
    /// <summary>
    /// A designer list of actions.
    /// </summary>
    [Serializable]
    public class GDActionArray : GDActionArrayBase<GDAction>
    {
        public GDActionArray() : base(0)
        {

        }

        public GDActionArray(int size) : base(size)
        {

        }
    }
}
