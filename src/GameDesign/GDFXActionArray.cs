using System;

namespace GameDesign
{
    /// <summary>
    /// The play and stop requests that an object sends to its FX components by name.
    /// </summary>
    [Serializable]
    public class GDFXActionArray : Engine.ExtendedArray<GDFXActionEntry>
    {
        public GDFXActionArray(int size) : base(size)
        {

        }
    }
}
