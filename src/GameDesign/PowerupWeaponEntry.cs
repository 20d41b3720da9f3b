/*
 * Serializable powerup weapon entry: a drop weight and an AI drop weight, multipliers for first
 * and last position, the weapon entry and its UI properties.
 */
using System;
using UnityEngine.Serialization;

namespace GameDesign
{
    [Serializable]
    public struct PowerupWeaponEntry
    {
        public float DropWeight;
        [FormerlySerializedAs("DropWeight")]
        public float AIDropWeight;
        public float FirstPositionMultiplier;
        public float LastPostionMultiplier;
        public GDWeaponEntry WeaponEntry;
        public UI.UiWeapon UiWeaponProperties;
    }
}
