/*
 * Tracks avatar vehicle objects in the scene. New vehicles are created from the root prefab
 * supplied by VehicleLoaderModule, placed at a given transform, given their spawn callback and
 * added to a list. Removal calls the despawn callback, takes the vehicle off the list and destroys
 * its GameObject. A static reference set in the constructor lets other code reach the module.
 * Initialise must run before spawning because it creates the list, although the count and get
 * methods treat a missing list as empty.
 */
using System;
using System.Collections.Generic;
using Engine;
using GameDesign;
using UnityEngine;

namespace Gameplay
{
    public class AvatarVehicleModule : GameModule
    {
        private List<GDAvatarVehicleObject> m_avatarVehicles;
        /// <summary>
        /// Set by each constructor, so the module constructed last is the one returned. OnDestroy
        /// clears it.
        /// </summary>
        private static AvatarVehicleModule s_instance;

        public AvatarVehicleModule()
        {
            s_instance = this;
        }


        public static AvatarVehicleModule Instance()
        {
            return s_instance;
        }

        public void OnDestroy()
        {
            s_instance = null;
        }

        public override void Initialise()
        {
            // The list is created only if it is missing, so calling this again keeps the vehicles
            // already tracked.
            if (m_avatarVehicles == null)
                m_avatarVehicles = new List<GDAvatarVehicleObject>();
        }

        public int GetAvatarVehicleCount()
        {
            return m_avatarVehicles == null ? 0 : m_avatarVehicles.Count;
        }

        public GDAvatarVehicleObject GetAvatarVehicle(int i)
        {
            // The index must lie between 0 and count-1, or the List indexer throws.
            return m_avatarVehicles == null ? null : m_avatarVehicles[i];
        }

        public void DestroyAvatarVehicle(GDAvatarVehicleObject avatarVehicle)
        {
            // Despawn and list removal happen before Destroy, which Unity defers to the end of the
            // frame.
            RemoveAvatarVehicle(avatarVehicle);
            UnityEngine.Object.Destroy(avatarVehicle.gameObject);
        }

        public void DestroyAllAvatarVehicles()
        {
            var count = m_avatarVehicles.Count;
            for(int i=0; i<count; ++i)
            {
                m_avatarVehicles[i].OnDespawn();            
                UnityEngine.Object.Destroy(m_avatarVehicles[i].gameObject);
            }
            // The list is cleared once, after the loop, so the indices stay valid while each
            // vehicle is destroyed.
            m_avatarVehicles.Clear();
        }

        public GDAvatarVehicleObject CreateAvatarVehicle(string spawnedObjectName, Gameplay.Progression.VehicleChoice vehicleChoice, Transform transform)
        {
            int vehicleIndex;
            VehicleLoaderModule.Instance().GetVehicleIndex(vehicleChoice.VehicleName, out vehicleIndex);
            return SpawnAvatarVehicle(spawnedObjectName, vehicleChoice, transform);
        }

        /// <summary>
        /// The root prefab must carry a GDAvatarVehicleObject component, because OnSpawn is called
        /// on whatever GetComponent returns.
        /// </summary>
        private GDAvatarVehicleObject SpawnAvatarVehicle(string spawnedObjectName, Gameplay.Progression.VehicleChoice vehicleChoice, Transform transform)
        {
            var vehicleLoader = VehicleLoaderModule.Instance();
            GameObject prefab = vehicleLoader.GetAvatarVehicleRootPrefab();

            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, transform.position, transform.rotation);
            go.name = spawnedObjectName;

            GDAvatarVehicleObject avatarVehicle = go.GetComponent<GDAvatarVehicleObject>();
            avatarVehicle.OnSpawn(null, vehicleChoice, transform);

            m_avatarVehicles.Add(avatarVehicle);

            return avatarVehicle;
        }

        /// <summary>
        /// OnDespawn runs even if the vehicle is not in the list. Only the first matching entry is
        /// removed.
        /// </summary>
        private void RemoveAvatarVehicle(GDAvatarVehicleObject avatarVehicle)
        {
            avatarVehicle.OnDespawn();
            var count = m_avatarVehicles.Count;
            for (int i = 0; i < count; ++i)
            {
                var existingVehicle = m_avatarVehicles[i];
                if (existingVehicle == avatarVehicle)
                {
                    m_avatarVehicles.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
