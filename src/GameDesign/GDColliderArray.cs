using System;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// The colliders that an FX switches on or off.
    /// </summary>
    [Serializable]
    public class GDColliderArray : Engine.ExtendedArray<Collider>
    {
        public GDColliderArray(int size) : base(size)
        {

        }
    }
}
