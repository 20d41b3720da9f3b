/*
 * Owns one VehicleLoaderEntry per VehicleProperties asset and coordinates loading the vehicles a
 * level needs together with a shared root prefab. Entries are built once game assets are
 * available, which moves the module from Init to OutOfGame. StartLoadingVehicles collects the
 * distinct known player vehicle choices and, from OutOfGame, starts the root prefab and those
 * vehicles; Update then polls them until all are ready and switches to InGame.
 * StartUnloadingVehicles reverses this from InGame, and single vehicles can be loaded or cancelled
 * on demand through StartLoading and StopLoading.
 */
using UnityEngine;
using Engine;
using Gameplay;
using Gameplay.Progression;
using System.Collections.Generic;

namespace Gameplay
{
    public class VehicleLoaderModule : Engine.GameModule
    {
        /// <summary>
        /// Also reused for the root prefab: OutOfGame means not loaded, LoadingContextVehicles
        /// means loading and InGame means loaded.
        /// </summary>
        public enum State
        {
            Init,
            OutOfGame,
            LoadingContextVehicles,
            InGame,
        }

        public VehicleLoaderModule()
        {
            s_instance = this;
        }

        public static VehicleLoaderModule Instance()
        {
            return s_instance;
        }

        public CommonVehicleProperties CommonVehiclePropertiesCache
        {
            get { return m_commonVehicleProperties; }
        }

        /// <summary>
        /// Name lookup through the dictionary filled from each asset's name; returns false for
        /// unknown names.
        /// </summary>
        public bool GetVehicleIndex(string vehicle, out int index)
        {
            return m_vehicleEntryIndexes.TryGetValue(vehicle, out index);
        }

        /// <summary>
        /// Linear search by reference; index is -1 when not found.
        /// </summary>
        public bool GetVehicleIndex(VehicleProperties properties, out int index)
        {
            for (int i = 0, count = m_vehicleEntries.Length; i < count; ++i)
            {
                if (m_vehicleEntries[i].Properties == properties)
                {
                    index = i;
                    return true;
                }
            }
            index = -1;
            return false;
        }

        /// <summary>
        /// The to-load list is rebuilt on every call, but loads start only from OutOfGame; in any
        /// other state the list changes and nothing else happens.
        /// </summary>
        public void StartLoadingVehicles()
        {
            LevelLoadingContext context = LevelLoadingContext.Instance();
            
            ClearVehiclesToLoad();

            List<VehicleChoice> pickedVehicleChoices = new List<VehicleChoice>();
            for (int i = 0; i < context.PlayerVehicles.Count; i++)
            {
                // Contains uses VehicleChoice equality, so two players with equal choices load it
                // once.
                if (!pickedVehicleChoices.Contains(context.PlayerVehicles[i]))
                {
                    pickedVehicleChoices.Add(context.PlayerVehicles[i]);
                }
            }

            for (int i = 0; i < pickedVehicleChoices.Count; i++)
            {
                SetVehicleToLoad(pickedVehicleChoices[i]);
            }

            if (m_state == State.OutOfGame)
            {
                StartLoadingRootPrefab();

                for (int i = 0; i < m_vehiclesToLoad.Count; ++i)
                {
                    // SetVehicleToLoad only kept choices whose vehicle name is registered, so this
                    // lookup finds an entry.
                    VehicleLoaderEntry entry = GetVehicleLoaderEntry(m_vehiclesToLoad[i].VehicleName);
                    // No callback is passed; Update detects completion through IsLoading and
                    // IsLoadingModels instead.
                    entry.StartLoading(m_vehiclesToLoad[i], null);
                }

                m_state = State.LoadingContextVehicles;
            }
        }

        /// <summary>
        /// Only acts from InGame; entries not fully loaded are left as they are.
        /// </summary>
        public void StartUnloadingVehicles()
        {
            if(m_state == State.InGame)
            {
                UnloadRootPrefab();

                for(int i = 0; i < m_vehicleEntries.Length; ++i)
                {
                    if(m_vehicleEntries[i].IsLoaded)
                        m_vehicleEntries[i].Unload();
                }

                m_state = State.OutOfGame;
            }
        }

        public bool AreInitialVehiclesLoaded()
        {
            return m_state == State.InGame;
        }

        public bool AreVehiclesUnloaded()
        {
            return m_state == State.OutOfGame;
        }

        public int GetVehicleCount()
        {
            return m_vehicleEntries.Length;
        }

