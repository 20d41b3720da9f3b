using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Text;

// The FrontendWorldSceneSystem acts as the 'manager' for all the FrontendWorldScenes in all the loading groups.
//
// Each UiFrontendWorldScene has a unique id and is loaded and unloaded based on the parent UiLoadingGroup.
// The system notifies each scene when its loading group has finished loading and when it starts unloading.
//
// The FrontendWorldSceneSystem will automatically pick a UiFrontendWorldScene to display based on
// the following rules
//
// 1) It will try to match the level you are about to load. 
// 2) Otherwise it will select a random FE World scene to display


namespace Engine.UI
{
    public class FrontendWorldSceneSystem : UiSystemBase
    {
        // system to switch between all the FrontendWorldScenes

        public const int   INVALID_SCENE_ID = 0;

        private static FrontendWorldSceneSystem                       s_instance;

        private UiFrontendWorldScene                                  m_currentFrontendWorldScene;
        private bool                                                  m_currentLoaded             = false;
        private string                                                m_currentLoadedName         = null;

        // A list of all UiFrontendWorldScenes, organised by the array id which is exposed to the UI.
        private List<UiFrontendWorldScene> m_uiFrontendWorldScenes = new List<UiFrontendWorldScene>();

        // Stuff used to cache the scene to be associated with each that level.
        private StringBuilder m_stringBuilder = new StringBuilder(64);

        public static FrontendWorldSceneSystem Instance()
        {
            return s_instance;
        }

        public void OpenSceneBasedOnCurrentLevel()
        {
            // try to find world scene based on current scene.
            m_stringBuilder.Length = 0;
            // The loaded name already comes from GetLoadName, "WS_" plus the level name, so its
            // hash finds the scene id.
            m_stringBuilder.Append(m_currentLoadedName);
            string feSceneName = m_stringBuilder.ToString();
            int feSceneNameHash = HashUtils.HashString(feSceneName);

            if (GetSceneById(feSceneNameHash) != null)
            {
                OpenScene(feSceneNameHash);
            }
            else if(GetNumScenes() > 0)
            {
                // pick a random
                // if there are more than one scene we don't pick the first
                if(GetNumScenes() > 1)
                {
                    // The upper bound of the int Range is exclusive, so index 0 is never chosen
                    // when there is more than one scene. For example, with 3 scenes the pick is 1
                    // or 2.
                    int sceneArrayId = UnityEngine.Random.Range(1, GetNumScenes());
                    OpenScene(GetSceneByArrayId(sceneArrayId));
                }
                else
                {
                    OpenScene(GetSceneByArrayId(0));
                }
            }
        }

        public void OpenScene(int sceneId)
        {
            UiFrontendWorldScene targetFEWorldScene = GetSceneById(sceneId);
            if(targetFEWorldScene == null)
            {
                // no scene found
                return;
            }

            OpenScene(targetFEWorldScene);
        }

        public void OpenScene(UiFrontendWorldScene targetFEWorldScene)
        {
            // Opening the scene that is already current does nothing, so it does not close and
            // reopen it.
            if(targetFEWorldScene != m_currentFrontendWorldScene)
            {
                if(m_currentFrontendWorldScene != null)
                {
                    m_currentFrontendWorldScene.Close();
                }

                targetFEWorldScene.Open();
                m_currentFrontendWorldScene = targetFEWorldScene;

                Rendering.WorldLightManager.SetMode(Rendering.WorldLightMode.FrontendScene);
            }
        }

        public void CloseScene()
        {
            if(m_currentFrontendWorldScene != null)
            {
                m_currentFrontendWorldScene.Close();
                m_currentFrontendWorldScene = null;

                // re-setup the level lighting
                LevelManager.Instance().SetupSelectedScene();
                Rendering.WorldLightManager.SetMode(Rendering.WorldLightMode.Level);
            }
        }

