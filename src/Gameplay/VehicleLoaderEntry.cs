/*
 * Tracks asynchronous loading of one vehicle: a shared setup asset plus any number of named
 * models, each followed by its audio bank. StartLoading starts the setup and the requested model
 * through Resources.LoadAsync and either calls back at once or queues a pending request. Update
 * must be polled: it finishes the setup, moves each model from asset load to bank load, and then
 * fires and removes queued callbacks whose model is ready. A model that fails to load falls back
 * to the vehicle's default model under the requested name.
 */
using UnityEngine;
using Gameplay.Progression;
using System.Collections.Generic;

namespace Gameplay
{
    public class VehicleLoaderEntry
    {
        /// <summary>
        /// Shared by the entry and by each model entry; Loading is set only when
        /// Resources.LoadAsync returned a request.
        /// </summary>
        public enum EState
        {
            NotLoaded,
            Loading,
            Loaded,
        }

        public delegate void OnLoadingCompleteDelegate(VehicleLoaderEntry entry, VehicleChoice vehicleChoice);

        /// <summary>
        /// Model entries start empty and are created on demand by model name.
        /// </summary>
        public VehicleLoaderEntry(VehicleLoaderModule loaderModule, int vehicleIndex, VehicleProperties properties)
        {
            m_vehicleIndex = vehicleIndex;
            m_properties = properties;
            m_modelEntries = new List<VehicleModelEntry>();
            m_loadingOperations = new List<LoadingOperation>(8);
        }

        public int VehicleIndex
        {
            get { return m_vehicleIndex; }
        }

        public VehicleProperties Properties
        {
            get { return m_properties; }
        }

        public VehicleSetup Setup
        {
            get { return m_setup; }
        }

        public bool IsLoaded
        {
            get { return m_state == EState.Loaded; }
        }

        public bool IsLoading
        {
            get { return m_state == EState.Loading; }
        }

        /// <summary>
        /// True while any model is between its load request and its bank being loaded; the module
        /// uses this with IsLoading to decide when all vehicles are ready.
        /// </summary>
        public bool IsLoadingModels
        {
            get
            {
                for(int i = 0, count = m_modelEntries.Count; i < count; ++i)
                {
                    if(m_modelEntries[i].State == EState.Loading)
                        return true;
                }
                return false;
            }
        }

        public bool IsUnloaded
        {
            get { return m_state == EState.NotLoaded; }
        }

        public string VehicleName
        {
            get { return m_properties.name; }
        }

        public string LocalisationTag
        {
            get { return m_properties.LocalisationTag; }
        }

        public bool AvailableInMaster
        {
            get { return m_properties.AvailableInMaster; }
        }

        public bool AvailableInDLC
        {
            get { return m_properties.AvailableInDLC; }
        }

        public bool AvailableInSkirmishAuto
        {
            get { return m_properties.AvailableInSkirmishAuto; }
        }

        public VehicleModelEntry GetModelEntry(int modelIndex)
        {
            return m_modelEntries[modelIndex];
        }

        public VehicleModelEntry GetModelEntry(string modelName)
        {
            for(int i = 0, count = m_modelEntries.Count; i < count; ++i)
            {
                if(m_modelEntries[i].ModelName == modelName)
                    return m_modelEntries[i];
            }
            return null;
        }

        /// <summary>
        /// An unknown model name counts as not loaded rather than failing.
        /// </summary>
        public bool IsModelLoaded(string modelName)
        {
            for(int i = 0, count = m_modelEntries.Count; i < count; ++i)
            {
                if(m_modelEntries[i].ModelName == modelName)
                    return m_modelEntries[i].State == EState.Loaded;
            }
            return false;
        }