        public VehicleLoaderEntry GetVehicleLoaderEntry(int i)
        {
            return m_vehicleEntries[i];
        }

        public VehicleProperties GetVehicleProperties(int i)
        {
            return m_vehicleEntries[i].Properties;
        }

        /// <summary>
        /// Returns the live list, which the next StartLoadingVehicles clears and refills.
        /// </summary>
        public List<VehicleChoice> GetVehiclesToLoad()
        {
            return m_vehiclesToLoad;
        }
        
        public VehicleLoaderEntry GetVehicleLoaderEntry(string vehicle)
        {
            int index;
            if (m_vehicleEntryIndexes.TryGetValue(vehicle, out index))
            {
                return m_vehicleEntries[index];
            }

            return null;
        }

        public VehicleLoaderEntry GetVehicleLoaderEntry(VehicleProperties properties)
        {
            for (int i = 0, count = m_vehicleEntries.Length; i < count; ++i)
            {
                if (m_vehicleEntries[i].Properties == properties)
                    return m_vehicleEntries[i];
            }

            return null;
        }

        public VehicleProperties GetVehicleProperties(string vehicle)
        {
            int index;
            if(m_vehicleEntryIndexes.TryGetValue(vehicle, out index))
            {
                return m_vehicleEntries[index].Properties;
            }

            return null;
        }

        public GameObject GetVehicleRootPrefab()
        {
            return m_vehicleRootPrefab;
        }

        public GameObject GetAvatarVehicleRootPrefab()
        {
            return m_avatarVehicleRootPrefab;
        }

        /// <summary>
        /// A choice whose vehicle name is not registered is ignored and its callback never fires.
        /// </summary>
        public void StartLoading(VehicleChoice choice, VehicleLoaderEntry.OnLoadingCompleteDelegate onLoadingCompleteDelegate)
        {
            int index;
            if(m_vehicleEntryIndexes.TryGetValue(choice.VehicleName, out index))
            {
                m_vehicleEntries[index].StartLoading(choice, onLoadingCompleteDelegate);
            }
        }

        public void StopLoading(VehicleChoice choice, VehicleLoaderEntry.OnLoadingCompleteDelegate onLoadingCompleteDelegate)
        {
            int index;
            if(m_vehicleEntryIndexes.TryGetValue(choice.VehicleName, out index))
            {
                m_vehicleEntries[index].StopLoading(choice, onLoadingCompleteDelegate);
            }
        }

        public bool IsLoaded(VehicleChoice choice)
        {
            int index;
            if(m_vehicleEntryIndexes.TryGetValue(choice.VehicleName, out index))
            {
                // Both the vehicle setup and the chosen skin's model must be ready.
                return m_vehicleEntries[index].IsLoaded && m_vehicleEntries[index].IsModelLoaded(choice.SkinDescription.ModelName);
            }
            return false;
        }

        /// <summary>
        /// The collections are created before OnGameAssetsLoaded may run, since it fills the name
        /// dictionary.
        /// </summary>
        public override void Initialise()
        {
            m_vehiclesToLoad = new List<VehicleChoice>();
            m_vehicleEntryIndexes = new Dictionary<string, int>();

            if(GameAssetSystem.IsLoaded())
            {
                OnGameAssetsLoaded();
            }
            else
            {
                // Until the event fires the state stays Init and Update does nothing.
                GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
            }
        }

