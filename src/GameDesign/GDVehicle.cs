using System;
using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// The gameplay side of a vehicle: its weapons, health, status setup, effects, audio, emotes
    /// and deployables. GDVehicleObject builds a vehicle from it.
    /// </summary>
    [GameAsset(8, Category = "GameDesignVehicle", PrefixWithType = true, RemovePrefix = "GDVehicle")]
    public class GDVehicle : GDElement, IChecksumable
    {
        /// <summary>
        /// The vehicle's own weapons, created when the game mode has weapons on.
        /// </summary>
        [Serializable]
        public class GDWeaponEntryArray : ExtendedArray<GDWeaponEntry>
        {
            public GDWeaponEntryArray(int size) : base(size)
            {

            }
        }

        /// <summary>
        /// The effect groups attached to the vehicle when it is created.
        /// </summary>
        [Serializable]
        public class GDFXPrefabArray : ExtendedArray<GDFXPrefab>
        {
            public GDFXPrefabArray(int size) : base(size)
            {

            }
        }

        [SerializeField] private GDWeaponEntryArray m_weapons = new GDWeaponEntryArray(0);
        [SerializeField] private GDHealth m_health;
        [SerializeField] private GDStatusSetup m_statusSetup;
        [SerializeField] private GDModificationValueArray m_permanentModifications = new GDModificationValueArray(0);
        [SerializeField] private GDFXPrefabArray m_fx = new GDFXPrefabArray(0);
        [SerializeField] private GDVehicleAudio m_vehicleAudio;
        [SerializeField] private GDEmoteGroup m_emoteGroup;
        [SerializeField] private GDDeployablePoolArray m_deployablePools = new GDDeployablePoolArray(0);

        [Tooltip("The wheels that leave skid marks")]
        [SerializeField] private GDVehicleSkidmarksComponent.EDraw m_drawSkidmarksWith = GDVehicleSkidmarksComponent.EDraw.AllWheels;

        [Tooltip("The width of the skid marks")]
        [SerializeField] private float m_skidmarksWidth = 0.3f;

        public GDWeaponEntryArray Weapons { get { return m_weapons; } }
        public GDHealth Health { get { return m_health; } }
        public GDStatusSetup StatusSetup { get { return m_statusSetup; } }
        public GDModificationValueArray PermanentModifications { get { return m_permanentModifications; } }
        public GDFXPrefabArray FX { get { return m_fx; } }
        public GDVehicleAudio VehicleAudio { get { return m_vehicleAudio; } }
        public GDEmoteGroup EmoteGroup { get { return m_emoteGroup; } }
        public GDDeployablePoolArray DeployablePools { get { return m_deployablePools; } }
        public GDVehicleSkidmarksComponent.EDraw DrawSkidmarksWith { get { return m_drawSkidmarksWith; } }
        public float SkidmarksWidth { get { return m_skidmarksWidth; } }

        /// <summary>
        /// Adds what decides a fight: the health amounts and the permanent modifications, in
        /// array order.
        /// </summary>
        public void AppendToChecksum(OnlineServices.Utility.SDBMHash hash)
        {
            if (m_health != null)
            {
                m_health.AppendToChecksum(hash);
            }

            for (int i = 0, count = m_permanentModifications.Length; i < count; ++i)
            {
                GDModificationValue modification = m_permanentModifications[i];
                hash.Append((float)(int)modification.Modification);
                hash.Append(modification.Value);
            }
        }
    }
}
