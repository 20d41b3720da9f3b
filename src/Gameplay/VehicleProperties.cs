/*
 * Per-vehicle asset loaded at startup that records where the vehicle is offered (main game, DLC or
 * automatic skirmish). It also holds the images and localisation tag the UI shows, the default
 * model reference and the weapons for each weapon type. Its index is not stored; it is looked up
 * through VehicleLoaderModule on request.
 */
using UnityEngine.Serialization;
using Engine;
using UnityEngine;
using UI;
using GameDesign;

namespace Gameplay
{
    [GameAsset(7, LoadAtStartup = true)]
    public class VehicleProperties : ScriptableObject
    {
        [SerializeField]
        bool m_availableInMaster = false;
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the older field name load their value into
        /// this field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_excludeFromUi")]
        bool m_availableInDLC = false;
        [SerializeField]
        Sprite m_vehicleImage;
        [SerializeField]
        Sprite m_vehicleDisabledImage;
        [SerializeField]
        [FormerlySerializedAs("m_vehicleFriendlyName")]
        string m_localisationTag = string.Empty;        
        [SerializeField]
        AssetReference m_defaultModel = new AssetReference();

        /// <summary>
        /// A non-generic subclass gives Unity's serializer a concrete type for the table that maps
        /// weapon type to UI weapon.
        /// </summary>
        [System.Serializable]
        public class VehicleWeapons : EnumeratedProperties<GDWeaponType, UiWeapon>
        { }

        [SerializeField]
        VehicleWeapons m_vehicleWeapons = new VehicleWeapons();

        [SerializeField]
        bool m_availableInSkirmishAuto = true;
    
        /// <summary>
        /// The Unity object name of the asset doubles as the vehicle name.
        /// </summary>
        public string VehicleName { get { return name; } }
        public string LocalisationTag { get { return m_localisationTag; } }
        public VehicleWeapons Weapons { get { return m_vehicleWeapons; } }
        public bool AvailableInMaster { get { return m_availableInMaster; } }
        public bool AvailableInDLC { get { return m_availableInDLC; } }
        public bool AvailableInSkirmishAuto { get { return m_availableInSkirmishAuto; } }
        public AssetReference DefaultModel { get { return m_defaultModel; } }
        public Sprite VehicleImage { get { return m_vehicleImage; } }
        public Sprite VehicleDisabledImage { get { return m_vehicleDisabledImage; } }

        /// <summary>
        /// Fetches the loader singleton on each call and returns the index that GetVehicleIndex
        /// writes for this asset.
        /// </summary>
        public int ComputeVehicleIndex()
        {
            VehicleLoaderModule vehicleLoaderModule = VehicleLoaderModule.Instance();

            int vehicleIndex = -1;
            vehicleLoaderModule.GetVehicleIndex(this, out vehicleIndex);

            return vehicleIndex;
        }
    };
}
