using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Engine;
using Engine.UI;
using GameDesign;
using Gameplay;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// What the game's jobs need of its host, the engine: a button's event wired in its page's
    /// scene, player prefs that last between runs, and bodies that move by their velocities.
    /// </summary>
    [Collection("Engine")]
    public class HostTests : IDisposable
    {
        public void Dispose()
        {
            Steamworks.SteamAPI.StandInClient(false, false);
        }

        private static T NewChild<T>(Component parent, string name) where T : Component
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// What a page's scene wires to the control's fields: a child for each, with the field's
        /// component, a button animated by its own animator; to the depth given, the same for
        /// their fields.
        /// </summary>
        private static void WireObjects(Component owner, int depth)
        {
            foreach (FieldInfo field in owner.GetType().GetFields())
            {
                Type type = field.FieldType;
                if (field.GetValue(owner) as UnityEngine.Object != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract)
                    continue;
                GameObject child = NewChild<RectTransform>(owner, field.Name).gameObject;
                if (type == typeof(GameObject))
                {
                    field.SetValue(owner, child);
                    continue;
                }
                if (typeof(UiSelectable).IsAssignableFrom(type))
                    child.AddComponent<Animator>();
                Component component = child.AddComponent(type);
                if (component is UiSelectable)
                    SetSerializedField(component, "m_Transition", UiSelectable.Transition.Animation);
                field.SetValue(owner, component);
                if (depth > 0)
                    WireObjects(component, depth - 1);
            }
        }

        [Fact]
        public void Events_TheHomePagesPlayButtonWiredToItsPageMethodOpensThePlayPage()
        {
            // The store client runs, its account not logged on (the test's own call).
            Steamworks.SteamAPI.StandInClient(true, false);
            using (TestGame game = new TestGame())
            {
                game.WithStartPages()
                    .WithMenuPage<MP_Play>("MP_Play", page => WireObjects(page, 1))
                    .WithMenuPage<MP_Home>("MP_Home", page =>
                    {
                        WireObjects(page, 0);
                        // The play button's A runs a script function whose event the scene wires
                        // to the page's OnPlayPressed.
                        UiAction_ScriptFunction play = ScriptableObject.CreateInstance<UiAction_ScriptFunction>();
                        play.EventTrigger.AddListener(page.OnPlayPressed);
                        TestGame.Map(page, page.m_buttonPlay.m_inputActionMappings, "A", play);
                        page.m_firstUISelectableForNavInput = page.m_buttonPlay;
                    })
                    .Start();
                TestGame.PressStartOffline();

                TestGame.Press(KeyCode.Return);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Play.c_pageId);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void PlayerPrefs_TheFirstRunFlagSetInOneRunIsReadInTheNext()
        {
            // The prefs of these runs go to a folder of the test's own, not the user's.
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string folder = Path.Combine(Path.GetTempPath(), "HostTests-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                // The first run sets the resolution found for the graphics card, 1680x1050 for
                // the plain device, and marks the run; the next leaves the display's own.
                using (TestGame game = new TestGame())
                {
                    game.Start();
                    Assert.Equal(1680, Screen.width);
                }
                using (TestGame game = new TestGame())
                {
                    game.Start();
                    Assert.Equal(1920, Screen.width);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A prefab: an object under an inactive holder, so that it stays out of play.</summary>
        private static GameObject NewPrefab(string name, GameObject holder)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            return prefab;
        }

        /// <summary>
        /// What a level and its vehicle hold, as their asset files do: the arena's level set-up and
        /// properties with its intro camera, the countdown, the entrant, the settings that level
        /// play reads, and the level tests' buggy with its handling and physics.
        /// </summary>
        private static ScriptableObject[] LevelAssets()
        {
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(prefabs);
            GameObject entrant = NewPrefab("Entrant", prefabs);
            entrant.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            entrant.AddComponent<GDEntrantObject>();
            entrant.AddComponent<GDPlayerFlowComponent>();
            CommonVehicleProperties common = TestGame.Asset<CommonVehicleProperties>("CommonVehicle");
            SetSerializedField(common, "m_entrantPrefab", entrant);

            LevelSetup level = TestGame.Asset<LevelSetup>("HostLevel");
            SetSerializedField(level, "m_sceneReferences", new[] { "Levels/HostLevel_Art.unity" });
            LevelPropertiesArena levelProperties = TestGame.Asset<LevelPropertiesArena>("HostLevel_Properties");
            GameObject introCamera = NewPrefab("IntroCamera", prefabs);
            GameObject lens = NewPrefab("Lens", introCamera);
            lens.AddComponent<Camera>();
            lens.AddComponent<GDAnimationFX>();
            SetSerializedField(levelProperties.CameraProperties, "m_orbitalIntroCameraPrefab", introCamera);

            List<ScriptableObject> assets = TestLevel.BuildVehicle(prefabs, out _);
            SetSerializedField(Resources.Load("Vehicles/Buggy/Buggy_Setup"), "m_handling", Handling());
            GameObject physical = (GameObject)Resources.Load("Vehicles/Common/PhysicalVehicle");
            NewPrefab("Trigger", physical).AddComponent<MeshCollider>();
            physical.transform.Find("Gameplay").gameObject.AddComponent<GDVehiclePhysicsComponent>();
            IntroSequenceProperties intro = TestGame.Asset<IntroSequenceProperties>("Intro");
            intro.Default.TotalDuration = 0.2f;
            for (int light = (int)EStartSequenceLights.ReadyUp; light <= (int)EStartSequenceLights.Go; ++light)
                intro.Default.LightTimes[light] = new StartSequenceTimeEntry { Time = (light - 1) * 0.04f };
            intro.Default.OnAfterDeserialize();
            assets.AddRange(new ScriptableObject[]
            {
                common, level, levelProperties, intro, TestGame.Asset<GDSurfaceMappings>("SurfaceMappings"), TestGame.Asset<CameraProperties>("Camera"),
                TestGame.Asset<GameplaySettingsProperties>("GameplaySettings"), TestGame.Asset<Gameplay.Mutator.MutatorProperties>("Mutators"),
                TestGame.Asset<GDModificationProperties>("Modifications")
            });
            return assets.ToArray();
        }

        /// <summary>Sets the handling values of a group of a handling asset, by name.</summary>
        private static void Tune(object group, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                FieldInfo field = group.GetType().GetField((string)namesAndValues[i]);
                field.SetValue(group, Activator.CreateInstance(field.FieldType, namesAndValues[i + 1]));
            }
        }

        /// <summary>
        /// A buggy's handling: four driven wheels on springs that hold it a little over the ground,
        /// an engine, and the simulator's gravity (its extra gravity of 100 pulls at 9.81).
        /// </summary>
        private static VehicleHandlingAsset Handling()
        {
            VehicleHandlingAsset handling = TestGame.Asset<VehicleHandlingAsset>("Buggy_Handling");
            // Its file holds every value of every group: nought unless set below.
            foreach (FieldInfo groupField in typeof(VehicleHandlingAsset).GetFields())
            {
                object group = groupField.GetValue(handling);
                foreach (FieldInfo field in group == null ? new FieldInfo[0] : group.GetType().GetFields())
                {
                    if (field.GetValue(group) == null && typeof(Engine.GVDB.GVDBType).IsAssignableFrom(field.FieldType))
                        field.SetValue(group, System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(field.FieldType));
                }
            }
            Tune(handling.battleHandling, "FrontWheelDrive", true, "RearWheelDrive", true, "ExtraGravity", 100f);
            Tune(handling.battleGrip, "FrontGrip", 1f, "FrontMaxGrip", 5f, "FrontMaxSlipAngle", 30f, "RearGrip", 1f, "RearMaxGrip", 5f, "RearMaxSlipAngle", 30f);
            Tune(handling.battleEngine, "maxRPM", 6000f, "maxPower", 300f, "idleRPM", 1000f, "gearing", 4f, "wheelRadius", 0.4f, "efficiency", 0.8f, "wheelInertia", 1f,
                "tractionConstant", 10f, "tractionLimit", 20f);
            Tune(handling.self_righting, "PitchClampMaxAngle", 45f, "RollClampMaxAngle", 45f);
            foreach (VehicleHandlingAsset.suspensionClass2 suspension in new[] { handling.suspensionFront, handling.suspensionRear })
            {
                Tune(suspension, "AttachmentPoint", new Vector3(0.8f, 0f, suspension == handling.suspensionFront ? 1.2f : -1.2f), "StrutHeight", 1f, "RayCastLength", 3f,
                    "SpringRestLength", 1.5f, "SpringMaxExtension", 0.5f, "SpringStrength", 30f, "CompressionDamping", 5f, "ReboundDamping", 5f);
            }
            return handling;
        }

        /// <summary>The arena's art scene: flat ground and a starting place a team.</summary>
        private static void BuildArena()
        {
            GameObject ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);
            for (int team = 0; team < 2; ++team)
            {
                VehicleSpawnGroupTeam grid = new GameObject("StartingGrid" + team).AddComponent<VehicleSpawnGroupTeam>();
                SetSerializedField(grid, "m_startingGrid", true);
                SetSerializedField(grid, "m_teamAffinity", (VehicleSpawnGroupTeam.ETeamAffinity)team);
                GameObject point = new GameObject("Spawn");
                point.transform.position = new Vector3(0f, 1f, team * 100f);
                SetSerializedField(grid, "m_spawnPoints", new[] { point.AddComponent<VehicleSpawnPoint>() });
            }
        }

        [Fact]
        public void Physics_AVehicleDrivenForwardFromTheKeyboardMovesAlongTheGroundAndKeepsItsHeight()
        {
            using (TestGame game = new TestGame())
            {
                UnityEngine.SceneManagement.SceneManager.RegisterScene("HostLevel_Art", BuildArena);
                game.WithStartPages().WithAssets(LevelAssets()).Start();
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId);
                TestGame.Press(KeyCode.Return);

                // The local game as the local play pages leave it, launched.
                LevelLoadingContext context = LevelLoadingContext.Instance();
                context.LobbyType = ELobbyType.Local;
                context.StartSkirmishLobby();
                // A second player signs in on a pad, as the local sign-in page adds one, so that
                // no AI fills the seats.
                Player.GameLobbyGroup lobby = Player.PersonaManager.Instance().GameLobby;
                lobby.AddLocalPlayer(new UnityPad(1), new Player.PlatformID(Player.PersonaManager.Instance().LocalLeadPersona.PlatformID + ":101"), lobby.GetNextAvailableLobbyIndex());
                context.GameMode = EGameMode.TeamDeathmatch;
                context.TeamsEnabled = true;
                context.LevelName = "HostLevel";
                context.CarSelection = ECarSelection.Random;
                context.LaunchLocalContext();
                RunUntil(() => LevelFlow.Instance() != null && LevelFlow.Instance().CurrentState == ELevelFlowState.Playing);
                Transform buggy = EntrantSystem.Instance().LocalLeadEntrant.Vehicle.transform;

                // The buggy comes to rest on its springs over the ground, then drives off with W
                // held, the keyboard's accelerator.
                for (int i = 0; i < 60; ++i)
                    EngineLoop.RunFrame();
                Vector3 start = buggy.position;
                Input.Press(KeyCode.W);
                for (int i = 0; i < 120; ++i)
                    EngineLoop.RunFrame();
                Input.Release(KeyCode.W);

                Assert.InRange(start.y, 0.1f, 1f);
                Assert.True(buggy.position.z - start.z > 10f, "moved " + (buggy.position - start));
                Assert.Equal(start.y, buggy.position.y, 0.05);
                Assert.Equal(start.x, buggy.position.x, 0.05);
                Assert.Empty(game.Errors);

                // The level is left as the game leaves it, which takes its subsystems down.
                GameStateManager.Instance().TriggerStateChange<GameStateUnloadingLevel>();
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateUnloadingLevel);
            }
        }
    }
}