        public override void Update()
        {
            switch(m_state)
            {
                // The entry array does not exist yet in Init, so nothing is updated.
                case State.Init:
                    {
                    }
                    break;

                case State.OutOfGame:
                    {
                        for (int i = 0; i < m_vehicleEntries.Length; ++i)
                        {
                            m_vehicleEntries[i].Update();
                        }
                    }
                    break;

                case State.LoadingContextVehicles:
                {
                    if (!IsRootPrefabLoaded())
                    {
                        UpdateRootPrefabLoading();
                    }

                    // Ready only when the root prefab has arrived and no entry is still loading
                    // its setup or any model; one pending vehicle keeps the module in this state.
                    bool checkFinish = IsRootPrefabLoaded();
                    for(int i = 0; i < m_vehicleEntries.Length; ++i)
                    {
                        m_vehicleEntries[i].Update();

                        if(m_vehicleEntries[i].IsLoading || m_vehicleEntries[i].IsLoadingModels)
                            checkFinish = false;
                    }
                    if (checkFinish)
                    {
                        m_state = State.InGame;
                    }
                }
                break;

                case State.InGame:
                {
                    for(int i = 0; i < m_vehicleEntries.Length; ++i)
                    {
                        m_vehicleEntries[i].Update();
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Clears the static instance so Instance() returns null after the game manager is
        /// destroyed.
        /// </summary>
        public override void OnGameManagerDestroy()
        {
            s_instance = null;
        }

        /// <summary>
        /// Builds entries in asset order so index i in the dictionary matches entry i;
        /// Dictionary.Add throws on a duplicate name, so asset names must be distinct.
        /// </summary>
        private void OnGameAssetsLoaded()
        {
            List<ScriptableObject> assets = GameAssetSystem.GetAssets<VehicleProperties>();
            m_vehicleEntries = new VehicleLoaderEntry[assets.Count];
            for(int i = 0; i < assets.Count; ++i)
            {
                VehicleProperties properties = assets[i] as VehicleProperties;
                m_vehicleEntries[i] = new VehicleLoaderEntry(this, i, properties);
                m_vehicleEntryIndexes.Add(properties.name, i);
            }

            m_commonVehicleProperties = GameAssetSystem.GetAsset<CommonVehicleProperties>();
            // The avatar root prefab comes straight from the common properties and is never loaded
            // or unloaded here.
            m_avatarVehicleRootPrefab = m_commonVehicleProperties.AvatarVehiclePrefab;

            m_state = State.OutOfGame;
            // The root prefab starts unloaded; StartLoadingVehicles is what requests it.
            m_vehicleRootPrefabState = State.OutOfGame;
        }

        private bool IsRootPrefabLoaded()
        {
            return m_vehicleRootPrefabState == State.InGame;
        }

        private static readonly string s_vehicleRootPrefabPath = "Vehicles/Common/PhysicalVehicle";

        private void StartLoadingRootPrefab()
        {
            if (m_vehicleRootPrefabState == State.OutOfGame)
            {
                // Requests only from the unloaded state, so repeated calls do not issue a second
                // request.
                m_vehicleRootPrefabLoader = Resources.LoadAsync(s_vehicleRootPrefabPath);
                if (m_vehicleRootPrefabLoader != null)
                {
                    m_vehicleRootPrefabState = State.LoadingContextVehicles;
                }
            }
        }

        private void UpdateRootPrefabLoading()
        {
            if (m_vehicleRootPrefabState == State.LoadingContextVehicles)
            {
                if (m_vehicleRootPrefabLoader != null)
                {
                    // Polled from Update while loading; the as cast leaves the prefab null if the
                    // asset is not a GameObject, yet the state still reaches loaded.
                    if (m_vehicleRootPrefabLoader.isDone)
                    {
                        m_vehicleRootPrefab = m_vehicleRootPrefabLoader.asset as GameObject;
                        m_vehicleRootPrefabLoader = null;
                        m_vehicleRootPrefabState = State.InGame;
                    }
                }
            }
        }

        /// <summary>
        /// Only drops the reference and resets the state; a request still loading is not affected.
        /// </summary>
        private void UnloadRootPrefab()
        {
            if (m_vehicleRootPrefabState == State.InGame)
            {
                m_vehicleRootPrefab = null;
                m_vehicleRootPrefabState = State.OutOfGame;
            }
        }

        private void ClearVehiclesToLoad()
        {
            m_vehiclesToLoad.Clear();
        }

        /// <summary>
        /// Choices for unregistered vehicle names are dropped here, so they never reach the loader.
        /// </summary>
        private void SetVehicleToLoad(VehicleChoice vehicleChoice)
        {
            int index;
            if (m_vehicleEntryIndexes.TryGetValue(vehicleChoice.VehicleName, out index))
            {
                m_vehiclesToLoad.Add(vehicleChoice);
            }
        }
                
        private static VehicleLoaderModule s_instance;
        private VehicleLoaderEntry[] m_vehicleEntries;
        private Dictionary<string, int> m_vehicleEntryIndexes;
        private State m_state;

        private List<VehicleChoice> m_vehiclesToLoad;
        private State m_vehicleRootPrefabState;
        private GameObject m_vehicleRootPrefab;
        private ResourceRequest m_vehicleRootPrefabLoader;
        private GameObject m_avatarVehicleRootPrefab;

        private CommonVehicleProperties m_commonVehicleProperties;
    }
}
