/*
 * A serializable designer list of GDDeployableReferenceName entries, built on
 * Engine.ExtendedArray.
 */
using System;

namespace GameDesign
{
    /// <summary>
    /// Deployables named by reference.
    /// </summary>
    [Serializable]
    public class GDDeployableReferenceNameArray : Engine.ExtendedArray<GDDeployableReferenceName>
    {
        /// <summary>
        /// The only constructor, so every instance is created with a size passed to the base.
        /// </summary>
        public GDDeployableReferenceNameArray(int size) : base(size)
        {

        }
    }
}