        private string GetLoadName()
        {
            // Returned when there is no LevelManager, or when no level is available in master.
            string loadName = "WS_Blank";

            LevelManager levelManager = LevelManager.Instance();
            if (levelManager != null)
            {
                m_stringBuilder.Length = 0;

                bool foundChosenlevel = false;
                // The first loop stops at the chosen level, so totalAvailable is complete only
                // when that level is not found, which is the only case where it is used.
                int levelCount = levelManager.GetLevelCount();
                int totalAvailable = 0;

                //find total levels available in MPM
                for (int ii=0; ii<levelCount; ++ii )
                {
                    LevelProperties propsOfAny = levelManager.GetLevelPropertiesAt(ii) as LevelProperties;
                    if (propsOfAny != null && propsOfAny.AvailableInMaster)
                    {
                        //count this level
                        ++totalAvailable;

                        //find the chosen one
                        if(levelManager.GetLevelAt(ii).name == LevelLoadingContext.Instance().LevelName)
                        {
                            m_stringBuilder.AppendFormat("WS_{0}", LevelLoadingContext.Instance().LevelName);
                            foundChosenlevel = true;
                            break;
                        }
                    }
                }

                //if we couldnt find the chosen one, pick a random level and use that in stead
                if (!foundChosenlevel)
                {
                    // This picks the nth available level. For example, with levels A(available)
                    // B(not) C(available) and a draw of 1, B is skipped and C is chosen. If
                    // totalAvailable is 0, the draw is 0 and the loop finds nothing.
                    int slidingCounter = UnityEngine.Random.Range(0, totalAvailable);

                    for (int ii=0; ii<levelCount; ++ii)
                    {
                        LevelProperties propsOfAny = levelManager.GetLevelPropertiesAt(ii) as LevelProperties;
                        if (propsOfAny != null && propsOfAny.AvailableInMaster)
                        {
                            if (slidingCounter == 0)
                            {
                                m_stringBuilder.AppendFormat("WS_{0}", levelManager.GetLevelAt(ii).name);
                                foundChosenlevel = true;
                                break;
                            }

                            --slidingCounter;
                        }
                    }
                }
                
                //if calculations worked out and we found something we use it
                if (foundChosenlevel)
                {
                    loadName = m_stringBuilder.ToString();
                }
            }

            return loadName;
        }

        public void PreLoadGroup(UiLoadingGroup.ELoadGroup loadGroup )
        {
            switch( loadGroup )
            {
            case UiLoadingGroup.ELoadGroup.Frontend:
                // Add UiFrontendWorldScene to frontend group
                if(m_uiFrontendWorldScenes.Count == 0)
                {
                    m_currentLoaded = true;
                    m_currentLoadedName = GetLoadName();
                    m_uiLoadingGroups[(int)loadGroup].AddScene(m_currentLoadedName);
                }
                break;

            case UiLoadingGroup.ELoadGroup.InGame:

                // Add UiFrontendWorldScene to inGame group, factoring in that the FE scene may have been added in a previous UI loading group
                // if its a shared contained scene between the loading groups.
                if(m_currentLoaded == false)
                {
                    m_currentLoaded = true;
                    m_currentLoadedName = GetLoadName();

                    m_uiLoadingGroups[(int)loadGroup].AddScene(m_currentLoadedName);
                }
                break;
            }
        }

        public void PostLoadGroup( UiLoadingGroup.ELoadGroup loadGroup)
        {
            switch( loadGroup )
            {
            case UiLoadingGroup.ELoadGroup.Frontend:
                // The name was only added to the group for this one load. Removing it means a
                // later load of the same group chooses again.
                m_uiLoadingGroups[(int)loadGroup].RemoveScene(m_currentLoadedName);
                break;

            case UiLoadingGroup.ELoadGroup.InGame:
                m_uiLoadingGroups[(int)loadGroup].RemoveScene(m_currentLoadedName);
                break;
            }
        }

        public void PreUnloadGroup( UiLoadingGroup.ELoadGroup loadGroup)
        {
            switch (loadGroup)
            {
                case UiLoadingGroup.ELoadGroup.Frontend:
                    // Add UiFrontendWorldScene to frontend group if it is required for the loading screen and the level has changed
                    // if this group is unloaded before the InGame group has had a chance to load in the next FE screen it will now load it
                    // for the loading screen which is likely to be unloaded before its visible
                    if (m_currentLoadedName != GetLoadName())
                    {
                        m_uiLoadingGroups[(int)loadGroup].AddScene(m_currentLoadedName);
                        m_currentLoaded = false;
                    }
                    break;

                case UiLoadingGroup.ELoadGroup.InGame:
                    // Add UiFrontendWorldScene to inGame group if its currently loaded and a level load will happen pre that group being unloaded and the scene being replaced
                    // For the above reason we have to unload if there is a level load happening AND the next FE screen will be different
                    if (LevelLoadingContext.Instance().LoadNext && m_currentLoadedName != GetLoadName())
                    {
                        m_uiLoadingGroups[(int)loadGroup].AddScene(m_currentLoadedName);
                        m_currentLoaded = false;
                    }
                    break;
            }
        }

        public void PostUnloadGroup(UiLoadingGroup.ELoadGroup loadGroup)
        {
            switch (loadGroup)
            {
                case UiLoadingGroup.ELoadGroup.Frontend:
                    //remove from unloadgroup if its added
                    m_uiLoadingGroups[(int)loadGroup].RemoveScene(m_currentLoadedName);
                    break;

                case UiLoadingGroup.ELoadGroup.InGame:
                    //remove from unloadgroup if its added
                    m_uiLoadingGroups[(int)loadGroup].RemoveScene(m_currentLoadedName);
                    break;
            }
        }

        public UiFrontendWorldScene GetSceneById(int sceneId)
        {
            // A sceneId of 0 never matches, even if some scene's id is 0.
            if(sceneId != INVALID_SCENE_ID)
            {
                for(int iEntry = 0; iEntry < m_uiFrontendWorldScenes.Count; ++iEntry)
                {
                    UiFrontendWorldScene entry = m_uiFrontendWorldScenes[iEntry];
                    if( entry.GetSceneId() == sceneId )
                    {
                        return entry;
                    }
                }
            }

            return null;
        }

