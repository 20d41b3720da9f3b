/*
 * Unity component that drives the game's modules and data objects. GameModule and GameData
 * instances are registered through static callbacks run at Start, which initialises them in three
 * phases: before, around and after the engine's own items, with hook callbacks in between. Once
 * all are initialised, it forwards Unity messages to modules in registration order, lets each
 * process the scenes already open on the first Update, and runs a queued pipeline of additive
 * scene loads and unloads each frame. Before modules hear that a scene has loaded, each
 * NetworkIdentity in it that is neither client nor server gets a scene id derived from its
 * hierarchy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

namespace Engine
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so the root scene load in LoadRootScene happens at most once, even when the
        /// scene was already open.
        /// </summary>
        private static bool m_rootSceneLoaded;
        /// <summary>
        /// Static, so it stays set beyond this instance; preloaded scene processing runs only while
        /// it is false.
        /// </summary>
        private static bool m_firstUpdateHappened;

        /// <summary>
        /// Found by name at the end of Start; null when no active object of that name exists.
        /// </summary>
        private static GameObject m_earlySplashScreen;

        public delegate void RegisterModulesDelegate();

        /// <summary>
        /// Registration hooks, set before Start runs. RegisterModules calls them in this order, and
        /// items registered by the middle hook count as engine items.
        /// </summary>
        public static RegisterModulesDelegate PreEngineModuleRegistration { get; set; }
        public static RegisterModulesDelegate EngineModuleRegistration { get; set; }
        public static RegisterModulesDelegate PostEngineModuleRegistration { get; set; }
        /// <summary>
        /// Hooks called by Start between the phases: before the engine items, after the engine
        /// items, and after everything.
        /// </summary>
        public static RegisterModulesDelegate PreEngineInitCallback { get; set; }
        public static RegisterModulesDelegate PostEngineInitCallback { get; set; }
        public static RegisterModulesDelegate PostGameInitCallback { get; set; }

        /// <summary>
        /// The lists fix the order of initialisation and of every forwarded call. The dictionaries
        /// map each item's exact runtime type to it for lookup.
        /// </summary>
        private List<GameModule> m_orderedGameModules;
        private List<GameData> m_orderedGameData;

        private Dictionary<Type, GameModule> m_quickAccessGameModules;
        private Dictionary<Type, GameData> m_quickAccessGameData;

        /// <summary>
        /// Scene names queued by LoadScene and UnloadScene wait here until the next
        /// ProcessSceneLoading moves them into the in-flight collections.
        /// </summary>
        private List<string> m_scenesToLoad;
        private Dictionary<string, AsyncOperation> m_loadingScenes;

        private List<string> m_scenesToUnload;
        private List<string> m_unloadingScenes;

        private int m_rootSceneBuildIndex;
        private Scene m_rootScene;
        /// <summary>
        /// Active scenes saved by the Begin methods, restored last-in-first-out by the End methods.
        /// </summary>
        private Stack<Scene> m_activeScenes;

        private static GameManager s_instance = null;

        private string[] m_preloadedSceneNames;

        public static GameManager Instance()
        {
            return s_instance;
        }
        /// <summary>
        /// False until Start has initialised everything; all forwarded Unity messages return early
        /// until then.
        /// </summary>
        private bool m_areAllModulesInitialised = false;

        /// <summary>
        /// Set by RegisterModules: where the engine items start in the ordered lists and how many
        /// there are.
        /// </summary>
        private int m_engineDataStartIndex;
        private int m_engineDataCount;

        private int m_engineModulesStartIndex;
        private int m_engineModulesCount;

        public int RootSceneBuildIndex
        {
            get { return m_rootSceneBuildIndex; }
        }
        public Scene RootScene
        {
            get { return m_rootScene; }
        }
        public string[] PreloadedSceneNames
        {
            get { return m_preloadedSceneNames; }
        }
        public List<GameData> Data
        {
            get { return m_orderedGameData; }
        }
        public List<GameModule> Modules
        {
            get { return m_orderedGameModules; }
        }

        /// <summary>
        /// Matches the exact registered type only. Returns null when nothing of that type is
        /// registered, and a registered subclass is not found by its base type.
        /// </summary>
        public T GetGameData<T>() where T : GameData
        {
            GameData returnData = null;

            m_quickAccessGameData.TryGetValue(typeof(T), out returnData);

            return (T)returnData;
        }
        public T GetGameModule<T>() where T : GameModule
        {
            GameModule returnModule = null;

            m_quickAccessGameModules.TryGetValue(typeof(T), out returnModule);

            return (T)returnModule;
        }
        /// <summary>
        /// A repeat of the same instance is ignored. The dictionary is keyed by type, so a second,
        /// different instance of the same type makes Dictionary.Add throw.
        /// </summary>
        public void Register(GameData data)
        {
            if (m_orderedGameData.Contains(data))
                return;

            m_orderedGameData.Add(data);
            m_quickAccessGameData.Add(data.GetType(), data);
        }
        public void Register(GameModule module)
        {
            if (m_orderedGameModules.Contains(module))
                return;

            m_orderedGameModules.Add(module);
            m_quickAccessGameModules.Add(module.GetType(), module);
        }
        public Scene GetSceneByName(string scene)
        {
            return SceneManager.GetSceneByName(scene);
        }
        /// <summary>
        /// Queues the scene unless it is already loaded, queued or loading. The additive async load
        /// starts in the next ProcessSceneLoading.
        /// </summary>
        public void LoadScene(string scene)
        {
            if (!IsSceneLoaded(scene) && !m_scenesToLoad.Contains(scene) && !m_loadingScenes.ContainsKey(scene))
                m_scenesToLoad.Add(scene);
        }
        /// <summary>
        /// Queues the scene unless it is already queued or unloading; whether it is loaded is not
        /// checked.
        /// </summary>
        public void UnloadScene(string scene)
        {
            if (!m_scenesToUnload.Contains(scene) && !m_unloadingScenes.Contains(scene))
                m_scenesToUnload.Add(scene);
        }
        public bool IsSceneLoaded(string name)
        {
            Scene scene = SceneManager.GetSceneByName(name);

            return scene.IsValid() && scene.isLoaded;
        }
        /// <summary>
        /// Returns true with the async progress while loading, or with 0 while still queued.
        /// Returns false with 0 otherwise, including once the load has finished.
        /// </summary>
        public bool IsSceneLoading(string scene, out float progress)
        {
            AsyncOperation loadingOperation;

            if (m_loadingScenes.TryGetValue(scene, out loadingOperation))
            {
                progress = loadingOperation.progress;
                return true;
            }

            if (m_scenesToLoad.Contains(scene))
            {
                progress = 0.0f;
                return true;
            }

            progress = 0.0f;
            return false;
        }
        public bool IsSceneUnloading(string scene)
        {
            if (m_unloadingScenes.Contains(scene))
                return true;

            if (m_scenesToUnload.Contains(scene))
                return true;

            return false;
        }
        /// <summary>
        /// New GameObjects go into the active scene, so the root scene is made active for the
        /// creation and the previous active scene is restored afterwards. The overloads below do
        /// the same.
        /// </summary>
        public GameObject CreateGameObjectInRootScene()
        {
            Scene currentScene = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(m_rootScene);
            GameObject gameObject = new GameObject();
            SceneManager.SetActiveScene(currentScene);

            return gameObject;
        }
        public GameObject CreateGameObjectInRootScene(string name)
        {
            Scene currentScene = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(m_rootScene);
            GameObject gameObject = new GameObject(name);
            SceneManager.SetActiveScene(currentScene);

            return gameObject;
        }
        public GameObject CreateGameObjectInRootScene(string name, params Type[] components)
        {
            Scene currentScene = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(m_rootScene);
            GameObject gameObject = new GameObject(name, components);
            SceneManager.SetActiveScene(currentScene);

            return gameObject;
        }
        /// <summary>
        /// Drops every scene saved by pending Begin calls, so an End call without a new Begin finds
        /// the stack empty and Stack.Pop throws.
        /// </summary>
        public void SetActiveScene(Scene scene)
        {
            m_activeScenes.Clear();
            SceneManager.SetActiveScene(scene);
        }
        /// <summary>
        /// Must be paired with an End call, which restores the scene that was active here.
        /// </summary>
        public void BeginAddGameObjectsToScene(Scene scene)
        {
            m_activeScenes.Push(SceneManager.GetActiveScene());
            SceneManager.SetActiveScene(scene);
        }
        public void BeginAddGameObjectsToRootScene()
        {
            m_activeScenes.Push(SceneManager.GetActiveScene());
            SceneManager.SetActiveScene(m_rootScene);
        }
        public void EndAddGameObjectsToScene()
        {
            SceneManager.SetActiveScene(m_activeScenes.Pop());
        }
        public void EndAddGameObjectsToRootScene()
        {
            EndAddGameObjectsToScene();
        }
        public static void DisableEarlySplashScreen()
        {
            if (m_earlySplashScreen != null)
                m_earlySplashScreen.SetActive(false);
        }
        /// <summary>
        /// Loads the scene named GameManagerScene unless a scene of that name is already valid; a
        /// non-additive load replaces the open scenes. The flag is set either way, so later calls
        /// do nothing.
        /// </summary>
        public static void LoadRootScene(bool loadAdditive)
        {
            if (!m_rootSceneLoaded)
            {
                string rootScene = "GameManagerScene";
                if (!SceneManager.GetSceneByName(rootScene).IsValid())
                {
                    if (loadAdditive)
                        SceneManager.LoadScene(rootScene, LoadSceneMode.Additive);
                    else
                        SceneManager.LoadScene(rootScene);
                }
                m_rootSceneLoaded = true;
            }
        }
        /// <summary>
        /// Runs before Start, so the collections exist before any registration hook adds to them.
        /// The root scene is whichever scene holds this component.
        /// </summary>
        public void Awake()
        {
            m_rootScene = gameObject.scene;
            m_rootSceneBuildIndex = m_rootScene.buildIndex;

            s_instance = this;

            m_orderedGameModules = new List<GameModule>();
            m_quickAccessGameModules = new Dictionary<Type, GameModule>();
            m_orderedGameData = new List<GameData>();
            m_quickAccessGameData = new Dictionary<Type, GameData>();

            m_scenesToLoad = new List<string>();
            m_loadingScenes = new Dictionary<string, AsyncOperation>();

            m_scenesToUnload = new List<string>();
            m_unloadingScenes = new List<string>();

            m_activeScenes = new Stack<Scene>();
        }
        /// <summary>
        /// Within the first phase data initialises before modules; in the engine and final phases
        /// modules go before data.
        /// </summary>
        public void Start()
        {
            RegisterModules();

            for (int i = 0; i < m_engineDataStartIndex; ++i)
            {
                GameData data = m_orderedGameData[i];
                data.Initialise();
            }
            for (int i = 0; i < m_engineModulesStartIndex; ++i)
            {
                GameModule module = m_orderedGameModules[i];
                module.Initialise();
            }

            if (PreEngineInitCallback != null)
                PreEngineInitCallback();

            for (int i = 0; i < m_engineModulesCount; ++i)
            {
                GameModule module = m_orderedGameModules[m_engineModulesStartIndex + i];
                module.Initialise();
            }
            for (int i = 0; i < m_engineDataCount; ++i)
            {
                GameData data = m_orderedGameData[m_engineDataStartIndex + i];
                data.Initialise();
            }

            if (PostEngineInitCallback != null)
                PostEngineInitCallback();

            for (int i = m_engineModulesStartIndex + m_engineModulesCount; i < m_orderedGameModules.Count; ++i)
            {
                GameModule module = m_orderedGameModules[i];
                module.Initialise();
            }
            for (int i = m_engineDataStartIndex + m_engineDataCount; i < m_orderedGameData.Count; ++i)
            {
                GameData data = m_orderedGameData[i];
                data.Initialise();
            }

            if (PostGameInitCallback != null)
                PostGameInitCallback();
            
            // Set only after every phase and hook has run, so an exception in any Initialise
            // leaves forwarding switched off.
            m_areAllModulesInitialised = true;

            // Cache the root splash screen
            m_earlySplashScreen = GameObject.Find("EarlySplashScreen");
        }
        public void Update()
        {
            if (!m_areAllModulesInitialised)
                return;

            // First initialised frame only: every open scene other than the root counts as
            // preloaded.
            if (!m_firstUpdateHappened)
            {
                int sceneCount = SceneManager.sceneCount;
                // Sized for exactly one open scene having the root build index; the loop below
                // fills the other entries in scene order.
                m_preloadedSceneNames = new string[sceneCount - 1];
                
                Scene[] preloadedScenes = new Scene[sceneCount - 1];
                int index = 0;
                for (int i = 0; i < sceneCount; ++i)
                {
                    Scene scene = SceneManager.GetSceneAt(i);
                    if (scene.buildIndex != m_rootSceneBuildIndex)
                    {
                        preloadedScenes[index++] = scene;
                        // index was already advanced on the line above, so index - 1 is the slot
                        // just filled.
                        m_preloadedSceneNames[index - 1] = scene.name;
                    }
                }

                // All modules and then all data process the preloaded scenes before any of them
                // gets OnFinishedProcessingPreloadedScenes.
                for (int i = 0; i < m_orderedGameModules.Count; ++i)
                    m_orderedGameModules[i].ProcessPreloadedScenes(preloadedScenes);
                for (int i = 0; i < m_orderedGameData.Count; ++i)
                    m_orderedGameData[i].ProcessPreloadedScenes(preloadedScenes);

                for (int i = 0; i < m_orderedGameModules.Count; ++i)
                    m_orderedGameModules[i].OnFinishedProcessingPreloadedScenes();
                for (int i = 0; i < m_orderedGameData.Count; ++i)
                    m_orderedGameData[i].OnFinishedProcessingPreloadedScenes();

                ProcessSceneLoading();
                
                m_firstUpdateHappened = true;
            }

            // Modules update before the queued scene work, so load and unload requests made during
            // this Update start in the same frame.
            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].Update();

            ProcessSceneLoading();
        }
        /// <summary>
        /// Skipped until the first Update has processed the preloaded scenes.
        /// </summary>
        public void FixedUpdate()
        {
            if (!m_areAllModulesInitialised)
                return;

            if (m_firstUpdateHappened)
                for (int i = 0; i < m_orderedGameModules.Count; ++i)
                    m_orderedGameModules[i].FixedUpdate();
        }
        public void LateUpdate()
        {
            if (!m_areAllModulesInitialised)
                return;

            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].LateUpdate();

        }
        public void OnRenderObject()
        {
            if (!m_areAllModulesInitialised)
                return;

            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].OnRenderObject();
        }
        public void OnApplicationFocus(bool focus)
        {
            if (!m_areAllModulesInitialised)
                return;

            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].OnApplicationFocus(focus);
        }
        public void OnApplicationPause(bool pause)
        {
            if (!m_areAllModulesInitialised)
                return;

            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].OnApplicationPause(pause);
        }
        public void OnApplicationQuit()
        {
            if (!m_areAllModulesInitialised)
                return;

            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].OnApplicationQuit();
        }
        public void OnDestroy()
        {
            if (!m_areAllModulesInitialised)
                return;

            // Reverse order so data and modules registered later shut down before the ones they
            // may depend on.
            for (int i = m_orderedGameData.Count - 1; i >= 0; --i)
                m_orderedGameData[i].OnGameManagerDestroy();
            for (int i = m_orderedGameModules.Count - 1; i >= 0; --i)
                m_orderedGameModules[i].OnGameManagerDestroy();

            s_instance = null;
        }
        /// <summary>
        /// Counts taken before and after the engine hook mark its items. For example, with 2
        /// modules registered before it and 5 after it, m_engineModulesStartIndex is 2 and
        /// m_engineModulesCount is 3, so Start initialises indexes 0-1, then 2-4, then any beyond.
        /// </summary>
        private void RegisterModules()
        {
            if (PreEngineModuleRegistration != null)
                PreEngineModuleRegistration();

            m_engineDataStartIndex = m_orderedGameData.Count;
            m_engineModulesStartIndex = m_orderedGameModules.Count;

            if (EngineModuleRegistration != null)
                EngineModuleRegistration();

            m_engineDataCount = m_orderedGameData.Count - m_engineDataStartIndex;
            m_engineModulesCount = m_orderedGameModules.Count - m_engineModulesStartIndex;

            if (PostEngineModuleRegistration != null)
                PostEngineModuleRegistration();
        }
        /// <summary>
        /// Each call runs four steps in order: it starts queued unloads, finishes unloads whose
        /// scene is gone or no longer loaded, starts queued loads, then finishes loads whose async
        /// operation is done. Each finishing step raises the matching notification.
        /// </summary>
        private void ProcessSceneLoading()
        {
            for (int i = 0; i < m_scenesToUnload.Count; ++i)
            {
                string scene = m_scenesToUnload[i];
                OnSceneWillStartUnloading(scene);
                // Modules are told before the unload call. The name then stays in
                // m_unloadingScenes until the check below sees the scene gone.
                SceneManager.UnloadScene(scene);
                m_unloadingScenes.Add(scene);
            }
            m_scenesToUnload.Clear();

            // Runs backwards so that RemoveAt does not skip the entry after a removed one.
            for (int i = m_unloadingScenes.Count - 1; i >= 0; --i)
            {
                string scene = m_unloadingScenes[i];
                Scene unloadingScene = SceneManager.GetSceneByName(scene);
                if (!unloadingScene.IsValid() || !unloadingScene.isLoaded)
                {
                    OnSceneUnloaded(scene);
                    m_unloadingScenes.RemoveAt(i);
                }
            }

            for (int i = 0; i < m_scenesToLoad.Count; ++i)
            {
                string scene = m_scenesToLoad[i];
                OnSceneWillStartLoading(scene);
                AsyncOperation op = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
                // When Unity returns no operation, the scene is dropped from tracking, though
                // modules were already told it would start loading.
                if (op != null)
                {
                    m_loadingScenes.Add(scene, op);
                }
            }
            m_scenesToLoad.Clear();

            if (m_loadingScenes.Count > 0)
            {
                // Finished names are collected first because the dictionary cannot be changed
                // while it is being enumerated.
                List<string> finishedObjects = new List<string>();

                foreach (var item in m_loadingScenes)
                {
                    if (item.Value.isDone)
                    {
                        string scene = item.Key;
                        OnSceneLoaded(scene);
                        finishedObjects.Add(scene);
                    }
                }
                for (int i = 0; i < finishedObjects.Count; ++i)
                    m_loadingScenes.Remove(finishedObjects[i]);
            }
        }
        /// <summary>
        /// Load notifications go to modules in registration order, and the unload notifications
        /// below go in reverse order. GameData objects get none of these.
        /// </summary>
        public void OnSceneWillStartLoading(string scene)
        {
            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].OnSceneWillStartLoading(scene);
        }
        /// <summary>
        /// Scene ids are assigned before any module hears that the scene has loaded.
        /// </summary>
        public void OnSceneLoaded(string scene)
        {
            ProcessSceneNetworkIdentities(scene);

            for (int i = 0; i < m_orderedGameModules.Count; ++i)
                m_orderedGameModules[i].OnSceneLoaded(scene);
        }
        public void OnSceneWillStartUnloading(string scene)
        {
            for (int i = m_orderedGameModules.Count - 1; i >= 0; --i)
                m_orderedGameModules[i].OnSceneWillStartUnloading(scene);
        }
        public void OnSceneUnloaded(string scene)
        {
            for (int i = m_orderedGameModules.Count - 1; i >= 0; --i)
                m_orderedGameModules[i].OnSceneUnloaded(scene);
        }
        /// <summary>
        /// Gives each NetworkIdentity under the scene's root objects a scene id built only from its
        /// component type name, the names and sibling indexes along its hierarchy, and the scene
        /// name. Identities already acting as client or server keep their current id.
        /// </summary>
        private void ProcessSceneNetworkIdentities(string scene)
        {
            Scene loadedScene = GetSceneByName(scene);
            List<GameObject> objects = new List<GameObject>();
            loadedScene.GetRootGameObjects(objects);

            Dictionary<int, bool> sceneIds = new Dictionary<int, bool>();
            int objectsLen = objects.Count;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int i = 0; i < objectsLen; ++i)
            {
                GameObject obj = objects[i];

                NetworkIdentity[] identities = obj.GetComponentsInChildren<NetworkIdentity>();
                for (int j = 0, len = identities.Length; j < len; ++j)
                {
                    NetworkIdentity identity = identities[j];

                    if (identity.isClient || identity.isServer)
                        continue;

                    int sceneId = 0;

                    // Hash order: type name first, then for each transform from the object up to
                    // the root its sibling index (none for the root) and name hash, then the scene
                    // name. For example, Door at sibling index 2 under root Level gives type, 2,
                    // Door, Level, scene.
                    List<int> nameHashes = new List<int>(8);

                    // Added component type to the hash value
                    nameHashes.Add(HashUtils.HashString(identity.GetType().FullName));

                    // Create a hash based on the game object's name plus the names of its parents
                    for (Transform t = identity.transform; t != null; t = t.parent)
                    {
                        // Mark off sibling/child relationships
                        if (t.parent != null)
                            nameHashes.Add(t.GetSiblingIndex());

                        nameHashes.Add(HashUtils.HashString(t.name));
                    }

                    // Also add the scene name to the id hash
                    nameHashes.Add(HashUtils.HashString(scene));

                    sceneId = HashUtils.CombineHashCodes(nameHashes);

                    // Disable the object to ensure that it doesn't try to start a connection if a SceneID value is updated
                    identity.gameObject.SetActive(false);

                    identity.ForceSceneId(sceneId);

                    if (sceneIds.ContainsKey(sceneId))
                    {
                        // Build debug hierarchy path to this object !
                        sb.Length = 0;
                        for (Transform t = identity.transform; t != null; t = t.parent)
                        {
                            sb.Insert(0, t.name);
                            sb.Insert(0, ".");
                        }
                        sb.Insert(0, scene);
                    }
                    else
                    {
                        sceneIds.Add(sceneId, true);
                    }
                }
            }
        }
    }
}