        /// <summary>
        /// Compares by reference against the model assets held by entries; -1 means no entry holds
        /// this model.
        /// </summary>
        public int GetModelIndex(VehicleModel model)
        {
            for(int i = 0, count = m_modelEntries.Count; i < count; ++i)
            {
                if(m_modelEntries[i].Model == model)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Setup loading starts only from NotLoaded, so repeated calls share one setup request; the
        /// model request is made on every call and StartLoadingModel ignores models already loading
        /// or loaded.
        /// </summary>
        public void StartLoading(VehicleChoice vehicleChoice, OnLoadingCompleteDelegate onLoadingComplete = null)
        {
            if(m_state == EState.NotLoaded)
            {
                string setupPathName = GetSetupPath();
                // If LoadAsync returns null the state stays NotLoaded, so the next StartLoading
                // call asks again.
                m_setupLoadingOperation = Resources.LoadAsync(setupPathName);
                if(m_setupLoadingOperation != null)
                {
                    m_state = EState.Loading;
                }
            }

            string modelName = vehicleChoice.SkinDescription.ModelName;
            StartLoadingModel(modelName);
                      
            // The callback fires immediately only when both the setup and this model are ready;
            // otherwise the request is queued and Update invokes it later.
            if(m_state == EState.Loaded && IsModelLoaded(modelName))
            {
                if(onLoadingComplete != null)
                    onLoadingComplete(this, vehicleChoice);
            }
            else
            {
                m_loadingOperations.Add(new LoadingOperation(vehicleChoice, onLoadingComplete));
            }
        }

        /// <summary>
        /// Cancels one queued request, matched by VehicleChoice.Equals and the same delegate, so a
        /// null delegate only matches a request queued with null. Once the setup and this model are
        /// loaded, nothing is removed.
        /// </summary>
        public void StopLoading(VehicleChoice vehicleChoice, OnLoadingCompleteDelegate onLoadingComplete = null)
        {
            string modelName = vehicleChoice.SkinDescription.ModelName;
            if (m_state != EState.Loaded || !IsModelLoaded(modelName))
            {
                for (int i = 0, count = m_loadingOperations.Count; i < count; ++i)
                {
                    LoadingOperation loadingOp = m_loadingOperations[i];
                    if (loadingOp.VehicleChoice.Equals(vehicleChoice) && loadingOp.OnLoadingComplete == onLoadingComplete)
                    {
                        m_loadingOperations.RemoveAt(i);
                        // Only the first match is removed, so a request queued twice needs two
                        // calls.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Releases the model's audio bank through the bank manager and drops the entry; later
        /// entries shift down one index, so any stored model index becomes stale.
        /// </summary>
        public void UnloadModel(int modelIndex)
        {
            VehicleModelEntry modelEntry = m_modelEntries[modelIndex];
            if (modelEntry.Model != null)
            {
                modelEntry.Model = null;
            }
            if (modelEntry.LoadingOperation != null)
            {
                modelEntry.LoadingOperation = null;
            }
            if(modelEntry.BankDescription != null)
            {
                Engine.Audio.AudioSystem.Instance().m_bankManager.RequestUnloadBankExternal(modelEntry.BankDescription.m_bank, Engine.Audio.CategoryType.Vehicle);
                modelEntry.BankDescription = null;
            }

            m_modelEntries.RemoveAt(modelIndex);
        }

        /// <summary>
        /// Acts only on a fully Loaded entry, unloading models from index 0 until none remain and
        /// then dropping the setup.
        /// </summary>
        public void Unload()
        {
            if(m_state == EState.Loaded)
            {
                while (m_modelEntries.Count > 0) UnloadModel(0);

                m_setup = null;
                m_state = EState.NotLoaded;
            }
        }

        /// <summary>
        /// Advances the setup first, then every model entry, then fires ready callbacks, so a model
        /// that finishes this frame is reported in the same call.
        /// </summary>
        public void Update()
        {
            switch (m_state)
            {
                case EState.Loading:
                    {
                        bool finished = true;

                        if (m_setupLoadingOperation != null)
                        {
                            if (m_setupLoadingOperation.isDone)
                            {
                                // The asset is cast with as, so a missing or differently typed
                                // setup leaves m_setup null yet still marks the entry Loaded.
                                m_setup = m_setupLoadingOperation.asset as VehicleSetup;
                                m_setupLoadingOperation = null;
                            }
                            else finished = false;
                        }

                        if (finished) m_state = EState.Loaded;
                    }
                    break;
            }

            // Models are advanced whatever the setup state is.
            for(int i = 0, count = m_modelEntries.Count; i < count; ++i)
                UpdateModelLoading(i);

            if (m_state == EState.Loaded)
            {
                int count = m_loadingOperations.Count;
                // Walks backwards so RemoveAt does not shift entries not yet visited; callbacks
                // therefore fire newest request first.
                for (int i = count - 1; i >= 0; --i)
                {
                    if (IsModelLoaded(m_loadingOperations[i].VehicleChoice.SkinDescription.ModelName))
                    {
                        if (m_loadingOperations[i].OnLoadingComplete != null)
                            m_loadingOperations[i].OnLoadingComplete(this, m_loadingOperations[i].VehicleChoice);
                        m_loadingOperations.RemoveAt(i);
                    }
                }
            }
        }

        private string GetSetupPath()
        {
            // For a vehicle named Tank this gives Vehicles/Tank/Tank_Setup, a path under a
            // Resources folder.
            return string.Format("Vehicles/{0}/{0}_Setup", m_properties.name);
        }

        private string GetModelPath(string modelName)
        {
            // For vehicle Tank and model Desert this gives Vehicles/Tank/Desert.
            return string.Format("Vehicles/{0}/{1}", m_properties.name, modelName);
        }

        private string GetDefaultModelName()
        {
            return m_properties.DefaultModel.ReferenceName;
        }

        /// <summary>
        /// Finds or creates the entry for this name; only a NotLoaded entry issues a load, so a
        /// model already loading or loaded is left alone.
        /// </summary>
        private void StartLoadingModel(string modelName)
        {
            VehicleModelEntry modelEntry = GetModelEntry(modelName);
            if(modelEntry == null)
            {
                modelEntry = new VehicleModelEntry();
                modelEntry.ModelName = modelName;
                modelEntry.State = EState.NotLoaded;
                m_modelEntries.Add(modelEntry);
            }

            if(modelEntry.State == EState.NotLoaded)
            {
                string modelPath = GetModelPath(modelName);
                modelEntry.Model = null;
                modelEntry.BankDescription = null;
                modelEntry.LoadingOperation = Resources.LoadAsync(modelPath);
                if(modelEntry.LoadingOperation != null)
                {
                    modelEntry.State = EState.Loading;
                }
            }
        }

        /// <summary>
        /// Two phases per model: while Model is null it polls the asset request, then it requests
        /// the audio bank and waits for the bank manager to mark it loaded.
        /// </summary>
        private void UpdateModelLoading(int modelIndex)
        {
            VehicleModelEntry modelEntry = m_modelEntries[modelIndex];
            if(modelEntry.State != EState.Loaded)
            {
                if(modelEntry.Model == null)
                {
                    if(modelEntry.LoadingOperation.isDone)
                    {
                        modelEntry.Model = modelEntry.LoadingOperation.asset as VehicleModel;
                        // The entry keeps the requested ModelName while the default model loads,
                        // so IsModelLoaded and queued callbacks for that name succeed with the
                        // default; the name check avoids reissuing a request for the default model
                        // itself.
                        if(modelEntry.Model == null && modelEntry.ModelName != GetDefaultModelName())
                        {
                            // if we didn't find the model, revert to the default model

                            string defaultModelPathName = GetModelPath(GetDefaultModelName());
                            modelEntry.Model = null;
                            modelEntry.LoadingOperation = Resources.LoadAsync(defaultModelPathName);
                        }
                    }
                }
                else
                {
                    // Model loaded, now load bank. 
                    if (modelEntry.BankDescription == null)
                    {
                        // The model's own audio bank is preferred; otherwise the bank comes from
                        // the setup's gameplay audio, which needs the setup to have finished
                        // loading. If neither is available bankId stays null and is still passed
                        // to the bank manager.
                        Engine.Audio.BankId bankId = null;
                        if (modelEntry.Model.VehicleAudio != null)
                            bankId = modelEntry.Model.VehicleAudio.Bank;
                        else if (m_setup != null)
                            bankId = m_setup.VehicleGameplay.VehicleAudio.Bank;
                        modelEntry.BankDescription = Engine.Audio.AudioSystem.Instance().m_bankManager.RequestLoadBankExternal(bankId, Engine.Audio.CategoryType.Vehicle);
                    }
                    else if (modelEntry.BankDescription.m_loaded)
                    {
                        // A model counts as loaded only once its bank reports loaded, not when its
                        // asset arrives.
                        modelEntry.State = EState.Loaded;
                    }
                }
            }
        }

        /// <summary>
        /// Per-model record; Model stays null until the asset has been obtained, which
        /// UpdateModelLoading uses to pick its phase.
        /// </summary>
        public class VehicleModelEntry
        {
            public EState State;
            public string ModelName;
            public VehicleModel Model;
            public ResourceRequest LoadingOperation;
            public Engine.Audio.BankDescription BankDescription;
        }

        /// <summary>
        /// A pending StartLoading request waiting for the setup and its model to finish.
        /// </summary>
        private class LoadingOperation
        {
            public VehicleChoice VehicleChoice;
            public OnLoadingCompleteDelegate OnLoadingComplete;

            public LoadingOperation(VehicleChoice vehicleChoice, OnLoadingCompleteDelegate onLoadingComplete)
            {
                VehicleChoice = vehicleChoice;
                OnLoadingComplete = onLoadingComplete;
            }
        }

        private int m_vehicleIndex;
        private VehicleProperties m_properties;
        /// <summary>
        /// Describes the setup asset only; model progress lives in each VehicleModelEntry.
        /// </summary>
        private EState m_state;
        private VehicleSetup m_setup;
        private ResourceRequest m_setupLoadingOperation;
        private List<VehicleModelEntry> m_modelEntries;
        private List<LoadingOperation> m_loadingOperations;
    }
}
