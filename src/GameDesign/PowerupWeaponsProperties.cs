/*
 * A startup-loaded asset exposing a serialized array of powerup weapon entries. The array type is
 * built with size zero, so a new asset starts with none.
 */
using UnityEngine;

namespace GameDesign
{
    [Engine.GameAsset((int)GameAssetType.GameProperty, FriendlyName = "Powerup Weapons", LoadAtStartup = true)]
    public class PowerupWeaponsProperties : ScriptableObject
    {
        [SerializeField]
        private PowerupWeaponEntryArray m_powerupWeapons = new PowerupWeaponEntryArray();
        public PowerupWeaponEntryArray PowerupWeapons { get { return m_powerupWeapons; } }
    }

    [System.Serializable]
    public class PowerupWeaponEntryArray : Engine.ExtendedArray<PowerupWeaponEntry>
    {
        public PowerupWeaponEntryArray() : base(0)
        {}
    }
}
