using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Engine;
using Engine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// A run of the game from the start, past the store check (the test's own call), with what the
    /// scenes and asset files that the game loads would hold, built in code: the root scene (as
    /// the start registers it), the "ui" scene (the ui sounds, the screen fade, and the menu,
    /// overlay, popup and world scene systems, each with a loading group of every kind listing
    /// the page scenes added for it), the page scenes, and the GameAssets scene, whose loader
    /// holds the data assets. The game's own modules load all of it and hand it on. The run ends
    /// with the test (Dispose): the game quits and the process forgets what it kept of the run.
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        private readonly List<(Type system, UiLoadingGroup.ELoadGroup group, string scene)> m_pages = new List<(Type, UiLoadingGroup.ELoadGroup, string)>();
        private readonly List<ScriptableObject> m_assets = new List<ScriptableObject>();
        private readonly HashSet<ScriptableObject> m_defaults = new HashSet<ScriptableObject>();

        /// <summary>The errors and exceptions logged since the run started.</summary>
        public readonly List<string> Errors = new List<string>();

        public TestGame()
        {
            EngineLoop.Reset();
            UnityEngine.Networking.NetworkManager.singleton = null;
            ForgetEarlierRun();
            Application.logMessageReceived += KeepError;

            LocalisationProperties localisation = Asset<LocalisationProperties>("Localisation");
            localisation.LanguagesStrings[(int)Localisation.Languages.English] = "English";
            localisation.LanguagesStrings[(int)Localisation.Languages.French] = "French";
            localisation.LanguagesAudioArray[(int)Localisation.Languages.English] = "English(US)";
            localisation.LanguagesAudioArray[(int)Localisation.Languages.French] = "French(France)";
            localisation.PlatformStrings[(int)Localisation.Platforms.Win] = "Win";
            // The game reads the English language file when its assets load: its language, its
            // platform and its count of texts, here none (a test may write its own after this).
            WriteLanguageFile("English");
            m_assets.Add(localisation);
            m_assets.Add(Asset<Engine.Audio.AudioProperties>("Audio"));
            m_assets.Add(Asset<Gameplay.GameModeSpecificProperties>("GameModes"));
            m_assets.Add(Asset<UI.VideoSettingsProperties>("VideoSettings"));
            m_assets.Add(Asset<Gameplay.CommonVehicleProperties>("CommonVehicle"));
            m_assets.Add(Asset<Gameplay.Progression.ProgressionProperties>("Progression"));
            m_assets.Add(Asset<LapToolProperties>("LapTool"));
            m_assets.Add(Asset<GameDesign.GDSystemProperties>("GDSystem"));
            m_assets.Add(Asset<UI.UiProperties>("Ui"));
            m_assets.Add(Asset<Tutorials.TutorialProperties>("Tutorial"));
            m_assets.Add(Asset<UI.AIProperties>("AI"));
            m_assets.Add(Asset<UI.UiAudioEventCache>("UiAudioEvents"));
            m_defaults.UnionWith(m_assets);
        }

        private void KeepError(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                Errors.Add(condition + "\n" + stackTrace);
        }

        /// <summary>
        /// A data asset as the engine loads it: every field it serializes is filled, none is null.
        /// </summary>
        public static T Asset<T>(string name) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            FillSerializedFields(asset, 0);
            return asset;
        }

        /// <summary>
        /// The asset of the game assets scene of this type (given or default), so that a test sets
        /// what its file would hold.
        /// </summary>
        public T Get<T>() where T : ScriptableObject
        {
            return (T)m_assets.Find(asset => asset is T);
        }

        /// <summary>
        /// Adds assets to the game assets scene, in place of a default of the same type; a config
        /// object goes to Resources, where the game loads it.
        /// </summary>
        public TestGame WithAssets(params ScriptableObject[] assets)
        {
            foreach (ScriptableObject asset in assets)
            {
                if (asset is ConfigObject)
                {
                    Resources.Add("Config/" + asset.name, asset);
                    continue;
                }
                m_assets.RemoveAll(existing => existing.GetType() == asset.GetType() && m_defaults.Contains(existing));
                m_assets.Add(asset);
            }
            return this;
        }

        /// <summary>A page scene, built as its scene file would hold it, in a ui system's group.</summary>
        public TestGame WithPage(Type system, UiLoadingGroup.ELoadGroup group, string scene, Action build)
        {
            m_pages.Add((system, group, scene));
            SceneManager.RegisterScene(scene, build);
            return this;
        }

        /// <summary>
        /// A menu page in the frontend group, as its scene holds it: its serialized fields filled,
        /// as the engine fills them, then what the test builds.
        /// </summary>
        public TestGame WithMenuPage<T>(string scene, Action<T> build = null) where T : MenuPage
        {
            return WithPage(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, scene, () =>
            {
                T page = new GameObject(scene).AddComponent<T>();
                FillSerializedFields(page, 0);
                page.m_hasInputEvents = true;
                if (build != null)
                    build(page);
            });
        }

        /// <summary>
        /// Registers the scenes and boots the game as the start does, past the store check, then
        /// runs frames until the condition holds (none: until the frontend is up).
        /// </summary>
        public TestGame Start(Func<bool> until = null)
        {
            EnginePlayer.RegisterScenes();
            ScriptableObject[] assets = m_assets.ToArray();
            SceneManager.RegisterScene("GameAssets", () =>
            {
                GameAssetLoaderComponent loader = new GameObject("GameAssets").AddComponent<GameAssetLoaderComponent>();
                SetSerializedField(loader, "m_assets", assets);
            });
            var pages = m_pages.ToArray();
            SceneManager.RegisterScene("ui", () =>
            {
                new GameObject("UiAudio").AddComponent<UiAudio>().m_defaultEvents = new UiAudioEvents();
                GameObject canvas = new GameObject("FadeCanvas");
                canvas.AddComponent<Canvas>();
                GameObject fade = new GameObject("Fade");
                fade.transform.SetParent(canvas.transform);
                fade.AddComponent<UnityEngine.UI.Image>();
                fade.AddComponent<UiFade>();
                foreach (Type systemType in new[] { typeof(MenuSystem), typeof(OverlaySystem), typeof(PopupSystem), typeof(FrontendWorldSceneSystem) })
                {
                    GameObject systemObject = new GameObject(systemType.Name);
                    systemObject.AddComponent(systemType);
                    foreach (UiLoadingGroup.ELoadGroup group in Enum.GetValues(typeof(UiLoadingGroup.ELoadGroup)))
                    {
                        GameObject groupObject = new GameObject(group.ToString());
                        groupObject.transform.SetParent(systemObject.transform);
                        UiLoadingGroup loadingGroup = groupObject.AddComponent<UiLoadingGroup>();
                        SetSerializedField(loadingGroup, "m_loadGroup", group);
                        foreach (var page in pages)
                        {
                            if (page.system == systemType && page.group == group)
                                loadingGroup.AddScene(page.scene);
                        }
                    }
                }
            });
            BootPastStoreCheck(1);
            RunUntil(until ?? (() => GameStateManager.Instance() != null && GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend));
            return this;
        }

        /// <summary>Presses a key for a frame and lets it go the next.</summary>
        public static void Press(KeyCode key)
        {
            Input.Press(key);
            EngineLoop.RunFrame();
            Input.Release(key);
            EngineLoop.RunFrame();
        }

        public void Dispose()
        {
            if (GameManager.Instance() != null && EngineLoop.IsRunning)
            {
                Application.Quit();
                EngineLoop.RunFrame();
            }
            if (Multiplayer.MMNetworkManager.NetworkSessionActive)
            {
                Multiplayer.MMNetworkManager.StopMMNetworkGameSession(true);
            }
            Application.logMessageReceived -= KeepError;
            ForgetEarlierRun();
        }

        /// <summary>
        /// The frontend's way in, as its scenes hold it: the boot page (in the boot group), the
        /// press start page, and the small prompt popup that signing in shows its errors on.
        /// </summary>
        public TestGame WithStartPages()
        {
            return WithPage(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Boot, "MP_Boot", () =>
                {
                    UI.MP_Boot boot = new GameObject("MP_Boot").AddComponent<UI.MP_Boot>();
                    boot.m_gameVersionNumber = NewChild(boot.gameObject, "Version").AddComponent<UiText>();
                    boot.m_serverName = NewChild(boot.gameObject, "Server").AddComponent<UiText>();
                })
                .WithMenuPage<UI.MP_PressStart>("MP_PressStart", page => page.m_objectPressStart = NewChild(page.gameObject, "PressStart"))
                .WithPage(typeof(PopupSystem), UiLoadingGroup.ELoadGroup.Persistent, "PP_PromptSmall", () =>
                {
                    UI.PP_PromptSmall prompt = new GameObject("PP_PromptSmall").AddComponent<UI.PP_PromptSmall>();
                    prompt.m_hasInputEvents = true;
                    prompt.m_titleText = NewChild(prompt.gameObject, "Title").AddComponent<UiText>();
                    prompt.m_bodyText = NewChild(prompt.gameObject, "Body").AddComponent<UiText>();
                    prompt.m_singlePrompt = NewPrompt(prompt.gameObject, "Single");
                    prompt.m_leftPrompt = NewPrompt(prompt.gameObject, "Left");
                    prompt.m_rightPrompt = NewPrompt(prompt.gameObject, "Right");
                    prompt.m_spinner = NewChild(prompt.gameObject, "Spinner").AddComponent<UiImage>();
                });
        }

        public static GameObject NewChild(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static UI.UiSimpleButtonPrompt NewPrompt(GameObject parent, string name)
        {
            UI.UiSimpleButtonPrompt prompt = NewChild(parent, name).AddComponent<UI.UiSimpleButtonPrompt>();
            prompt.m_text = NewChild(prompt.gameObject, "Text").AddComponent<UiText>();
            prompt.m_icon = NewChild(prompt.gameObject, "Icon").AddComponent<UiImage>();
            return prompt;
        }

        /// <summary>
        /// At the press start page faded in, presses start with the store client running and its
        /// account not logged on (the test's own call, before the run starts), and goes on offline
        /// from the error that raises (Continue, Return), to the home page.
        /// </summary>
        public static void PressStartOffline()
        {
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == UI.MP_PressStart.c_pageId && EngineUiModule.Instance().IsUIFadeFullyOff());
            Press(KeyCode.Return);
            RunUntil(() => PopupSystem.Instance().IsPopupOpen() && PopupSystem.Instance().Get().State == UiPage.EState.eState_On);
            Assert.Equal(EErrorId.FailedToConnectToPlatformNetwork, PopupSystem.Instance().Get().Data.ErrorId);
            Press(KeyCode.Return);
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == UI.MP_Home.c_pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
        }

        /// <summary>
        /// An action of the page, run by this input of a control's (or the page's) mappings, as
        /// the page's scene wires it.
        /// </summary>
        public static void Map(UiPage page, List<UiInput.UiInputToActionMapping> mappings, string input, UiAction action)
        {
            page.PageActions.Add(action);
            action.ActionId = page.PageActions.Count;
            UiInput.UiInputToActionMapping mapping = new UiInput.UiInputToActionMapping();
            mapping.m_inputTypeHashId = HashUtils.HashString(input);
            mapping.m_actionHashId = action.ActionId;
            mappings.Add(mapping);
        }

        /// <summary>
        /// The online services server on this machine, started, where the boot config asset sends
        /// the game (the code's Localhost server): it confirms ownership (the test's own call) and
        /// hands out at login the game configuration, the current event, no playlists and no
        /// server values, or the parts given in their place.
        /// </summary>
        public TestGame WithOnlineServer(OnlineServer.OnlineServiceServer server, params XElement[] configuration)
        {
            XElement data = new XElement("GameConfigurationData",
                new XElement("CurrentEvent", new XElement("CurrentEvent", new XElement("BackgroundImageURL", "http://localhost/Event.png"))),
                new XElement("Playlists", new XElement("Playlists")),
                new XElement("ServerValues", new XElement("Entries")));
            foreach (XElement part in configuration)
            {
                data.Elements(part.Name).Remove();
                data.Add(part);
            }
            server.OwnershipConfirmed = true;
            server.Configuration = data;
            server.Start();
            BootConfig boot = Asset<BootConfig>("BootConfig");
            boot.ServerEnvionment = OnlineServices.ServerType.Localhost;
            return WithAssets(boot);
        }

        /// <summary>
        /// The home page, as its scene holds it: its panels and the buttons that it sets itself;
        /// then what the test adds.
        /// </summary>
        public TestGame WithHomePage(Action<UI.MP_Home> build = null)
        {
            return WithMenuPage<UI.MP_Home>("MP_Home", page =>
            {
                page.m_panelSmall = NewChild(page.gameObject, "PanelSmall");
                page.m_panelLarge = NewChild(page.gameObject, "PanelLarge");
                page.m_panelDebug = NewChild(page.gameObject, "PanelDebug");
                page.m_buttonQuit = NewChild(page.m_panelLarge, "Quit").AddComponent<UiButton>();
                page.m_buttonDebug = NewChild(page.m_panelDebug, "Debug").AddComponent<UiButton>();
                if (build != null)
                    build(page);
            });
        }

        /// <summary>
        /// An action calling a page's or popup trigger's method, its event wired as the scene (or
        /// the asset) wires it.
        /// </summary>
        public static UiAction_ScriptFunction ScriptFunction(UnityEngine.Events.UnityAction method)
        {
            UiAction_ScriptFunction action = ScriptableObject.CreateInstance<UiAction_ScriptFunction>();
            action.EventTrigger.AddListener(method);
            return action;
        }

        /// <summary>
        /// The small dialogue popup, as its scene holds it: a title, a body and three option
        /// buttons side by side, whose actions the popup sets from its trigger.
        /// </summary>
        public TestGame WithDialoguePopup()
        {
            return WithPage(typeof(PopupSystem), UiLoadingGroup.ELoadGroup.Persistent, "PP_DialogueSmall", () =>
            {
                UI.PP_DialogueSmall popup = new GameObject("PP_DialogueSmall").AddComponent<UI.PP_DialogueSmall>();
                FillSerializedFields(popup, 0);
                popup.m_hasInputEvents = true;
                popup.m_titleText = NewChild(popup.gameObject, "Title").AddComponent<UiText>();
                popup.m_bodyText = NewChild(popup.gameObject, "Body").AddComponent<UiText>();
                UiButton[] buttons = new UiButton[3];
                for (int i = 0; i < 3; ++i)
                {
                    GameObject option = new GameObject("Option" + i);
                    option.AddComponent<RectTransform>();
                    option.transform.SetParent(popup.transform, false);
                    option.transform.localPosition = new Vector3(i * 100f, 0f, 0f);
                    option.AddComponent<Animator>();
                    buttons[i] = option.AddComponent<UiButton>();
                    SetSerializedField(buttons[i], "m_Transition", UiSelectable.Transition.Animation);
                    Map(popup, new List<UiInput.UiInputToActionMapping>(), "A", ScriptableObject.CreateInstance<UiAction_DynamicCallback>());
                }
                popup.m_option1Button = buttons[0];
                popup.m_option2Button = buttons[1];
                popup.m_option3Button = buttons[2];
            });
        }
    }
}
