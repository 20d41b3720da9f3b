/*
 * Tests of the engine layer, run against a game booted in the engine loop: config assets,
 * split-screen camera bindings, keyboard input, game asset registration, localisation, level
 * loading, the game manager's phases and scene queue, game states, subsystems, cameras, game time,
 * audio, error popups, saved video settings, lights and post-processing. A test that boots calls
 * StartGame, which first ends any earlier run and resets the loop. It then gathers default data
 * assets plus the test's own, registers the scenes the boot loads, and runs the boot scene. The
 * test then drives frames with RunUntil or EngineLoop.RunFrame, asserts, and calls EndGame in a
 * finally block so the next boot starts afresh. Errors logged during a run collect in the shared
 * s_errors list, which most tests check after EndGame. Probe modules, states and subsystems write
 * each call they hear into static lists, which the tests reset and compare against an expected
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Engine;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The engine part's own jobs: config assets, camera bindings and input; and the engine
    /// modules as the game manager runs them.
    /// </summary>
    [Collection("Engine")]
    public class EngineTests
    {
        /// <summary>
        /// A config type whose field default of 7 shows whether LoadOrCreate built a new instance
        /// or returned an asset that was already registered.
        /// </summary>
        private class TestConfig : ConfigObject
        {
            public int m_value = 7;
        }

        /// <summary>A module that says which of the game manager's calls it hears, and when.</summary>
        private abstract class ProbeModule : GameModule
        {
            /// <summary>
            /// Shared by all probe modules and by ProbeData, so the calls made to every registered
            /// module land in one list in the order the game manager makes them. Tests assign a new
            /// list before they register probes.
            /// </summary>
            public static List<string> s_heard = new List<string>();

            /// <summary>
            /// Prefixes every logged entry, so each list entry names the module that heard the
            /// call.
            /// </summary>
            protected abstract string Name { get; }

            /// <summary>
            /// Each override adds exactly one entry, so a duplicated or skipped call shows up
            /// directly in the compared list.
            /// </summary>
            public override void Initialise() { s_heard.Add(Name + " initialise"); }
            public override void OnSceneWillStartLoading(string scene) { s_heard.Add(Name + " will load " + scene); }
            public override void OnSceneLoaded(string scene) { s_heard.Add(Name + " loaded " + scene); }
            public override void OnSceneWillStartUnloading(string scene) { s_heard.Add(Name + " will unload " + scene); }
            public override void OnSceneUnloaded(string scene) { s_heard.Add(Name + " unloaded " + scene); }
            public override void OnGameManagerDestroy() { s_heard.Add(Name + " destroy"); }
        }

        /// <summary>
        /// The three probes differ only in Name. They let one test register a module in each
        /// registration phase and read back the phase order from the log.
        /// </summary>
        private class ProbeA : ProbeModule { protected override string Name { get { return "A"; } } }
        private class ProbeB : ProbeModule { protected override string Name { get { return "B"; } } }
        private class ProbeC : ProbeModule { protected override string Name { get { return "C"; } } }

        /// <summary>
        /// Logs into ProbeModule.s_heard rather than a list of its own, so its initialise and
        /// destroy calls interleave with the modules' calls and their relative order can be
        /// asserted.
        /// </summary>
        private class ProbeData : GameData
        {
            public override void Initialise() { ProbeModule.s_heard.Add("data initialise"); }
            public override void OnGameManagerDestroy() { ProbeModule.s_heard.Add("data destroy"); }
        }

        /// <summary>A game state that logs its phases and takes some frames to leave.</summary>
        private abstract class ProbeState : GameState
        {
            /// <summary>
            /// Shared by every probe state. RunInProbeStates replaces it before registering, so it
            /// starts with the first state's activation.
            /// </summary>
            public static List<string> s_heard = new List<string>();
            /// <summary>
            /// The number of UpdateDeactivating calls that still report unfinished. At 0 the state
            /// finishes on its first call.
            /// </summary>
            public int m_framesToDeactivate;
            private int m_framesDeactivating;

            /// <summary>
            /// Only A returns true, so A is the one the booted game starts in. RunInProbeStates
            /// depends on this when it waits for probes[0].
            /// </summary>
            public override bool IsDefaultStartupState() { return GetName() == "A"; }
            public override void OnStartActivating(GameState previousState) { s_heard.Add(GetName() + " start activating after " + (previousState == null ? "none" : previousState.GetName())); }
            public override void OnFinishedActivating(GameState previousState) { s_heard.Add(GetName() + " active"); }
            /// <summary>
            /// Resets the counter, so every deactivation counts its frames from zero, including one
            /// that starts again after a cancel.
            /// </summary>
            public override void OnStartDeactivating(GameState nextState) { m_framesDeactivating = 0; s_heard.Add(GetName() + " start deactivating for " + nextState.GetName()); }
            public override void OnNextStateChanged(GameState newNextState) { s_heard.Add(GetName() + " now deactivating for " + newNextState.GetName()); }
            public override void OnCancelDeactivating() { s_heard.Add(GetName() + " cancel deactivating"); }
            public override void OnFinishedDeactivating(GameState nextState) { s_heard.Add(GetName() + " inactive"); }

            public override void UpdateDeactivating(GameState nextState)
            {
                // The counter is incremented before the comparison. With m_framesToDeactivate at
                // 2, the calls give 1 > 2 false, 2 > 2 false, then 3 > 2 true, so the state
                // finishes on its third call.
                HasFinishedDeactivating = ++m_framesDeactivating > m_framesToDeactivate;
            }
        }

        /// <summary>
        /// The states differ only in their names. A is the default startup state because of
        /// IsDefaultStartupState.
        /// </summary>
        private class StateA : ProbeState { public override string GetName() { return "A"; } }
        private class StateB : ProbeState { public override string GetName() { return "B"; } }
        private class StateC : ProbeState { public override string GetName() { return "C"; } }

        /// <summary>A subsystem that logs its calls; this one updates only while the state is fully active.</summary>
        private class ProbeSubsystem : GameSubsystem
        {
            /// <summary>
            /// Shared by ProbeSubsystem and TransitionProbeSubsystem, so their calls interleave in
            /// registration order. The test that uses them assigns a new list before the boot.
            /// </summary>
            public static List<string> s_heard = new List<string>();

            /// <summary>
            /// Virtual, so the subclass logs under "eager" while the base logs under "steady".
            /// </summary>
            protected virtual string Name { get { return "steady"; } }

            public override void Initialise() { s_heard.Add(Name + " initialise"); }
            public override void OnFinishedInitialising() { s_heard.Add(Name + " finished initialising"); }
            public override void OnDestroy() { s_heard.Add(Name + " destroy"); }
            public override void Update() { s_heard.Add(Name + " update"); }
            public override void LateUpdate() { s_heard.Add(Name + " late update"); }
            /// <summary>
            /// Asks for both Update and LateUpdate, which is why the expected log holds "steady
            /// update" and "steady late update" in the same frame.
            /// </summary>
            public override GameDesign.GDUpdateType GetRequiredUpdates() { return GameDesign.GDUpdateType.Update | GameDesign.GDUpdateType.LateUpdate; }
        }

        /// <summary>A subsystem that also updates while the game state changes.</summary>
        private class TransitionProbeSubsystem : ProbeSubsystem
        {
            protected override string Name { get { return "eager"; } }
            /// <summary>
            /// This subclass keeps updating while a state change runs, and it asks only for Update.
            /// So in the expected logs it gives "eager update" but never a late update entry.
            /// </summary>
            public override bool UpdateDuringStateTransitions() { return true; }
            public override GameDesign.GDUpdateType GetRequiredUpdates() { return GameDesign.GDUpdateType.Update; }
        }

        [Fact]
        public void LoadOrCreate_CreatesTheConfigWithItsDefaultsWhenNoAssetExists()
        {
            // No game is booted here. Resetting the loop is enough for ConfigObject's loading,
            // which this test exercises alone.
            EngineLoop.Reset();

            // Load returns null when nothing is registered under the name, and LoadOrCreate then
            // falls back to a new instance with its field defaults.
            Assert.Null(ConfigObject.Load<TestConfig>("NoSuchConfig"));

            TestConfig config = ConfigObject.LoadOrCreate<TestConfig>("NoSuchConfig");

            Assert.NotNull(config);
            Assert.Equal(7, config.m_value);
        }

        [Fact]
        public void LoadOrCreate_ReturnsTheLoadedAssetWhenOneExists()
        {
            EngineLoop.Reset();
            TestConfig asset = ScriptableObject.CreateInstance<TestConfig>();
            asset.m_value = 3;
            // Registered under "Config/Present" while LoadOrCreate is given "Present", so the
            // lookup prefixes "Config/". StartGame relies on the same prefix when it puts a test's
            // config objects in Resources.
            Resources.Add("Config/Present", asset);

            Assert.Same(asset, ConfigObject.LoadOrCreate<TestConfig>("Present"));
        }

        [Fact]
        public void APlayersBootOverrideGivesItsDecimalTimeScaleOnAMachineWhoseDecimalSeparatorIsAComma()
        {
            // The player's override file in the game's streaming assets, its decimals written with a point.
            string overrides = Path.Combine(Application.streamingAssetsPath, "BootConfig_User.xml");
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // The value is written with a point. The de-DE culture set next uses a comma as its
            // decimal separator, so the time scale reads back as 0.5 only if the override is not
            // parsed with the current culture.
            File.WriteAllText(overrides, "<user-config><property name=\"m_timeScale\" value=\"0.5\" /></user-config>");
            // The machine's culture is saved here and restored in the finally block, so later
            // tests parse and format with it again.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Boots with a BootConfig that has every serialized field filled. The override
                // file then supplies the time scale.
                StartGame(Asset<BootConfig>("BootConfig"));
                RunUntilAssetsLoaded();

                Assert.Equal(0.5f, Time.timeScale);
            }
            finally
            {
                // The game is shut down before the culture is restored, so the shutdown also runs
                // under de-DE. The override file is deleted last.
                EndGame();
                System.Globalization.CultureInfo.CurrentCulture = culture;
                File.Delete(overrides);
            }
            // Checked after EndGame. EndGame stops collecting errors but does not clear them; only
            // StartGame clears s_errors.
            Assert.Empty(s_errors);
        }

        [Fact]
        public void KeyboardEnterPressesHoldsAndReleasesTheUiPadsAButton()
        {
            StartGame();
            try
            {
                RunUntilAssetsLoaded();
                GameInputModule input = GameInputModule.Instance();
                // The first player's UI pad, which keyboard keys drive as well as a controller
                // does.
                UiGamePad pad = input.GetAnyInput().UiGamePad;

                Input.Press(KeyCode.Return);
                EngineLoop.RunFrame();
                // On the frame of the key press, Return registers as a press of BUTTON_A, and the
                // keyboard becomes the last valid input provider.
                Assert.True(pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A));
                Assert.Equal(GameInputModule.eDeviceType.Keyboard, input.LastValidInputProvider.GetDeviceType());

                // A second frame with the key still down turns the press into a hold, so a single
                // press is reported on one frame only.
                EngineLoop.RunFrame();
                Assert.True(pad.GetButtonHeld(CommonGamePad.CommonButtons.BUTTON_A));
                Assert.False(pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A));

                // Releasing the key reports a release of BUTTON_A on the next frame.
                Input.Release(KeyCode.Return);
                EngineLoop.RunFrame();
                Assert.True(pad.GetButtonReleased(CommonGamePad.CommonButtons.BUTTON_A));
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void SandboxBootRunsGameTimeInSecondsWithoutTheGameManager()
        {
            // Boots with BootController directly rather than StartGame, so KeepError is not
            // subscribed. The test collects its own errors in a local list and removes the handler
            // in finally.
            EngineLoop.Reset();
            BootConfig config = ScriptableObject.CreateInstance<BootConfig>();
            config.SandboxMode = true;
            Resources.Add("Config/BootConfig", config);
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                    errors.Add(condition);
            };
            Application.logMessageReceived += onLog;
            // The store check is held off while the boot runs and switched back on in finally,
            // whether or not the test throws.
            SteamAPI.StandInStoreCheck(false);
            try
            {
                // No boot scene is loaded, so the sandbox time updater is all the boot starts.
                BootController.OnInitialSceneLoaded();
                EngineLoop.Run(1);
                // The second frame after a 100 ms sleep must advance LocalTime by about 0.1. The
                // range from 0.09 to 1.0 allows for timer slack while ruling out a value counted
                // in milliseconds or in frames.
                double start = GameTime.LocalTime;
                Thread.Sleep(100);
                EngineLoop.Run(1);

                Assert.NotNull(GameObject.Find("TimeUpdater"));
                Assert.InRange(GameTime.LocalTime - start, 0.09, 1.0);
                Assert.Empty(errors);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                SteamAPI.StandInStoreCheck(true);
            }
        }

        [Fact]
        public void SplitScreenBindings_PutTheGameAndUiCamerasInTheFirstPlayersArea()
        {
            // A pure table lookup with no boot. The first player's game and UI cameras take the
            // first player's area of each split mode, and the debug camera has no area in
            // single-player mode.
            Assert.Equal(CameraSplitScreenMode.FullScreen, CameraSplitScreenBindings.Get(CameraID.GameCamera0, SplitScreenMode.SinglePlayer));
            Assert.Equal(CameraSplitScreenMode.TopHalf, CameraSplitScreenBindings.Get(CameraID.GameCamera0, SplitScreenMode.HorizontalSplit));
            Assert.Equal(CameraSplitScreenMode.LeftHalf, CameraSplitScreenBindings.Get(CameraID.UiCamera0, SplitScreenMode.VerticalSplit));
            Assert.Equal(CameraSplitScreenMode.TopLeft, CameraSplitScreenBindings.Get(CameraID.UiCamera0, SplitScreenMode.QuadSplit));
            Assert.Equal(CameraSplitScreenMode.None, CameraSplitScreenBindings.Get(CameraID.DebugCamera, SplitScreenMode.SinglePlayer));
        }

        [Fact]
        public void GameAssets_RegisterTheAssetsSceneOnceAndFindThemByTypeAndBaseType()
        {
            LevelSetup arena = Asset<LevelSetup>("Arena");
            LevelSetup track = Asset<LevelSetup>("Track");
            LevelPropertiesTrack trackProperties = Asset<LevelPropertiesTrack>("Track_Properties");
            StartGame(arena, track, trackProperties);
            try
            {
                List<string> heard = new List<string>();
                // The handlers are attached after StartGame, which returns before the first frame,
                // so they are in place before the assets load.
                GameAssetSystem.AfterGameAssetsLoadedTriggered += () => heard.Add("after");
                GameAssetSystem.OnGameAssetsLoaded += () => heard.Add("loaded");

                RunUntil(() => GameAssetSystem.Instance() != null && GameAssetSystem.IsLoaded());
                // Three more frames after the load, so that a load event raised later than
                // IsLoaded, or a second raising of either event, would show in the list.
                EngineLoop.Run(3);

                Assert.True(SceneManager.GetSceneByName("GameAssets").isLoaded);
                // The loaded event comes before the after-loaded event, and each is raised once.
                Assert.Equal(new[] { "loaded", "after" }, heard);
                Assert.Equal(2, GameAssetSystem.GetAssetCount<LevelSetup>());
                // Assets of a type come back in the order the loader holds them: arena, then
                // track.
                Assert.Equal(new ScriptableObject[] { arena, track }, GameAssetSystem.GetAssets<LevelSetup>());
                // Looking up the base type finds the derived track properties. No arena properties
                // asset was given, so that lookup gives null.
                Assert.Same(trackProperties, GameAssetSystem.GetAsset<LevelPropertiesBase>());
                Assert.Null(GameAssetSystem.GetAsset<LevelPropertiesArena>());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void Localisation_TranslatesByIdFromTheLanguageFileAndSwitchesLanguage()
        {
            // Written before StartGame. StartGame writes an English file only when none exists, so
            // this test's English file is the one the game reads.
            WriteLanguageFile("English", "MENU_PLAY", "Play", "MENU_QUIT", "Quit");
            WriteLanguageFile("French", "MENU_PLAY", "Jouer", "MENU_QUIT", "Quitter");
            StartGame();
            try
            {
                RunUntilAssetsLoaded();

                Assert.Equal("Play", Localisation.GetTranslation("MENU_PLAY"));
                // An id missing from the language file comes back wrapped in angle brackets rather
                // than as an error or an empty string.
                Assert.Equal("<MENU_NONE>", Localisation.GetTranslation("MENU_NONE"));

                // The console command is run directly by name with its arguments, without typing
                // it at the console.
                Engine.Console.ExecuteConsoleCommand("loc_setlanguage", new[] { "French" });

                Assert.Equal("Jouer", Localisation.GetTranslation("MENU_PLAY"));
                Assert.Equal("Quitter", Localisation.GetTranslation("MENU_QUIT"));
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void LevelManager_LoadsTheLevelsScenesForItsGameModeThroughTheGameManagerAndUnloadsThem()
        {
            LevelSetup level = Asset<LevelSetup>("Canyon");
            // Four scenes of the level. The suffixes after the level name name its layers, and
            // only the layers that the game mode requires are loaded.
            SetSerializedField(level, "m_sceneReferences", new[] { "Assets/Levels/Canyon_Art.unity", "Assets/Levels/Canyon_Design.unity", "Assets/Levels/Canyon_Race.unity", "Assets/Levels/Canyon_TDM.unity" });
            LevelPropertiesTrack properties = Asset<LevelPropertiesTrack>("Canyon_Properties");
            Gameplay.GameModeSpecificProperties gameModes = Asset<Gameplay.GameModeSpecificProperties>("GameModes");
            // Race requires only the Race design layer, so Canyon_Race loads and Canyon_TDM does
            // not.
            gameModes.RaceProperties.RequiredDesignLayers.Array = new[] { LevelLayer.Race };
            StartGame(level, properties, gameModes);
            // The art scene creates an object named Terrain. Its absence after the unload shows
            // that the scene's objects went with it.
            SceneManager.RegisterScene("Canyon_Art", () => new GameObject("Terrain"));
            try
            {
                RunUntilAssetsLoaded();
                // The game mode is set before the load, because it decides which layer scenes are
                // loaded.
                LevelLoadingContext.Instance().GameMode = Gameplay.EGameMode.Race;

                // The load is asynchronous: the request succeeds at once, but the level reports
                // loaded only after frames have run.
                Assert.True(LevelManager.Instance().LoadLevelByName("Canyon"));
                Assert.False(LevelManager.Instance().IsLevelLoaded());
                RunUntil(() => LevelManager.Instance().IsLevelLoaded());

                Assert.True(GameManager.Instance().IsSceneLoaded("Canyon_Art"));
                Assert.True(GameManager.Instance().IsSceneLoaded("Canyon_Design"));
                Assert.True(GameManager.Instance().IsSceneLoaded("Canyon_Race"));
                Assert.False(GameManager.Instance().IsSceneLoaded("Canyon_TDM"));
                // The art scene becomes the active scene, and the loading progress reaches exactly
                // 1.
                Assert.Equal("Canyon_Art", SceneManager.GetActiveScene().name);
                Assert.Same(properties, LevelManager.Instance().GetCurrentLevelProperties());
                Assert.Equal(1.0f, LevelManager.Instance().GetLoadingProgression());

                LevelManager.Instance().UnloadLevel();
                RunUntil(() => LevelManager.Instance().IsLevelUnloaded());

                Assert.False(GameManager.Instance().IsSceneLoaded("Canyon_Art"));
                Assert.False(GameManager.Instance().IsSceneLoaded("Canyon_Race"));
                Assert.Null(GameObject.Find("Terrain"));
                Assert.Null(LevelManager.Instance().GetCurrentLevel());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void GameManager_InitialisesByPhaseWithTheCallbacksBetweenAndShutsDownInReverse()
        {
            StartGame();
            try
            {
                ProbeModule.s_heard = new List<string>();
                List<string> heard = ProbeModule.s_heard;
                // The handlers are subscribed before the first frame, while GameManager.Instance()
                // is still null. Each registers the moment its phase begins, which is why they
                // call Instance() inside the lambdas.
                GameManager.PreEngineModuleRegistration += () => GameManager.Instance().Register(new ProbeA());
                GameManager.EngineModuleRegistration += () => GameManager.Instance().Register(new ProbeB());
                GameManager.PostEngineModuleRegistration += () =>
                {
                    GameManager.Instance().Register(new ProbeC());
                    GameManager.Instance().Register(new ProbeData());
                };
                GameManager.PreEngineInitCallback += () => heard.Add("pre-engine callback");
                GameManager.PostEngineInitCallback += () => heard.Add("post-engine callback");
                GameManager.PostGameInitCallback += () => heard.Add("post-game callback");

                RunUntil(() => GameManager.Instance() != null);

                // Only the first seven entries are compared, because later scene loads also reach
                // the probes. Each phase's modules are initialised before that phase's callback
                // runs, and the data object after the game phase's modules.
                Assert.Equal(new[] { "A initialise", "pre-engine callback", "B initialise", "post-engine callback", "C initialise", "data initialise", "post-game callback" }, heard.GetRange(0, 7));
                Assert.NotNull(ConfigContext.Instance());
                Assert.NotNull(LevelLoadingContext.Instance());

                heard.Clear();
                // Destroying the manager's GameObject shuts everything down. The expected list
                // shows modules torn down in reverse order of registration, data first, and the
                // contexts cleared with them.
                UnityEngine.Object.DestroyImmediate(GameManager.Instance().gameObject);

                Assert.Equal(new[] { "data destroy", "C destroy", "B destroy", "A destroy" }, heard);
                Assert.Null(GameManager.Instance());
                Assert.Null(ConfigContext.Instance());
                Assert.Null(LevelLoadingContext.Instance());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void GameManager_QueuesSceneLoadsAndUnloadsAndTellsModulesInOrderThenInReverse()
        {
            StartGame();
            SceneManager.RegisterScene("Extra", () => new GameObject("ExtraThing"));
            try
            {
                // Waits until the boot's own GameAssets and ui scenes have loaded, plus one more
                // frame, so that the probes registered next hear only the calls about Extra.
                RunUntil(() => GameManager.Instance() != null && GameManager.Instance().IsSceneLoaded("GameAssets") && GameManager.Instance().IsSceneLoaded("ui"));
                EngineLoop.RunFrame();
                GameManager gameManager = GameManager.Instance();
                ProbeModule.s_heard = new List<string>();
                gameManager.Register(new ProbeA());
                gameManager.Register(new ProbeB());

                float progress;
                gameManager.LoadScene("Extra");
                // A second request for a scene already queued. The expected log holds each "will
                // load Extra" once, so the duplicate is not loaded twice.
                gameManager.LoadScene("Extra");
                Assert.True(gameManager.IsSceneLoading("Extra", out progress));
                Assert.False(gameManager.IsSceneLoaded("Extra"));
                RunUntil(() => gameManager.IsSceneLoaded("Extra"));
                // One more frame after IsSceneLoaded turns true, before the load stops reporting
                // itself as in progress.
                EngineLoop.RunFrame();
                Assert.False(gameManager.IsSceneLoading("Extra", out progress));
                Assert.NotNull(GameObject.Find("ExtraThing"));

                gameManager.UnloadScene("Extra");
                Assert.True(gameManager.IsSceneUnloading("Extra"));
                RunUntil(() => !gameManager.IsSceneUnloading("Extra"));

                Assert.False(gameManager.IsSceneLoaded("Extra"));
                Assert.Null(GameObject.Find("ExtraThing"));
                // Load notices go to modules in registration order (A then B), and unload notices
                // in reverse (B then A). Each pair starts with a "will" call before the done call.
                Assert.Equal(new[]
                {
                    "A will load Extra", "B will load Extra", "A loaded Extra", "B loaded Extra",
                    "B will unload Extra", "A will unload Extra", "B unloaded Extra", "A unloaded Extra",
                }, ProbeModule.s_heard);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        /// <summary>
        /// The probe states registered after the game's own, where the game registers its states
        /// (once the engine modules are initialised): the first, the default startup state
        /// registered last, is the one the booted game starts in. Runs until it is active.
        /// </summary>
        private static void RunInProbeStates(params ProbeState[] probes)
        {
            // The caller must call this after StartGame and before any frame runs, so the
            // subscribed callback is in place when the game manager reaches its post-engine phase.
            ProbeState.s_heard = new List<string>();
            GameManager.PostEngineInitCallback += () =>
            {
                foreach (ProbeState probe in probes)
                    GameStateManager.Instance().RegisterGameState(probe);
            };
            // Waits for probes[0] to become current. That holds only if probes[0] is the default
            // startup state, which among the probes only StateA is.
            RunUntil(() => GameStateManager.Instance() != null && GameStateManager.Instance().GetCurrentGameState() == probes[0]);
        }

        [Fact]
        public void GameStateManager_ChangesStateOverFramesDeactivatingTheCurrentBeforeActivatingTheNext()
        {
            StateA a = new StateA();
            StateB b = new StateB();
            // A reports unfinished for its first two deactivation updates, so the change from A to
            // B spans several frames.
            a.m_framesToDeactivate = 2;
            StartGame();
            RunInProbeStates(a, b);
            try
            {
                GameStateManager states = GameStateManager.Instance();
                Assert.True(a.IsFullyActive);
                Assert.False(states.IsTransitioning());

                states.TriggerStateChange<StateB>();
                // On the frame after the request, A is deactivating and B is queued as next, while
                // A stays the current state.
                EngineLoop.RunFrame();
                Assert.Equal(GameState.Status.Deactivating, a.CurrentStatus);
                Assert.Same(b, states.GetNextGameState());
                EngineLoop.RunFrame();
                Assert.Same(a, states.GetCurrentGameState());
                // The third frame swaps them: B becomes current and starts activating, A becomes
                // previous and inactive. B is fully active a frame later.
                EngineLoop.RunFrame();

                Assert.Same(b, states.GetCurrentGameState());
                Assert.Same(a, states.GetPreviousGameState());
                Assert.Equal(GameState.Status.Inactive, a.CurrentStatus);
                Assert.Equal(GameState.Status.Activating, b.CurrentStatus);
                EngineLoop.RunFrame();
                Assert.True(b.IsFullyActive);
                // The log shows that A finishes deactivating before B starts activating, and that
                // B hears A as the state it follows.
                Assert.Equal(new[] { "A start activating after none", "A active", "A start deactivating for B", "A inactive", "B start activating after A", "B active" }, ProbeState.s_heard);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void GameStateManager_ARequestWhileDeactivatingRetargetsOrCancelsTheChange()
        {
            StateA a = new StateA();
            // Ten frames of deactivation keep A deactivating through every request in this test.
            a.m_framesToDeactivate = 10;
            StartGame();
            RunInProbeStates(a, new StateB(), new StateC());
            try
            {
                GameStateManager states = GameStateManager.Instance();

                states.TriggerStateChange<StateB>();
                EngineLoop.RunFrame();
                // A second request during the deactivation changes the target. The log holds a
                // "now deactivating for C" entry, not a second start.
                states.TriggerStateChange<StateC>();
                EngineLoop.RunFrame();
                Assert.Equal("C", states.GetNextGameState().GetName());
                // Asking for the state that is leaving cancels the change: A returns to active
                // with no new "start activating" entry, and no next state remains.
                states.TriggerStateChange<StateA>();
                EngineLoop.RunFrame();
                EngineLoop.RunFrame();

                Assert.Same(a, states.GetCurrentGameState());
                Assert.Null(states.GetNextGameState());
                Assert.True(a.IsFullyActive);
                Assert.Equal(new[] { "A start activating after none", "A active", "A start deactivating for B", "A now deactivating for C", "A cancel deactivating", "A active" }, ProbeState.s_heard);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void GameSubsystems_ComeAndGoWithTheirGroupAndUpdateOnlyWhenTheStateAllows()
        {
            StateA a = new StateA();
            // Ten frames of deactivation keep the state change to B in progress for the whole
            // frame the test checks after requesting it.
            a.m_framesToDeactivate = 10;
            ProbeSubsystem.s_heard = new List<string>();
            StartGame();
            // Registered after the game's own subsystems, where the game registers them.
            GameManager.PostGameInitCallback += () =>
            {
                // Registered in the post-game phase, after the game's own subsystems, and only for
                // the Racing group. So nothing of theirs runs until that group is initialised.
                GameSubsystemManager.Instance().Register<ProbeSubsystem>(GameSubsystemGroup.Racing);
                GameSubsystemManager.Instance().Register<TransitionProbeSubsystem>(GameSubsystemGroup.Racing);
            };
            RunInProbeStates(a, new StateB());
            try
            {
                GameSubsystemManager subsystems = GameSubsystemManager.Instance();

                // The group's subsystems come as a state inits it (twice, no more).
                subsystems.InitGroup(GameSubsystemGroup.Racing);
                // The second InitGroup on an active group adds nothing; the log holds each
                // initialise once.
                subsystems.InitGroup(GameSubsystemGroup.Racing);
                Assert.True(subsystems.IsGroupActive(GameSubsystemGroup.Racing));
                Assert.NotNull(subsystems.GetActiveSubsystem<ProbeSubsystem>());
                EngineLoop.RunFrame();
                // Every subsystem of the group is initialised before any hears it has finished
                // initialising. The frame then updates them in registration order, and only steady
                // gets a late update.
                Assert.Equal(new[]
                {
                    "steady initialise", "eager initialise", "steady finished initialising", "eager finished initialising",
                    "steady update", "eager update", "steady late update",
                }, ProbeSubsystem.s_heard);

                ProbeSubsystem.s_heard.Clear();
                // A takes ten frames to deactivate, so the next frame falls inside the transition.
                // Only the subsystem that updates during transitions is called.
                GameStateManager.Instance().TriggerStateChange<StateB>();
                EngineLoop.RunFrame();
                Assert.Equal(new[] { "eager update" }, ProbeSubsystem.s_heard);

                ProbeSubsystem.s_heard.Clear();
                // Destroying the group tears its subsystems down in reverse order of registration,
                // leaves the group inactive, and no active instance is found afterwards.
                subsystems.DestroyGroup(GameSubsystemGroup.Racing);
                EngineLoop.RunFrame();
                Assert.Equal(new[] { "eager destroy", "steady destroy" }, ProbeSubsystem.s_heard);
                Assert.False(subsystems.IsGroupActive(GameSubsystemGroup.Racing));
                Assert.Null(subsystems.GetActiveSubsystem<ProbeSubsystem>());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        /// <summary>
        /// Boots the game with a scene of three cameras, loads it through the game manager and runs
        /// until the camera manager has taken its cameras.
        /// </summary>
        private static CameraManager StartGameWithSceneCameras()
        {
            StartGame();
            SceneManager.RegisterScene("Vista", () =>
            {
                // Three cameras at distinct positions, so a camera that copies or blends between
                // them can be told apart by its position alone.
                GameObject far = new GameObject("FarCam");
                far.transform.position = new Vector3(10.0f, 5.0f, 0.0f);
                far.AddComponent<Camera>();
                GameObject near = new GameObject("NearCam");
                near.transform.position = new Vector3(0.0f, 1.0f, -4.0f);
                near.AddComponent<Camera>();
                GameObject high = new GameObject("HighCam");
                high.transform.position = new Vector3(0.0f, 20.0f, 0.0f);
                high.AddComponent<Camera>();
            });
            RunUntilAssetsLoaded();
            GameManager.Instance().LoadScene("Vista");
            RunUntil(() => GameManager.Instance().IsSceneLoaded("Vista"));
            return CameraManager.Instance();
        }

        private static CameraLogicSceneCam SceneCameraLogic(string cameraName)
        {
            // Looks up, by its camera component, the logic the camera manager made for a scene
            // camera of the loaded scene.
            return CameraManager.Instance().FindSceneCameraLogic(GameObject.Find(cameraName).GetComponent<Camera>());
        }

        [Fact]
        public void CameraManager_BlendsTheGameCameraBetweenSceneCamerasAndDropsThemWithTheirScene()
        {
            CameraManager cameras = StartGameWithSceneCameras();
            try
            {
                // A scene camera gets an index after all the fixed CameraID slots. It is named by
                // its scene and object joined with a dot.
                Assert.True(cameras.GetCameraIndex("Vista.FarCam") >= EnumUtils.Count<CameraID>());
                CameraLogicSceneCam far = SceneCameraLogic("FarCam");
                CameraLogicSceneCam near = SceneCameraLogic("NearCam");
                IRenderCamera gameCamera = cameras.GetCamera(CameraID.GameCamera0);

                cameras.SetCameraLogic(CameraID.GameCamera0, far);
                EngineLoop.RunFrame();
                // After one frame the game camera sits exactly at the far camera's position.
                Assert.Equal(new Vector3(10.0f, 5.0f, 0.0f), gameCamera.GetTransform().Position);

                LinearCameraTransition blend = new LinearCameraTransition("Blend");
                // A linear blend to the near camera over 1.0 second. Five frames later the tween
                // is strictly between 0 and 1.
                cameras.SetCameraLogic(CameraID.GameCamera0, near, blend, 1.0f);
                EngineLoop.Run(5);
                Assert.InRange(blend.Tween, 0.01f, 0.99f);
                // The game camera's position is the straight-line interpolation of the two
                // cameras' positions by the tween, to within 0.001. The logic that is being left
                // has already gone inactive.
                Vector3 between = Vector3.Lerp(new Vector3(10.0f, 5.0f, 0.0f), new Vector3(0.0f, 1.0f, -4.0f), blend.Tween);
                Assert.True(Vector3.Distance(between, gameCamera.GetTransform().Position) < 0.001f);
                Assert.False(far.IsActive);

                // Once the transition ends, the next frame puts the camera exactly at the near
                // camera's position, and the near logic is current.
                RunUntil(() => !cameras.GetCameraDirector(CameraID.GameCamera0).IsTransitioning);
                EngineLoop.RunFrame();
                Assert.Equal(new Vector3(0.0f, 1.0f, -4.0f), gameCamera.GetTransform().Position);
                Assert.Same(near, cameras.GetCurrentCameraLogic(CameraID.GameCamera0));

                GameManager.Instance().UnloadScene("Vista");
                RunUntil(() => !GameManager.Instance().IsSceneLoaded("Vista"));
                EngineLoop.RunFrame();

                // Unloading the scene drops its cameras: their indices become -1 and the count
                // falls back to the fixed slots. The game camera keeps its last position under a
                // snapshot logic.
                Assert.Equal(-1, cameras.GetCameraIndex("Vista.NearCam"));
                Assert.Equal(EnumUtils.Count<CameraID>(), cameras.GetCameraCount());
                Assert.IsType<CameraLogicSnapshot>(cameras.GetCurrentCameraLogic(CameraID.GameCamera0));
                Assert.Equal(new Vector3(0.0f, 1.0f, -4.0f), gameCamera.GetTransform().Position);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void CameraManager_BlendsFromAShownHighlightToANewLogicOverTheTransitionsDuration()
        {
            CameraManager cameras = StartGameWithSceneCameras();
            try
            {
                IRenderCamera gameCamera = cameras.GetCamera(CameraID.GameCamera0);
                cameras.SetCameraLogic(CameraID.GameCamera0, SceneCameraLogic("FarCam"));
                // A highlight shown on top of the far logic. After a frame the game camera is at
                // the highlight camera's position, not the far camera's.
                cameras.StartCameraHighlight(CameraID.GameCamera0, SceneCameraLogic("HighCam"));
                EngineLoop.RunFrame();
                Assert.Equal(new Vector3(0.0f, 20.0f, 0.0f), gameCamera.GetTransform().Position);

                LinearCameraTransition blend = new LinearCameraTransition("Blend");
                cameras.SetCameraLogic(CameraID.GameCamera0, SceneCameraLogic("NearCam"), blend, 1.0f);
                EngineLoop.Run(5);
                // The blend starts from the highlight's position. Over a 1.0 second duration the
                // linear tween after five frames equals five frame times, checked to 4 decimals.
                Assert.Equal(5 * Time.deltaTime, blend.Tween, 4);
                Vector3 between = Vector3.Lerp(new Vector3(0.0f, 20.0f, 0.0f), new Vector3(0.0f, 1.0f, -4.0f), blend.Tween);
                Assert.True(Vector3.Distance(between, gameCamera.GetTransform().Position) < 0.001f);

                // Once the transition is done the highlight is cleared, and the camera rests at
                // the new logic's position.
                RunUntil(() => cameras.GetCameraDirector(CameraID.GameCamera0).HighlightLogic == null);
                Assert.Equal(new Vector3(0.0f, 1.0f, -4.0f), gameCamera.GetTransform().Position);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void CameraManager_MovesASceneCameraByTheLogicsItIsGiven()
        {
            CameraManager cameras = StartGameWithSceneCameras();
            try
            {
                // A scene camera's director has no audio listener.
                int nearCamera = cameras.GetCameraIndex("Vista.NearCam");
                cameras.SetCameraLogic(nearCamera, SceneCameraLogic("FarCam"));
                EngineLoop.RunFrame();
                // The near camera's own object is moved to the far camera's position by the far
                // logic.
                Assert.Equal(new Vector3(10.0f, 5.0f, 0.0f), GameObject.Find("NearCam").transform.position);

                CameraLogicSceneCam near = SceneCameraLogic("NearCam");
                cameras.SetCameraLogic(nearCamera, near);
                EngineLoop.RunFrame();
                Assert.Same(near, cameras.GetCameraDirector(nearCamera).CurrentLogic);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void CameraManager_DisablingACameraDeactivatesItsLogicAndEnablingItActivatesItAgain()
        {
            CameraManager cameras = StartGameWithSceneCameras();
            try
            {
                CameraLogicSceneCam far = SceneCameraLogic("FarCam");
                cameras.SetCameraLogic(CameraID.GameCamera0, far);
                // Enabling the game camera activates the logic it holds; disabling it deactivates
                // that logic and the render camera.
                cameras.EnableCamera(CameraID.GameCamera0);
                Assert.True(far.IsActive);

                cameras.DisableCamera(CameraID.GameCamera0);
                Assert.False(far.IsActive);
                Assert.False(cameras.GetCamera(CameraID.GameCamera0).IsEnabled());

                cameras.EnableCamera(CameraID.GameCamera0);
                // Enabling the camera again reactivates the same logic object, so the logic
                // survives the disable.
                Assert.True(far.IsActive);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void CameraManager_LetterboxesTheViewportsToTheGamesAspectRatioAndFollowsAWindowResize()
        {
            StartGame();
            try
            {
                RunUntilAssetsLoaded();
                CameraManager cameras = CameraManager.Instance();
                Screen.SetResolution(1920, 1080, true);

                cameras.SetSplitScreenMode(SplitScreenMode.SinglePlayer);

                // 16:9 is narrower than the game's 43:18, so bars top and bottom.
                float bars = (1.0f - (1920.0f / 1080.0f) / 2.3888888f) / 2.0f;
                Rect game = cameras.GetCamera(CameraID.GameCamera0).GetViewport();
                Assert.Equal(0.0f, game.x, 4);
                Assert.Equal(bars, game.y, 4);
                Assert.Equal(1.0f - 2.0f * bars, game.height, 4);
                // The UI camera of the same player gets the same letterboxed viewport as the game
                // camera.
                Assert.Equal(game, cameras.GetCamera(CameraID.UiCamera0).GetViewport());

                // 2580/1080 equals 43/18, the game's own aspect ratio. After the frame that
                // notices the resize, no bars remain and the viewport is the full unit rectangle.
                Screen.SetResolution(2580, 1080, true);
                EngineLoop.RunFrame();
                Assert.Equal(new Rect(0.0f, 0.0f, 1.0f, 1.0f), cameras.GetCamera(CameraID.GameCamera0).GetViewport());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void SplineRibbonRenderer_MapsTheTexturesTopToTheRibbonsTopEdge()
        {
            StartGame();
            SceneManager.RegisterScene("Fence", () => new GameObject("Ribbon").AddComponent<SplineRibbonRenderer>());
            try
            {
                RunUntilAssetsLoaded();
                GameManager.Instance().LoadScene("Fence");
                RunUntil(() => GameManager.Instance().IsSceneLoaded("Fence"));

                // Each spline point gives a top vertex, then the one below it.
                Mesh ribbon = GameObject.Find("Ribbon").GetComponent<MeshFilter>().sharedMesh;
                // Vertex 0 is one unit above vertex 1, so the ribbon is one unit tall.
                Assert.Equal(ribbon.vertices[1] + Vector3.up, ribbon.vertices[0]);
                // Vertices 2 and 3 belong to the second spline point: the top takes v = 1 and the
                // bottom v = 0, both at u = 1.
                Assert.Equal(new Vector2(1.0f, 1.0f), ribbon.uv[2]);
                Assert.Equal(new Vector2(1.0f, 0.0f), ribbon.uv[3]);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void GameTime_StandsStillWhilePausedAndGoesOnFromWhereItStopped()
        {
            StartGame();
            try
            {
                RunUntilAssetsLoaded();

                // A frame runs after pausing, so the paused time is read once the pause has taken
                // effect.
                GameTime.Instance().SetPaused(true);
                EngineLoop.RunFrame();
                double paused = GameTime.Time;
                double localAtPause = GameTime.LocalTime;
                Thread.Sleep(200);
                EngineLoop.Run(2);
                // While paused, game time holds still to 9 decimals, while local time still
                // advances by the 200 ms sleep.
                Assert.Equal(paused, GameTime.Time, 9);
                Assert.True(GameTime.LocalTime - localAtPause >= 0.2);

                GameTime.Instance().SetPaused(false);
                EngineLoop.RunFrame();
                // On unpausing, game time goes on from where it stopped rather than jumping ahead
                // by the paused interval; the 0.15 allows for one frame's time.
                Assert.InRange(GameTime.Time - paused, 0.0, 0.15);
                Thread.Sleep(100);
                EngineLoop.RunFrame();
                Assert.True(GameTime.Time - paused >= 0.1);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        /// <summary>
        /// The sound settings asset as the sound designers fill it: a bank for each of the core,
        /// music, frontend and hud categories, a boot flow and a pause flow above it, and boot
        /// music.
        /// </summary>
        private static Engine.Audio.AudioProperties SoundSettings()
        {
            Engine.Audio.AudioProperties audio = Asset<Engine.Audio.AudioProperties>("Audio");
            // The bank ids are built from their names.
            audio.BankCategoryProperties[(int)Engine.Audio.CategoryType.Core].Banks.Array = new Engine.Audio.BankId[] { "Init" };
            audio.BankCategoryProperties[(int)Engine.Audio.CategoryType.Music].Banks.Array = new Engine.Audio.BankId[] { "Music" };
            audio.BankCategoryProperties[(int)Engine.Audio.CategoryType.FrontEnd].Banks.Array = new Engine.Audio.BankId[] { "Frontend" };
            audio.BankCategoryProperties[(int)Engine.Audio.CategoryType.Hud].Banks.Array = new Engine.Audio.BankId[] { "Hud" };
            Engine.Audio.FlowProperties boot = audio.FlowProperties[(int)Engine.Audio.FlowType.Boot];
            SetSerializedField(boot, "m_soundEventDescription", new Engine.Audio.SoundEventDescription("Play_Flow_Boot", null, Engine.Audio.CategoryType.Core, Engine.Audio.CategoryLevel.Vital));
            Engine.Audio.FlowProperties paused = audio.FlowProperties[(int)Engine.Audio.FlowType.EventPaused];
            // A priority of 5 places the paused flow above the boot flow.
            SetSerializedField(paused, "m_priorityStackLevel", 5);
            SetSerializedField(paused, "m_soundEventDescription", new Engine.Audio.SoundEventDescription("Play_Flow_Paused", null, Engine.Audio.CategoryType.Core, Engine.Audio.CategoryLevel.Vital));
            SetSerializedField(audio.MusicProperties[(int)Engine.Audio.MusicType.Boot], "m_soundEventDescription", new Engine.Audio.SoundEventDescription("Play_Music_Boot", null, Engine.Audio.CategoryType.Music, Engine.Audio.CategoryLevel.Vital));
            return audio;
        }

        [Fact]
        public void AudioSystem_LoadsTheBanksOfTheGameStateAndStartsTheBootFlowAndMusicThroughTheSoundEngine()
        {
            StartGame(SoundSettings());
            try
            {
                // Waits until the audio system is up and the boot flow has started.
                RunUntil(() => Engine.Audio.AudioSystem.IsInitialised() && Engine.Audio.AudioSystem.Instance().m_flowManager.GetCurrentState() == Engine.Audio.FlowType.Boot);
                Engine.Audio.AudioSystem audio = Engine.Audio.AudioSystem.Instance();
                Engine.Audio.MusicState music = audio.m_musicManager.GetCurrentState();

                // Boot hands over to the frontend's loading in the frame it finishes, and the bank
                // manager then loads the frontend's categories with the core and music ones.
                Assert.IsType<GameStateLoadingFrontend>(GameStateManager.Instance().GetCurrentGameState());
                // The banks of the core, music and frontend categories are loaded by now; the hud
                // bank is not.
                Assert.True(audio.m_bankManager.IsBankLoaded("Init"));
                Assert.True(audio.m_bankManager.IsBankLoaded("Music"));
                Assert.True(audio.m_bankManager.IsBankLoaded("Frontend"));
                Assert.False(audio.m_bankManager.IsBankLoaded("Hud"));
                Assert.Equal(Engine.Audio.MusicType.Boot, music.m_type);
                // The boot music's event is playing in the frame the sound engine took its post.
                Assert.True(music.m_soundEvent.IsEventPlaying());

                // The sound engine ends the silent event, and the event hears of it.
                EngineLoop.RunFrame();
                Assert.False(music.m_soundEvent.IsEventPlaying());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void AudioFlows_APauseAboveTheBootFlowTakesOverAndHandsBackWhenItStops()
        {
            StartGame(SoundSettings());
            try
            {
                RunUntil(() => Engine.Audio.AudioSystem.IsInitialised() && Engine.Audio.AudioSystem.Instance().m_flowManager.GetCurrentState() == Engine.Audio.FlowType.Boot);
                Engine.Audio.FlowManager flows = Engine.Audio.AudioSystem.Instance().m_flowManager;

                // Pausing puts the paused flow on top of the boot flow.
                flows.Pause(true, false, false);
                Assert.Equal(Engine.Audio.FlowType.EventPaused, flows.GetCurrentState());
                // A flow started while paused stays below the pause.
                flows.StartFlow(Engine.Audio.FlowType.FrontEnd);
                Assert.Equal(Engine.Audio.FlowType.EventPaused, flows.GetCurrentState());

                // Unpausing hands back to the flow started last, frontend, rather than to boot.
                flows.Pause(false, false, false);
                Assert.Equal(Engine.Audio.FlowType.FrontEnd, flows.GetCurrentState());
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        /// <summary>The error prompt page as the ui scenes hold it, with what the popup system reads.</summary>
        private class ErrorPromptPage : Engine.UI.PopupPage
        {
            public override int GetPageId()
            {
                // Gives the page the prompt error page's id, which the popup system uses to find
                // the page it shows errors in.
                return UI.PP_PromptError.c_pageId;
            }
        }

        [Fact]
        public void ErrorHandler_ShowsALoggedErrorInAPopupUntilContinuedAndNoMoreOnceSuppressed()
        {
            BootConfig bootConfig = Asset<BootConfig>("BootConfig");
            // Errors open a popup without pausing the game, so frames go on running while the
            // popup is open.
            bootConfig.ErrorHandlerOptions.PopupOnError = true;
            bootConfig.ErrorHandlerOptions.PauseOnPopup = false;
            StartGame(bootConfig);
            // The popup system of the ui scene, whose persistent group loads the error prompt.
            SceneManager.RegisterScene("ui", () =>
            {
                // The persistent loading group under the popup system requires the PP_PromptError
                // scene. That scene is registered next with the page it holds.
                new GameObject("MenuSystem").AddComponent<Engine.UI.MenuSystem>();
                new GameObject("OverlaySystem").AddComponent<Engine.UI.OverlaySystem>();
                GameObject popupSystem = new GameObject("PopupSystem");
                popupSystem.AddComponent<Engine.UI.PopupSystem>();
                GameObject persistent = new GameObject("Persistent");
                persistent.transform.SetParent(popupSystem.transform);
                Engine.UI.UiLoadingGroup group = persistent.AddComponent<Engine.UI.UiLoadingGroup>();
                SetSerializedField(group, "m_loadGroup", Engine.UI.UiLoadingGroup.ELoadGroup.Persistent);
                SetSerializedField(group, "m_requiredScenes", new List<string> { "PP_PromptError" });
            });
            SceneManager.RegisterScene("PP_PromptError", () => new GameObject("PP_PromptError").AddComponent<ErrorPromptPage>());
            try
            {
                RunUntilAssetsLoaded();
                RunUntil(() => Engine.UI.PopupSystem.IsReady());
                Engine.UI.PopupSystem popups = Engine.UI.PopupSystem.Instance();
                ErrorHandler errors = ErrorHandler.Instance();

                // A warning opens no popup and queues none; only errors do.
                Debug.LogWarning("Wheel warning");
                Assert.False(popups.IsPopupOpenOrQueued());

                Debug.LogError("Wheel lost");
                Assert.True(popups.IsPopupOpen());
                Engine.UI.PopupPage page = (Engine.UI.PopupPage)popups.GetPageById(UI.PP_PromptError.c_pageId);
                Engine.UI.PopupData shown = page.Data;
                // The popup's body holds the logged message with its level and the name of the
                // current game state.
                Assert.Contains("[Error] Wheel lost", shown.TextBody);
                Assert.Contains("Current State : GameState", shown.TextBody);

                // One error at a time: the next waits until this one is answered.
                Debug.LogError("Wheel lost again");
                // A second error while a popup is open leaves the page's data object unchanged.
                Assert.Same(shown, page.Data);

                // Continue closes the popup, and a later error opens a new one.
                errors.CallbackContinue();
                RunUntil(() => !popups.IsPopupOpen());
                Debug.LogError("Wheel lost");
                Assert.True(popups.IsPopupOpen());

                // Suppress closes the popup, and no later error opens or queues another.
                errors.CallbackSuppress();
                RunUntil(() => !popups.IsPopupOpen());
                Debug.LogError("Wheel lost, third time");
                Assert.False(popups.IsPopupOpenOrQueued());
            }
            finally
            {
                EndGame();
            }
            // Every kept error comes from the test's own LogError calls. Each kept entry begins
            // with the logged message, which these all start with.
            Assert.All(s_errors, error => Assert.StartsWith("Wheel lost", error));
        }

        [Fact]
        public void ConfigContext_SavesTheVideoSettingsAndTheNextBootReadsAndAppliesThem()
        {
            // A fresh temporary home per run, named with a new GUID. USERPROFILE points at it
            // until the finally block restores the old value and deletes the directory.
            string home = Path.Combine(Path.GetTempPath(), "engine-jobs-" + Guid.NewGuid().ToString("N"));
            string userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            Environment.SetEnvironmentVariable("USERPROFILE", home);
            UI.VideoSettingsProperties video = Asset<UI.VideoSettingsProperties>("VideoSettings");
            UI.SettingsValuesElement dim = new UI.SettingsValuesElement();
            // Brightness id 5 maps to a multiplier of 1.0 and id 7 to 1.4. With no saved settings,
            // the first boot takes id 5, the first entry.
            SetSerializedField(dim, "m_id", 5);
            SetSerializedField(dim, "m_value", 1.0f);
            UI.SettingsValuesElement bright = new UI.SettingsValuesElement();
            SetSerializedField(bright, "m_id", 7);
            SetSerializedField(bright, "m_value", 1.4f);
            video.VideoSettingsArray[(int)UI.VideoSettingsProperties.EVideoSettings.Brightness].SettingValues.Array = new[] { dim, bright };
            try
            {
                StartGame(video);
                RunUntilAssetsLoaded();
                DAOConfig config = ConfigContext.Instance().GetDAO();
                Assert.Equal(5, config.BrightnessID);
                Assert.Equal(1.0f, Engine.Graphics.PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier);
                // Before any save, the quality profile is not the custom one.
                Assert.NotEqual("PC Custom", Engine.Graphics.QualityManager.Instance().CurrentQualityProfile.Name);

                // The changes are saved before EndGame, so only the file under the redirected home
                // carries them into the next boot.
                config.BrightnessID = 7;
                config.qualityID = 4;
                ConfigContext.Instance().Save();
                EndGame();

                StartGame(video);
                RunUntilAssetsLoaded();
                // The second boot reads back id 7 and applies its multiplier of 1.4. Quality id 4
                // gives the profile named "PC Custom".
                Assert.Equal(7, ConfigContext.Instance().GetDAO().BrightnessID);
                Assert.Equal(1.4f, Engine.Graphics.PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier);
                Assert.Equal("PC Custom", Engine.Graphics.QualityManager.Instance().CurrentQualityProfile.Name);
            }
            finally
            {
                EndGame();
                Environment.SetEnvironmentVariable("USERPROFILE", userProfile);
                if (Directory.Exists(home))
                    Directory.Delete(home, true);
            }
            Assert.Empty(s_errors);
        }

        /// <summary>A light with its quality settings, as a level scene holds it.</summary>
        private static Light SceneLight(string name, Engine.Graphics.LightQuality.EPriority priority, Engine.Graphics.LightQuality.EShadowMode shadows)
        {
            GameObject lamp = new GameObject(name);
            Light light = lamp.AddComponent<Light>();
            Engine.Graphics.LightQuality quality = new Engine.Graphics.LightQuality();
            quality.Priority = priority;
            quality.ShadowMode = shadows;
            // The quality settings sit in a serialized field of a NonFXLightQuality component on
            // the light's own GameObject.
            SetSerializedField(lamp.AddComponent<Engine.Graphics.NonFXLightQuality>(), "m_lightQuality", quality);
            return light;
        }

        [Fact]
        public void LightManager_LetsOnTheLightsThatTheChosenQualityAllowsWithHardShadowsOnTheLowestProfile()
        {
            StartGame();
            SceneManager.RegisterScene("Lamps", () =>
            {
                SceneLight("Sun", Engine.Graphics.LightQuality.EPriority.AlwaysShow, Engine.Graphics.LightQuality.EShadowMode.AlwaysSoft);
                SceneLight("Street", Engine.Graphics.LightQuality.EPriority.High, Engine.Graphics.LightQuality.EShadowMode.SoftIfPossible);
                SceneLight("Porch", Engine.Graphics.LightQuality.EPriority.Medium, Engine.Graphics.LightQuality.EShadowMode.HardIfPossible);
                SceneLight("Candle", Engine.Graphics.LightQuality.EPriority.Low, Engine.Graphics.LightQuality.EShadowMode.Never);
                SceneLight("Spare", Engine.Graphics.LightQuality.EPriority.AlwaysOff, Engine.Graphics.LightQuality.EShadowMode.Never);
            });
            try
            {
                RunUntilAssetsLoaded();
                DAOConfig config = ConfigContext.Instance().GetDAO();
                config.qualityID = 0;
                // Quality id 0 is applied before the scene loads, so the lights are judged against
                // the lowest profile from the start.
                config.ApplyNewVideoSettings();
                Assert.Equal("PC Low", Engine.Graphics.QualityManager.Instance().CurrentQualityProfile.Name);
                GameManager.Instance().LoadScene("Lamps");
                RunUntil(() => GameManager.Instance().IsSceneLoaded("Lamps"));
                EngineLoop.RunFrame();

                Light sun = GameObject.Find("Sun").GetComponent<Light>();
                Light street = GameObject.Find("Street").GetComponent<Light>();
                // On the low profile, only the always-shown and high-priority lights stay on;
                // medium, low and always-off lights are switched off.
                Assert.True(sun.enabled);
                Assert.True(street.enabled);
                Assert.False(GameObject.Find("Porch").GetComponent<Light>().enabled);
                Assert.False(GameObject.Find("Candle").GetComponent<Light>().enabled);
                Assert.False(GameObject.Find("Spare").GetComponent<Light>().enabled);
                // The engine's first quality level is the lowest profile, which allows no soft shadow.
                Assert.Equal(LightShadows.Hard, sun.shadows);
                Assert.Equal(LightShadows.Hard, street.shadows);

                // Moving to quality id 2, "PC High", turns on the medium and low lights. The
                // always-off light stays off at any quality.
                config.qualityID = 2;
                config.ApplyNewVideoSettings();
                EngineLoop.RunFrame();

                Assert.Equal("PC High", Engine.Graphics.QualityManager.Instance().CurrentQualityProfile.Name);
                Assert.True(GameObject.Find("Porch").GetComponent<Light>().enabled);
                Assert.True(GameObject.Find("Candle").GetComponent<Light>().enabled);
                Assert.False(GameObject.Find("Spare").GetComponent<Light>().enabled);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        [Fact]
        public void PostProcessManager_GivesTheGameCameraTheDepthTexturesThatTheEffectsOfBothStagesNeed()
        {
            StartGame();
            SceneManager.RegisterScene("Showroom", () =>
            {
                GameObject showCamera = new GameObject("ShowCam");
                showCamera.AddComponent<Camera>();
                Engine.Graphics.PostProcessStack stack = showCamera.AddComponent<Engine.Graphics.PostProcessStack>();
                stack.m_stackEnabled = true;
                // The stack is switched on and given global settings that have every field filled,
                // as any scene asset would.
                stack.m_globalSettings = Asset<Engine.Graphics.PostProcessStackGlobal>("GlobalPostProcess");
            });
            try
            {
                RunUntilAssetsLoaded();
                GameManager.Instance().LoadScene("Showroom");
                RunUntil(() => GameManager.Instance().IsSceneLoaded("Showroom"));
                CameraManager cameras = CameraManager.Instance();
                CameraLogicSceneCam showLogic = SceneCameraLogic("ShowCam");
                cameras.SetCameraLogic(CameraID.GameCamera0, showLogic);
                // The game camera takes both the show camera's logic and the post-process logic
                // attached to that scene camera.
                cameras.SetPostProcessLogic(CameraID.GameCamera0, showLogic.SceneCamera.AttachedPostProcessLogic);
                cameras.EnableCamera(CameraID.GameCamera0);
                Camera gameCamera = cameras.GetCamera(CameraID.GameCamera0).GetCameraObject();
                // Before any frame has run with that logic, the game camera asks for no depth
                // texture.
                Assert.Equal(DepthTextureMode.None, gameCamera.depthTextureMode);

                EngineLoop.Run(2);

                // Ambient occlusion before the transparent pass wants depth and normals; the
                // temporal anti-aliasing after it wants depth and motion vectors.
                Assert.Equal(DepthTextureMode.Depth | DepthTextureMode.DepthNormals | DepthTextureMode.MotionVectors, gameCamera.depthTextureMode);
            }
            finally
            {
                EndGame();
            }
            Assert.Empty(s_errors);
        }

        #region The game, booted as the start boots it

        /// <summary>
        /// A data asset as a scene holds it: the engine fills every field it serializes when it
        /// loads the asset (strings, arrays, lists and serializable classes), so none is null.
        /// </summary>
        private static T Asset<T>(string name) where T : ScriptableObject
        {
            // Depth 0 starts the filling at the asset itself.
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            FillSerializedFields(asset, 0);
            return asset;
        }

        /// <summary>The errors and exceptions logged since the game started.</summary>
        private static readonly List<string> s_errors = new List<string>();

        /// <summary>
        /// Keeps errors, exceptions and failed asserts, each as the message followed by a newline
        /// and its stack trace, so a check on the start of an entry sees the message.
        /// </summary>
        private static void KeepError(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                s_errors.Add(condition + "\n" + stackTrace);
        }

        /// <summary>
        /// Shuts down the game a test booted, as the player does when it quits, and forgets what a
        /// game keeps in statics for its one run, so that the next boot starts afresh.
        /// </summary>
        private static void EndGame()
        {
            // The player quits: every script hears it and every object of the loaded scenes goes.
            if (GameManager.Instance() != null && EngineLoop.IsRunning)
            {
                // Runs only while a game manager exists and the loop is running. The quit request
                // is followed by a frame so that scripts react to it.
                Application.Quit();
                EngineLoop.RunFrame();
            }
            // Anything left after the quit frame, or a game that never ran a frame, is destroyed
            // here.
            if (GameManager.Instance() != null)
                UnityEngine.Object.DestroyImmediate(GameManager.Instance().gameObject);
            // Stops collecting errors but leaves s_errors as it is, so a test can check them after
            // EndGame.
            Application.logMessageReceived -= KeepError;
            // Clears the game manager's static instance by reflection, so the next boot's RunUntil
            // waits for a new manager rather than seeing a destroyed one.
            SetStaticField(typeof(GameManager), "s_instance", null);
            ForgetEarlierRun();
        }

        /// <summary>
        /// Boots the game as the start does, past the store check, with what the scenes it loads
        /// hold: the root scene's objects (as the start registers them), the ui scene's
        /// menu, overlay and popup systems, and a GameAssets scene whose loader holds the assets
        /// that the modules read when assets load, with the test's own (its config objects go to
        /// Resources, where the game loads them). Returns before the first frame.
        /// </summary>
        private static void StartGame(params ScriptableObject[] assets)
        {
            // Ends any run a previous test left behind before resetting, so statics from that run
            // cannot leak into this boot.
            EndGame();
            EngineLoop.Reset();
            // A network manager left from an earlier run would still be reachable through the
            // static singleton, so it is cleared before the boot.
            UnityEngine.Networking.NetworkManager.singleton = null;
            // Cleared here, not in EndGame, so the errors of one run stay readable after it ends
            // and reset at the next boot.
            s_errors.Clear();
            Application.logMessageReceived += KeepError;

            LocalisationProperties localisation = Asset<LocalisationProperties>("Localisation");
            // Only English and French get names, matching the language files the tests write.
            // Windows is the platform, as in the path of the English file checked below.
            localisation.LanguagesStrings[(int)Localisation.Languages.English] = "English";
            localisation.LanguagesStrings[(int)Localisation.Languages.French] = "French";
            localisation.LanguagesAudioArray[(int)Localisation.Languages.English] = "English(US)";
            localisation.LanguagesAudioArray[(int)Localisation.Languages.French] = "French(France)";
            localisation.PlatformStrings[(int)Localisation.Platforms.Win] = "Win";
            // The game reads the English language file when its assets load.
            if (!File.Exists(Path.Combine(Application.streamingAssetsPath, "Localisation", "Win", "language_English.lng")))
                WriteLanguageFile("English");
            List<ScriptableObject> loaderAssets = new List<ScriptableObject>();
            ScriptableObject[] defaults =
            {
                localisation,
                Asset<Engine.Audio.AudioProperties>("Audio"),
                Asset<Gameplay.GameModeSpecificProperties>("GameModes"),
                Asset<UI.VideoSettingsProperties>("VideoSettings"),
                Asset<Gameplay.CommonVehicleProperties>("CommonVehicle"),
                Asset<Gameplay.Progression.ProgressionProperties>("Progression"),
                Asset<LapToolProperties>("LapTool"),
                Asset<GameDesign.GDSystemProperties>("GDSystem"),
                Asset<UI.UiProperties>("Ui"),
                Asset<Tutorials.TutorialProperties>("Tutorial"),
            };
            foreach (ScriptableObject asset in defaults)
            {
                // A default is dropped when the test passes an asset of exactly the same type.
                // Types are compared by equality, so an asset of a derived type does not replace
                // its base's default.
                if (!Array.Exists(assets, a => a.GetType() == asset.GetType()))
                    loaderAssets.Add(asset);
            }
            foreach (ScriptableObject asset in assets)
            {
                // The game reads its config objects from Resources, the rest from the loader.
                if (asset is ConfigObject)
                    Resources.Add("Config/" + asset.name, asset);
                else
                    loaderAssets.Add(asset);
            }

            // Registered before the ui and GameAssets scenes, which the test's own later
            // RegisterScene calls can follow in turn.
            EnginePlayer.RegisterScenes();
            SceneManager.RegisterScene("ui", () =>
            {
                new GameObject("MenuSystem").AddComponent<Engine.UI.MenuSystem>();
                new GameObject("OverlaySystem").AddComponent<Engine.UI.OverlaySystem>();
                new GameObject("PopupSystem").AddComponent<Engine.UI.PopupSystem>();
            });
            SceneManager.RegisterScene("GameAssets", () =>
            {
                GameAssetLoaderComponent loader = new GameObject("GameAssets").AddComponent<GameAssetLoaderComponent>();
                // The loader's asset array is taken from the list when the scene is built, after
                // all defaults and test assets have been added.
                SetSerializedField(loader, "m_assets", loaderAssets.ToArray());
            });

            SteamAPI.StandInStoreCheck(false);
            try
            {
                // The boot's steps are methods marked to run before the scene load, then the boot
                // scene's load, the pending scene loads, and the methods marked to run after it.
                // No frame runs here; the caller runs frames afterwards.
                EngineLoop.RunInitializeOnLoadMethods(EnginePlayer.GameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
                SceneManager.LoadScene(EnginePlayer.BootSceneName);
                EngineLoop.LoadPendingScenes();
                EngineLoop.RunInitializeOnLoadMethods(EnginePlayer.GameAssembly, RuntimeInitializeLoadType.AfterSceneLoad);
            }
            finally
            {
                SteamAPI.StandInStoreCheck(true);
            }
        }

        /// <summary>
        /// Runs frames until this boot's game manager has started and the modules have heard that
        /// the assets are loaded.
        /// </summary>
        private static void RunUntilAssetsLoaded()
        {
            // The extra frame after the load gives the modules the frame in which they react to
            // the loaded assets, before the test goes on.
            RunUntil(() => GameManager.Instance() != null && GameAssetSystem.IsLoaded());
            EngineLoop.RunFrame();
        }

        #endregion
    }
}
