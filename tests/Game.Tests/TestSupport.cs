using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Engine;
using Engine.UI;
using GameDesign;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What the tests do as the engine player would: fill the fields that a scene or asset file
    /// holds, load the game asset scene, run frames, and start a new run of the player in the same
    /// process.
    /// </summary>
    internal static class TestSupport
    {
        /// <summary>
        /// Sets a serialized field, as the engine does when it loads an asset or a scene object.
        /// </summary>
        public static void SetSerializedField(object target, string name, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException("no field " + name);
        }

        public static void SetStaticField(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        /// <summary>
        /// A data asset as the engine loads it: every field it serializes (strings, arrays, lists,
        /// serializable classes) is filled, none is null.
        /// </summary>
        public static void FillSerializedFields(object target, int depth)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object) && type != typeof(UnityEngine.Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
                        continue;
                    Type fieldType = field.FieldType;
                    object value = field.GetValue(target);
                    if (value == null)
                    {
                        if (fieldType == typeof(string))
                            value = "";
                        else if (fieldType.IsArray)
                            value = Array.CreateInstance(fieldType.GetElementType(), 0);
                        else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                            value = Activator.CreateInstance(fieldType);
                        else if (fieldType.IsClass && !fieldType.IsAbstract && !typeof(UnityEngine.Object).IsAssignableFrom(fieldType)
                            && fieldType.IsSerializable && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                            value = Activator.CreateInstance(fieldType, true);
                        else
                            continue;
                        field.SetValue(target, value);
                    }
                    if (depth >= 8 || value is string || value is UnityEngine.Object || !fieldType.IsClass)
                        continue;
                    if (value is IEnumerable)
                    {
                        foreach (object element in (IEnumerable)value)
                        {
                            if (element != null && !(element is string) && !(element is UnityEngine.Object) && element.GetType().IsClass)
                                FillSerializedFields(element, depth + 1);
                        }
                    }
                    else
                    {
                        FillSerializedFields(value, depth + 1);
                    }
                }
            }
        }

        /// <summary>
        /// The game asset scene with its loader holding these assets, loaded (in place of any
        /// loaded before).
        /// </summary>
        public static void LoadGameAssets(params ScriptableObject[] assets)
        {
            GameAssetLoaderComponent earlier = UnityEngine.Object.FindObjectOfType<GameAssetLoaderComponent>();
            if (earlier != null)
            {
                UnityEngine.Object.DestroyImmediate(earlier.gameObject);
            }
            GameAssetSystem assetSystem = new GameAssetSystem();
            assetSystem.Initialise();
            GameAssetSystem.SetGameAssetsScene("GameAssets");
            GameAssetLoaderComponent loader = new GameObject("GameAssetLoader").AddComponent<GameAssetLoaderComponent>();
            SetSerializedField(loader, "m_assets", assets);
            assetSystem.OnSceneLoaded("GameAssets");
        }

        /// <summary>
        /// Boots the player past the store check (the test's own call) and runs the frames given.
        /// </summary>
        public static void BootPastStoreCheck(int frames)
        {
            SteamAPI.StandInStoreCheck(false);
            try
            {
                EnginePlayer.Boot(frames);
            }
            finally
            {
                SteamAPI.StandInStoreCheck(true);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds (the game's clocks run on real time).
        /// </summary>
        public static void RunUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "the game did not get there");
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// What a process keeps from an earlier run of the player, and a new run starts without:
        /// the game manager's root scene and first frame, the game state manager, the console's
        /// commands, the listeners of the game assets, the world effects registered (a run's own,
        /// whose prefabs went with it) and their listener (a level subsystem whose level was never
        /// left keeps listening), the language table, the game mode and input icon assets, and the
        /// loading screens' timer.
        /// </summary>
        public static void ForgetEarlierRun()
        {
            SetStaticField(typeof(GameStateCommon), "s_loadingTimer", 0f);
            SetStaticField(typeof(GameManager), "m_rootSceneLoaded", false);
            SetStaticField(typeof(GameManager), "m_firstUpdateHappened", false);
            SetStaticField(typeof(GameStateManager), "s_instance", null);
            ((IDictionary)typeof(Engine.Console).GetField("m_registeredHandlers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            SetStaticField(typeof(GameAssetSystem), "s_onAssetsLoadedDelegate", null);
            SetStaticField(typeof(GameAssetSystem), "s_afterAssetsLoadedDelegate", null);
            GameDesign.GDElementRegistry.WorldFX.Clear();
            SetStaticField(typeof(GameDesign.GDElementRegistry), "s_onWorldFXRegistered", null);
            SetStaticField(typeof(Localisation), "m_database", null);
            Gameplay.GameModeSpecificProperties.s_assetReference = null;
            SetStaticField(typeof(UiInputProperties), "s_properties", null);
        }

        /// <summary>
        /// Keeps the player's saved games, which the game writes under the user's profile folder,
        /// in a folder of the caller's own until it is disposed; asked for within another one (a
        /// test's own, which its runs share), the same.
        /// </summary>
        public static IDisposable OwnProfileFolder()
        {
            return new ProfileFolder();
        }

        private sealed class ProfileFolder : IDisposable
        {
            /// <summary>The folders kept at once, all the outermost one.</summary>
            private static int s_count;
            private readonly string m_previous = Environment.GetEnvironmentVariable("USERPROFILE");
            private readonly string m_folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));

            public ProfileFolder()
            {
                if (s_count++ == 0)
                    Environment.SetEnvironmentVariable("USERPROFILE", m_folder);
            }

            public void Dispose()
            {
                if (--s_count > 0)
                    return;
                Environment.SetEnvironmentVariable("USERPROFILE", m_previous);
                if (System.IO.Directory.Exists(m_folder))
                    System.IO.Directory.Delete(m_folder, true);
            }
        }

        /// <summary>
        /// A language file of this platform, as the localisation tool writes it: language,
        /// platform, entry count, then id and text pairs; returns its path.
        /// </summary>
        public static string WriteLanguageFile(string language, params string[] idsAndTexts)
        {
            string folder = System.IO.Path.Combine(Application.streamingAssetsPath, "Localisation", "Win");
            string file = System.IO.Path.Combine(folder, "language_" + language + ".lng");
            System.IO.Directory.CreateDirectory(folder);
            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.Create(file)))
            {
                writer.Write(language);
                writer.Write("Win");
                writer.Write(idsAndTexts.Length / 2);
                foreach (string text in idsAndTexts)
                    writer.Write(text);
            }
            return file;
        }

        /// <summary>The actions of a design asset's array, in their order.</summary>
        public static GDActionArray Actions(params GDAction[] actions)
        {
            GDActionArray array = new GDActionArray(actions.Length);
            for (int i = 0; i < actions.Length; ++i)
            {
                array[i] = actions[i];
            }
            return array;
        }
    }
}
