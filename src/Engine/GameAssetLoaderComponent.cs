/*
 * Collects the ScriptableObject assets referenced by a GameAssetLoaderComponent in a dedicated
 * assets scene, groups them by concrete type and serves lookups by type or base type. The register
 * is built when the assets scene is present, either because it was among the preloaded scenes or
 * because OnFinishedProcessingPreloadedScenes asked the game manager to load it and OnSceneLoaded
 * saw it arrive. The next Update raises OnGameAssetsLoaded and then
 * AfterGameAssetsLoadedTriggered. GameAssetAttribute carries per-class metadata such as startup
 * loading and editor naming.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Marks an asset class with a numeric type code plus editor options. The enum and
    /// parameterless constructors funnel into the int constructor, so every type is stored as an
    /// integer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GameAssetAttribute : Attribute
    {
        public GameAssetAttribute(int assetType)
        {
            m_type = assetType;
        }

        public GameAssetAttribute(GameAssetType assetType)
            : this((int)assetType)
        {
        }

        /// <summary>
        /// No category given: the asset is a plain game property.
        /// </summary>
        public GameAssetAttribute()
            : this(GameAssetType.GameProperty)
        {
        }

        private int m_type;

        public bool LoadAtStartup { get; set; }
        public string FriendlyName { get; set; }
        public string Category { get; set; }
        public int Type { get { return m_type; } }
        public bool DrawObjectInspector { get; set; }
        public bool PrefixWithType { get; set; }

        // Specifiy a prefix to remove when determining where an asset should appear in the global asset editors
        public string RemovePrefix { get; set; }

    }

    // Drop in component as an empty game object in your game assets scene that holds the references to all the assets
    public class GameAssetLoaderComponent : MonoBehaviour
    {
        /// <summary>
        /// Filled in the editor; the empty default keeps Assets non-null when nothing is assigned.
        /// </summary>
        [SerializeField]
        private ScriptableObject[] m_assets = new ScriptableObject[0];

        public ScriptableObject[] Assets { get { return m_assets; } }
    }

    public class GameAssetSystem : GameModule
    {
        /// <summary>
        /// A struct holding a list reference: the copy returned by TryGetValue shares the stored
        /// list, so adding to the copy updates the register.
        /// </summary>
        private struct Entry
        {
            public List<ScriptableObject> Assets;
        };

        private static GameAssetSystem s_instance = null;

        private Dictionary<Type, Entry> m_assetRegister;
        private bool m_assetRegisterInitialised = false;
        private bool m_assetLoadedCallbackTriggered = false;

        /// <summary>
        /// Must be set, for example through SetGameAssetsScene, before scenes are processed; names
        /// are matched with exact string equality.
        /// </summary>
        public static string s_gameAssetsScene;

        public delegate void OnGameAssetsLoadedDelegate();

        /// <summary>
        /// Static backing fields let subscribers attach before the system instance exists; the
        /// custom accessors just forward to them.
        /// </summary>
        private static OnGameAssetsLoadedDelegate s_onAssetsLoadedDelegate;
        public static event OnGameAssetsLoadedDelegate OnGameAssetsLoaded
        {
            add { s_onAssetsLoadedDelegate += value; }
            remove { s_onAssetsLoadedDelegate -= value; }
        }

        /// <summary>
        /// Invoked right after the OnGameAssetsLoaded handlers, for work that needs those handlers
        /// to have run first.
        /// </summary>
        private static OnGameAssetsLoadedDelegate s_afterAssetsLoadedDelegate;
        public static event OnGameAssetsLoadedDelegate AfterGameAssetsLoadedTriggered
        {
            add { s_afterAssetsLoadedDelegate += value; }
            remove { s_afterAssetsLoadedDelegate -= value; }
        }

        public static GameAssetSystem Instance() { return s_instance; }

        public GameAssetSystem()
        {
            s_instance = this;
        }

        public override void OnGameManagerDestroy()
        {
            s_instance = null;
        }

        public override void Initialise()
        {
            // The register is created here, and every lookup method dereferences it, so lookups
            // assume Initialise has run.
            m_assetRegister = new Dictionary<Type, Entry>();
        }

        public override void ProcessPreloadedScenes(UnityEngine.SceneManagement.Scene[] preloadedScenes)
        {
            for (int i = 0; i < preloadedScenes.Length; i++)
            {
                // Breaks on the first match, so the register is built at most once here even if
                // the name appears twice.
                if (preloadedScenes[i].name.Equals(s_gameAssetsScene))
                {
                    InitialiseAssetRegister();
                    break;
                }
            }
        }

        public override void OnSceneLoaded(string scene)
        {
            // The flag check stops a later load of the assets scene from adding every asset to the
            // register a second time.
            if (m_assetRegisterInitialised == false &&
                 scene.Equals(s_gameAssetsScene))
            {
                InitialiseAssetRegister();
            }
        }

        public override void OnFinishedProcessingPreloadedScenes()
        {
            // Load assets scene
            if (!m_assetRegisterInitialised)
                GameManager.Instance().LoadScene(s_gameAssetsScene);
        }

        public override void Update()
        {
            // Notify once when the assets are loaded
            if (!m_assetLoadedCallbackTriggered && m_assetRegisterInitialised)
            {
                if (s_onAssetsLoadedDelegate != null)
                {
                    s_onAssetsLoadedDelegate();
                }

                if (s_afterAssetsLoadedDelegate != null)
                {
                    s_afterAssetsLoadedDelegate();
                }

                // Set only after both delegates run. If a handler throws, the flag stays false and
                // the events fire again on the next frame.
                m_assetLoadedCallbackTriggered = true;
            }
        }

        public static void SetGameAssetsScene(string sceneName)
        {
            s_gameAssetsScene = sceneName;
        }

        public static bool IsLoaded()
        {
            // Reads through the instance, so the system must already be constructed.
            return s_instance.m_assetRegisterInitialised;
        }

        /// <summary>
        /// Returns the first asset of the first registered type assignable to T, or null when none
        /// matches. With several matching types, dictionary enumeration order decides which wins.
        /// Assets[0] always exists because each entry is created holding one asset.
        /// </summary>
        public static T GetAsset<T>() where T : UnityEngine.ScriptableObject
        {
            var enumerator = s_instance.m_assetRegister.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (typeof(T).IsAssignableFrom(enumerator.Current.Key))
                {
                    return s_instance.m_assetRegister[enumerator.Current.Key].Assets[0] as T;
                }
            }

            return null;
        }

        public static List<ScriptableObject> GetAssets<T>() where T : UnityEngine.ScriptableObject
        {
            // Lists from every matching type are concatenated; for example, two subclasses holding
            // 2 and 3 assets give a list of 5.
            List<ScriptableObject> foundAssets = new List<ScriptableObject>(32);

            var enumerator = s_instance.m_assetRegister.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (typeof(T).IsAssignableFrom(enumerator.Current.Key))
                {
                    foundAssets.AddRange(s_instance.m_assetRegister[enumerator.Current.Key].Assets);
                }
            }

            return foundAssets;
        }

        /// <summary>
        /// Sums list sizes over the same matches GetAssets uses, without building a list.
        /// </summary>
        public static int GetAssetCount<T>() where T : UnityEngine.ScriptableObject
        {
            int totalCount = 0;
            Dictionary<Type, Entry>.KeyCollection.Enumerator enumerator = s_instance.m_assetRegister.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (typeof(T).IsAssignableFrom(enumerator.Current))
                {
                    totalCount += s_instance.m_assetRegister[enumerator.Current].Assets.Count;
                }
            }

            return totalCount;
        }

        private void InitialiseAssetRegister()
        {
            // If no loader exists in the loaded scenes, the register stays uninitialised and the
            // loaded events never fire.
            GameAssetLoaderComponent loader = UnityEngine.Object.FindObjectOfType<GameAssetLoaderComponent>();
            if (loader != null)
            {
                for (int i = 0; i < loader.Assets.Length; i++)
                {
                    ScriptableObject asset = loader.Assets[i];

                    Entry registerEntry;
                    // Keyed on the exact runtime type, so subclasses get separate entries and
                    // base-type lookups rely on IsAssignableFrom.
                    if (m_assetRegister.TryGetValue(asset.GetType(), out registerEntry))
                    {
                        registerEntry.Assets.Add(asset);
                    }
                    else
                    {
                        registerEntry.Assets = new List<ScriptableObject>(1);
                        registerEntry.Assets.Add(asset);

                        m_assetRegister.Add(asset.GetType(), registerEntry);
                    }
                }

                // Set even for an empty asset array, which still lets the loaded events fire.
                m_assetRegisterInitialised = true;
            }
        }
    }
}