        public UiFrontendWorldScene GetSceneByArrayId(int id)
        {
            if(id >= 0 && id < m_uiFrontendWorldScenes.Count)
            {
                return m_uiFrontendWorldScenes[id];
            }
            return null;
        }

        public int GetNumScenes()
        {
            return m_uiFrontendWorldScenes.Count;
        }
        
#region System Overrides

        public override void Initialise()
        {
            // Cache loading groups (should always be in the same order for other systems)
            for(int iChild = 0; iChild < transform.childCount; ++iChild)
            {
                Transform pT = transform.GetChild(iChild);

                UiLoadingGroup loadingGroup = pT.GetComponent<UiLoadingGroup>();
                if(loadingGroup != null)
                {
                    if(m_uiLoadingGroups[(int)loadingGroup.LoadingGroup] == null)
                    {
                        m_uiLoadingGroups[(int)loadingGroup.LoadingGroup] = loadingGroup;
                    }
                }
            }

            s_instance = this;
        }
        
        public override void OnUILoadingGroupLoadFinish(UiLoadingGroup.ELoadGroup loadGroup)
        {
            base.OnUILoadingGroupLoadFinish(loadGroup);
            
            int world = m_uiFrontendWorldScenes.Count;
            for (int ii = 0; ii < world; ++ii)
            {
                UiFrontendWorldScene page = m_uiFrontendWorldScenes[ii];
                if (page != null)
                {
                    page.OnUILoadingGroupLoadFinish();
                }
            }
        }

        public override void OnUILoadingGroupUnloadStart(UiLoadingGroup.ELoadGroup loadGroup)
        {
            // The world scenes are notified before the base unload-start handling runs. This is
            // the reverse of load finish, where the base runs first.
            int world = m_uiFrontendWorldScenes.Count;
            for (int ii = 0; ii < world; ++ii)
            {
                UiFrontendWorldScene page = m_uiFrontendWorldScenes[ii];
                if (page != null)
                {
                    page.OnUILoadingGroupUnloadStart();
                }
            }

            base.OnUILoadingGroupUnloadStart(loadGroup);
        }

        protected override void InitialiseScene(Scene scene, UiLoadingGroup.ELoadGroup loadGroup)
        {
            List<GameObject> rootObjects = new List<GameObject>();
            scene.GetRootGameObjects(rootObjects);
            int rootObjectCount = rootObjects.Count;
            for (int iObject = 0; iObject < rootObjectCount; ++iObject)
            {
                GameObject rootObject = rootObjects[iObject];
                // Every root object is validated, not only those that hold a world scene.
                ValidatePageObject(rootObject);

                UiFrontendWorldScene frontendWorldScene = rootObject.GetComponent<UiFrontendWorldScene>();
                if (frontendWorldScene)
                {
                    AddFrontendWorld(frontendWorldScene);
                    frontendWorldScene.Initialise();
                }
            }
        }

        protected override void ShutdownScene(Scene scene)
        {
            List<GameObject> rootObjects = new List<GameObject>();
            scene.GetRootGameObjects(rootObjects);
            int rootObjectCount = rootObjects.Count;
            for (int iObject = 0; iObject < rootObjectCount; ++iObject)
            {
                GameObject rootObject = rootObjects[iObject];
                UiFrontendWorldScene frontendWorldScene = rootObject.GetComponent<UiFrontendWorldScene>();
                if (frontendWorldScene)
                {
                    frontendWorldScene.Shutdown();
                    RemoveFrontendWorld(frontendWorldScene);
                }
            }
        }

        private bool AddFrontendWorld(UiFrontendWorldScene feWorldScene)
        {
            // check id
            int sceneId = feWorldScene.GetSceneId();
            // Ids must be unique. A duplicate is neither registered nor has UiSystem set, but
            // InitialiseScene still initialises it.
            for (int iScene = 0; iScene < m_uiFrontendWorldScenes.Count; ++iScene)
            {
                if (sceneId == m_uiFrontendWorldScenes[iScene].GetSceneId())
                {
                    // id already registered
                    return false;
                }
            }
            
            // register
            feWorldScene.UiSystem = this;

            m_uiFrontendWorldScenes.Add(feWorldScene);

            return true;
        }

        /// <summary>
        /// The scene is removed even if it is m_currentFrontendWorldScene. That reference is only
        /// cleared by CloseScene.
        /// </summary>
        private bool RemoveFrontendWorld(UiFrontendWorldScene feWorldScene)
        {
            return m_uiFrontendWorldScenes.Remove(feWorldScene);
        }

        public UiFrontendWorldScene GetCurrentScene()
        {
            return m_currentFrontendWorldScene;
        }

#endregion // System Overrides
    }
}
