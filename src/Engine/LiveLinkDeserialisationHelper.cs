using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Target of a LiveLink "set" command: finds the game assets the data names and counts the
    /// values that were set and those that could not be.
    /// </summary>
    public class LiveLinkDeserialisationHelper
    {
        public int SuccessCount { get; private set; }
        public int FailureCount { get; private set; }

        /// <summary>
        /// The loaded game asset of that type name (short or full) and asset name, or null.
        /// </summary>
        public ScriptableObject FindAsset(string typeName, string assetName)
        {
            if (GameAssetSystem.Instance() == null || !GameAssetSystem.IsLoaded())
            {
                return null;
            }

            List<ScriptableObject> assets = GameAssetSystem.GetAssets<ScriptableObject>();
            for (int i = 0; i < assets.Count; ++i)
            {
                System.Type type = assets[i].GetType();
                if ((type.Name == typeName || type.FullName == typeName) && assets[i].name == assetName)
                {
                    return assets[i];
                }
            }
            return null;
        }

        public void OnValueSet(bool success)
        {
            if (success)
            {
                SuccessCount++;
            }
            else
            {
                FailureCount++;
            }
        }
    }
}
