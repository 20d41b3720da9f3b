/*
 * Holds a serialized vehicle setup asset that bundles the wheel prefab, handling, gameplay design
 * data and animations. It can also feed its handling and gameplay data into a checksum.
 */
using Engine;
using GameDesign;
using OnlineServices.Utility;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay
{
    [GameAsset(7)]
    public class VehicleSetup : ScriptableObject, IChecksumable
    {
        [SerializeField]
        GameObject m_wheelPrefab;
        [SerializeField]
        VehicleHandlingAsset m_handling;
        [SerializeField]
        GDVehicle m_vehicleGameplay;
        [SerializeField]
        GDVehicleAnimations m_vehicleAnimations;

        public GameObject WheelPrefab { get { return m_wheelPrefab; } }
        public VehicleHandlingAsset Handling { get { return m_handling; } }
        public GDVehicle VehicleGameplay { get { return m_vehicleGameplay; } }
        public GDVehicleAnimations VehicleAnimations { get { return m_vehicleAnimations; } }

        /// <summary>
        /// Handling is hashed before gameplay, and SDBM mixing depends on order, so swapping the
        /// calls changes the checksum; both fields must be assigned.
        /// </summary>
        public void AppendToChecksum(SDBMHash hash)
        {
            Handling.AppendToChecksum(hash);
            VehicleGameplay.AppendToChecksum(hash);
        }
    };
}
