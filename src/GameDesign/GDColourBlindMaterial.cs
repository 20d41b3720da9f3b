using System;
using Engine;
using UnityEngine;
using Player;

namespace GameDesign
{
    /// <summary>
    /// A material for each colour-blind mode. A mode with no material of its own uses the one of
    /// the normal colours.
    /// </summary>
    [Serializable]
    public class GDColourBlindMaterial : EnumeratedProperties<DAOPlayerOptions.EColourBlindMode, Material>
    {
        public Material GetMaterial(DAOPlayerOptions.EColourBlindMode colourBlindMode)
        {
            Material material = this[(int)colourBlindMode];
            if (material == null)
            {
                material = this[(int)DAOPlayerOptions.EColourBlindMode.Disabled];
            }
            return material;
        }
    }
}
