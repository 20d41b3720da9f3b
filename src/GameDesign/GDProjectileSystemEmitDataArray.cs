using System;

namespace GameDesign
{
    /// <summary>
    /// The particle emissions that a projectile system plays on one of its events.
    /// </summary>
    [Serializable]
    public class GDProjectileSystemEmitDataArray : Engine.ExtendedArray<GDProjectileSystemFXEmitData>
    {
        public GDProjectileSystemEmitDataArray(int size) : base(size)
        {

        }
    }
}
