// Stand-in for the engine's SceneManager. Scene assets are not here: the start registers what a
// scene holds as a builder that creates its objects; a scene that nobody registered loads empty.
// Loads finish at the start of the next frame, as the engine's do.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static partial class SceneManager
    {
        private static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        private static readonly List<string> s_buildOrder = new List<string>();
        private static readonly List<SceneData> s_loaded = new List<SceneData>();
        private static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
        private static int s_nextHandle = 1;
        private static SceneData s_active;
        private static SceneData s_building;
        private static SceneData s_dontDestroyOnLoad;

        private sealed class PendingLoad
        {
            public string m_name;
            public LoadSceneMode m_mode;
            public AsyncOperation m_operation;
        }

        /// <summary>
        /// Stand-in only: says what a scene holds, in the place of the scene asset. The builder
        /// creates the scene's objects; it runs each time the scene loads.
        /// </summary>
        public static void RegisterScene(string sceneName, Action builder)
        {
            s_builders[sceneName] = builder;
            if (!s_buildOrder.Contains(sceneName))
                s_buildOrder.Add(sceneName);
        }

        /// <summary>Stand-in only: forgets every scene and object, for a fresh start.</summary>
        public static void Reset()
        {
            s_builders.Clear();
            s_buildOrder.Clear();
            s_loaded.Clear();
            s_pending.Clear();
            s_active = null;
            s_building = null;
            s_dontDestroyOnLoad = null;
        }

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (s_building != null)
                    return s_building;
                if (s_active == null)
                {
                    s_active = CreateSceneData("Untitled");
                    s_loaded.Add(s_active);
                }
                return s_active;
            }
        }

        internal static SceneData DontDestroyOnLoadScene
        {
            get
            {
                if (s_dontDestroyOnLoad == null)
                {
                    s_dontDestroyOnLoad = CreateSceneData("DontDestroyOnLoad");
                    s_dontDestroyOnLoad.m_buildIndex = -1;
                }
                return s_dontDestroyOnLoad;
            }
        }

        /// <summary>Every scene whose objects are live, the DontDestroyOnLoad one included.</summary>
        internal static List<SceneData> LoadedScenes()
        {
            List<SceneData> scenes = new List<SceneData>(s_loaded);
            if (s_dontDestroyOnLoad != null)
                scenes.Add(s_dontDestroyOnLoad);
            return scenes;
        }

        private static SceneData CreateSceneData(string sceneName)
        {
            SceneData data = new SceneData();
            data.m_name = sceneName;
            data.m_handle = s_nextHandle++;
            data.m_isLoaded = true;
            int index = s_buildOrder.IndexOf(sceneName);
            data.m_buildIndex = index >= 0 ? index : -1;
            return data;
        }

        public static int sceneCount
        {
            get { return s_loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveSceneData);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !s_loaded.Contains(scene.Data))
                return false;
            s_active = scene.Data;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(s_loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData data in s_loaded)
            {
                if (data.m_name == name)
                    return new Scene(data);
            }
            return new Scene(null);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Queue(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Queue(sceneName, mode);
        }

        private static AsyncOperation Queue(string sceneName, LoadSceneMode mode)
        {
            PendingLoad load = new PendingLoad();
            load.m_name = sceneName;
            load.m_mode = mode;
            load.m_operation = new AsyncOperation();
            s_pending.Add(load);
            return load.m_operation;
        }

        public static bool UnloadScene(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (!scene.IsValid())
                return false;
            Unload(scene.Data);
            return true;
        }

        private static void Unload(SceneData data)
        {
            if (!s_loaded.Contains(data))
                return;
            foreach (GameObject root in data.m_roots.ToArray())
                EngineLoop.DestroyNow(root);
            data.m_isLoaded = false;
            s_loaded.Remove(data);
            if (s_active == data)
                s_active = s_loaded.Count > 0 ? s_loaded[0] : null;
        }

        /// <summary>
        /// Stand-in only, called by the loop at the start of a frame: finishes the loads asked
        /// for since the last frame.
        /// </summary>
        internal static void ProcessPendingLoads()
        {
            List<PendingLoad> pending = new List<PendingLoad>(s_pending);
            s_pending.Clear();
            foreach (PendingLoad load in pending)
            {
                if (load.m_mode == LoadSceneMode.Single)
                {
                    foreach (SceneData data in s_loaded.ToArray())
                        Unload(data);
                }
                SceneData scene = CreateSceneData(load.m_name);
                s_loaded.Add(scene);
                if (load.m_mode == LoadSceneMode.Single || s_active == null)
                    s_active = scene;
                Action builder;
                // A name with no builder still gets an empty scene here, whereas Unity logs an
                // error and loads nothing for a scene it cannot find.
                if (s_builders.TryGetValue(load.m_name, out builder))
                {
                    SceneData previous = s_building;
                    s_building = scene;
                    EngineLoop.BeginDeferredAwake();
                    try
                    {
                        builder();
                    }
                    finally
                    {
                        s_building = previous;
                        EngineLoop.EndDeferredAwake();
                    }
                }
                load.m_operation.Complete();
            }
        }
    }
}
