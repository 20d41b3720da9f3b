using System;

namespace GameDesign
{
    /// <summary>
    /// The deployable pools that an object creates.
    /// </summary>
    [Serializable]
    public class GDDeployablePoolArray : Engine.ExtendedArray<GDDeployablePool>
    {
        public GDDeployablePoolArray(int size) : base(size)
        {

        }
    }
}
