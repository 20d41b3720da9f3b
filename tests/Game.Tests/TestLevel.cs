using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Engine;
using Engine.Graphics;
using Engine.GVDB;
using Engine.UI;
using GameDesign;
using Gameplay;
using Player;
using Progression;
using Progression.Shared;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// A level played on a run of the game from the start (TestGame): the asset scene holds a
    /// vehicle, a track and an arena with their starting grids, the entrant and the intro, as
    /// their files would; the lead player and the lobby's choice launch a local game, which the
    /// game loads and spawns through its own states into play.
    /// </summary>
    internal sealed class TestLevel : IDisposable
    {
        public const string c_track = "TestTrack";
        public const string c_arena = "TestArena";
        public const float c_introDuration = 0.2f;
        public const float c_trackRadius = 50f;
        public static readonly Vector3 c_trackCentre = new Vector3(35f, 0f, 50f);
        /// <summary>Where the intro's orbiting camera looks from, about what it orbits.</summary>
        public static readonly Vector3 c_introLens = new Vector3(0f, 10f, -30f);

        /// <summary>
        /// Elimination's air strike, the action that spawns its missile: one for the process, made
        /// before any run (the engine enables a loaded action once it holds its missile; one made
        /// here is enabled before it does, which logs, and again once it has it).
        /// </summary>
        private static readonly GDActionSpawnDeployable s_airStrike;

        static TestLevel()
        {
            s_airStrike = ScriptableObject.CreateInstance<GDActionSpawnDeployable>();
        }

        public readonly TestGame Game = new TestGame();
        /// <summary>Inactive, so that the prefabs under it stay out of play while their copies are active.</summary>
        public readonly GameObject Prefabs = new GameObject("Prefabs");
        /// <summary>The vehicle's properties, which its customisation refers to.</summary>
        public readonly VehicleProperties Vehicle;
        /// <summary>The vehicle's game design: its health, and the weapons a test gives it.</summary>
        public readonly GDVehicle VehicleDesign;
        private readonly ScriptableObject[] m_vehicle;
        /// <summary>
        /// The player's profile folder, where the game keeps the saves it makes on the way (the
        /// loading screen saves the lead): the run's own (or its test's), gone with it.
        /// </summary>
        private readonly IDisposable m_profileFolder = OwnProfileFolder();
        private bool m_started;
        /// <summary>The online services server of a hosted game, or null.</summary>
        private OnlineServer.OnlineServiceServer m_server;

        public TestLevel()
        {
            Prefabs.SetActive(false);
            // Prefabs are assets, which no scene load takes away.
            UnityEngine.Object.DontDestroyOnLoad(Prefabs);

            GameObject entrant = NewPrefab("Entrant", Prefabs);
            entrant.AddComponent<NetworkIdentity>();
            entrant.AddComponent<GDEntrantObject>();
            entrant.AddComponent<GDPlayerFlowComponent>();
            entrant.AddComponent<GDPostProcessScreenEffectComponent>();
            entrant.AddComponent<GDVehicleRecoveryComponent>();
            CommonVehicleProperties common = TestGame.Asset<CommonVehicleProperties>("CommonVehicle");
            SetSerializedField(common, "m_entrantPrefab", entrant);
            // The vehicle that the result pages stand in their world scene.
            GameObject avatar = NewPrefab("AvatarVehicle", Prefabs);
            avatar.AddComponent<Rigidbody>();
            avatar.AddComponent<GDAvatarVehicleObject>();
            foreach (string root in new[] { "Gameplay", "Model", "FX", "UI" })
            {
                NewPrefab(root, avatar);
            }
            avatar.transform.Find("Gameplay").gameObject.AddComponent<GDVehicleAnimComponent>();
            SetSerializedField(common, "m_avatarVehiclePrefab", avatar);
            // The avatar shown for a player without a picture of their own.
            SetSerializedField(Game.Get<UiProperties>(), "m_defaultPersonaAvatar", Sprite.Create(new Texture2D(16, 16, TextureFormat.RGBA32, false, false), new Rect(0f, 0f, 16f, 16f), Vector2.zero));

            // Every intro a countdown of five lights, the orbiting camera handing over to the game
            // camera halfway through.
            IntroSequenceProperties intro = ScriptableObject.CreateInstance<IntroSequenceProperties>();
            foreach (IntroSequencePropertiesEntry sequence in new[] { intro.Default, intro.LocalRace, intro.Elimination, intro.EliminationRound, intro.EliminationRoundOvertime,
                intro.FirstTutorialRace, intro.SecondTutorialRace, intro.TutorialBattle, intro.LocalDeathmatch })
            {
                sequence.TotalDuration = c_introDuration;
                sequence.IntroCameraTimes[(int)EStartSequenceIntroCamera.GameCamera] = new StartSequenceTimeEntry { Time = c_introDuration / 2f };
                for (int light = (int)EStartSequenceLights.ReadyUp; light <= (int)EStartSequenceLights.Go; ++light)
                {
                    sequence.LightTimes[light] = new StartSequenceTimeEntry { Time = (light - 1) * c_introDuration / 5f };
                }
                sequence.OnAfterDeserialize();
            }

            // The music after a game picks one of four tracks by the lead's place.
            Engine.Audio.AudioProperties audio = TestGame.Asset<Engine.Audio.AudioProperties>("Audio");
            Engine.Audio.SoundSwitchIdArray postRace = new Engine.Audio.SoundSwitchIdArray(4);
            for (int i = 0; i < 4; ++i)
            {
                postRace[i] = "PostRace" + i;
            }
            SetSerializedField(audio.MusicProperties[(int)Engine.Audio.MusicType.PostRace], "m_soundSwitchIds", postRace);

            // The badge of the first prestige, which a player starts at.
            PrestigeProperties prestige = TestGame.Asset<PrestigeProperties>("Prestige");
            PrestigeElementArray prestiges = new PrestigeElementArray(1);
            prestiges[0] = new PrestigeElement();
            SetSerializedField(prestige, "m_prestiges", prestiges);

            // The intro's orbiting camera, the levels' own and the elimination's.
            GameObject introCamera = NewPrefab("IntroCamera", Prefabs);
            GameObject lens = NewPrefab("Lens", introCamera);
            lens.transform.localPosition = c_introLens;
            lens.AddComponent<Camera>();
            lens.AddComponent<GDAnimationFX>();
            CameraProperties cameras = TestGame.Asset<CameraProperties>("Cameras");
            foreach (IntroCameraProperties introCameras in new[] { cameras.Intro, cameras.SoloEliminationIntro, cameras.GroupEliminationIntro })
            {
                SetSerializedField(introCameras, "m_defaultOrbitalIntroCameraPrefab", introCamera);
            }

            // The mutators as a match starts: vehicles at full health, with their weapons,
            // abilities and ultimate.
            Gameplay.Mutator.MutatorProperties mutators = ScriptableObject.CreateInstance<Gameplay.Mutator.MutatorProperties>();
            foreach (Gameplay.Mutator.MutatorType mutator in new[] { Gameplay.Mutator.MutatorType.VehicleHealthModifier, Gameplay.Mutator.MutatorType.PrimaryWeapon,
                Gameplay.Mutator.MutatorType.Abilities, Gameplay.Mutator.MutatorType.UltimateChargeModifier })
            {
                mutators.MutatorDescriptions[(int)mutator].m_initialValue = 1f;
            }

            Game.WithAssets(common, intro, audio, cameras, ScriptableObject.CreateInstance<GameplaySettingsProperties>(),
                ScriptableObject.CreateInstance<GDSurfaceMappings>(), mutators, ScriptableObject.CreateInstance<GDModificationProperties>(),
                TestGame.Asset<DivisionProperties>("Divisions"), prestige, TestGame.Asset<LoadingProperties>("Loading"));
            AddLevel(c_track, TestGame.Asset<LevelPropertiesTrack>(c_track + "_Properties"), false, introCamera);
            AddLevel(c_arena, TestGame.Asset<LevelPropertiesArena>(c_arena + "_Properties"), true, introCamera);
            List<ScriptableObject> vehicle = BuildVehicle(Prefabs, out VehicleDesign);
            Vehicle = (VehicleProperties)vehicle[0];
            // The title that every player holds from the start.
            PlayerTitleDescription title = ScriptableObject.CreateInstance<PlayerTitleDescription>();
            title.name = "UnlockDescriptionTitleRookie";
            title.m_rarityType = ERarityType.Common;
            title.m_unlockedByDefault = true;
            title.m_valid = true;
            vehicle.Add(title);
            m_vehicle = vehicle.ToArray();

            // Elimination's air strike: the action that spawns its missile, a deployable.
            GameObject missile = NewPrefab("AirStrikeMissile", Prefabs);
            GDDeployable missileAsset = ScriptableObject.CreateInstance<GDDeployable>();
            SetSerializedField(missileAsset, "m_health", ScriptableObject.CreateInstance<GDHealth>());
            SetSerializedField(missile.AddComponent<GDDeployableObject>(), "m_deployableAsset", missileAsset);
            missile.AddComponent<GDVehicleAndDeployableNetworking>();
            SetSerializedField(s_airStrike, "m_deployablePrefab", missile);
            s_airStrike.OnEnable();
        }

        /// <summary>
        /// The vehicle's assets and the title every player starts with among the game assets (a
        /// launch adds them).
        /// </summary>
        public TestLevel WithVehicle()
        {
            Game.WithAssets(m_vehicle);
            return this;
        }

        /// <summary>
        /// A design layer of both levels, as its scene holds it, which the game loads for this
        /// game mode (its asset requires the layer).
        /// </summary>
        public TestLevel WithDesignLayer(GameModeProperties mode, LevelLayer layer, Action build)
        {
            DesignLayers layers = new DesignLayers(1);
            layers[0] = layer;
            SetSerializedField(mode, "m_requiredLayers", layers);
            SceneManager.RegisterScene(c_track + "_" + layer, build);
            SceneManager.RegisterScene(c_arena + "_" + layer, build);
            return this;
        }

        /// <summary>
        /// A prefab: an object under an inactive holder, so that it stays out of play while its
        /// copies are active.
        /// </summary>
        public static GameObject NewPrefab(string name, GameObject holder)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            return prefab;
        }

        /// <summary>
        /// A level's setup and properties, and its art scene: a starting grid of four spawn points a
        /// team (one grid when teams are off), as the level designer places them.
        /// </summary>
        private void AddLevel(string name, LevelProperties properties, bool teams, GameObject introCamera)
        {
            LevelSetup level = ScriptableObject.CreateInstance<LevelSetup>();
            level.name = name;
            // Its art, then a scene for each design layer, which a test may build (unbuilt, it loads empty).
            string[] scenes = new string[Enum.GetValues(typeof(LevelLayer)).Length];
            for (int layer = 0; layer < scenes.Length; ++layer)
            {
                scenes[layer] = "Levels/" + name + "_" + (layer == (int)LevelLayer.MainArt ? "Art" : ((LevelLayer)layer).ToString()) + ".unity";
            }
            SetSerializedField(level, "m_sceneReferences", scenes);
            SetSerializedField(properties.CameraProperties, "m_orbitalIntroCameraPrefab", introCamera);
            SetSerializedField(properties, "m_availableInMaster", true);
            SetSerializedField(properties, "m_availableInUi", true);
            Game.WithAssets(level, properties);
            SceneManager.RegisterScene("WS_" + name, BuildWorldScene);
            SceneManager.RegisterScene(name + "_Art", () =>
            {
                // The level's game camera, whose post-processing the players' cameras start from.
                GameObject gameCamera = new GameObject(name + "_Art_Game_Camera");
                gameCamera.AddComponent<Camera>();
                PostProcessStack postProcessing = gameCamera.AddComponent<PostProcessStack>();
                postProcessing.m_stackEnabled = true;
                postProcessing.m_globalSettings = TestGame.Asset<PostProcessStackGlobal>("GlobalPostProcess");
                // Flat ground, its top where the grid stands.
                GameObject ground = new GameObject("Ground");
                ground.transform.position = new Vector3(0f, -0.5f, 0f);
                ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);
                if (!teams)
                {
                    BuildTrack();
                }
                for (int group = 0; group < (teams ? 2 : 1); ++group)
                {
                    GameObject gridObject = new GameObject("StartingGrid" + group);
                    VehicleSpawnGroup grid = teams ? (VehicleSpawnGroup)gridObject.AddComponent<VehicleSpawnGroupTeam>() : gridObject.AddComponent<VehicleSpawnGroupRace>();
                    SetSerializedField(grid, "m_startingGrid", true);
                    if (teams)
                    {
                        SetSerializedField(grid, "m_teamAffinity", (VehicleSpawnGroupTeam.ETeamAffinity)group);
                    }
                    VehicleSpawnPoint[] points = new VehicleSpawnPoint[teams ? 6 : 12];
                    for (int i = 0; i < 4; ++i)
                    {
                        GameObject pointObject = new GameObject("Spawn" + i);
                        pointObject.transform.SetParent(gridObject.transform, false);
                        pointObject.transform.localPosition = new Vector3(i * 10f, 0f, group * 100f);
                        points[i] = pointObject.AddComponent<VehicleSpawnPoint>();
                    }
                    SetSerializedField(grid, "m_spawnPoints", points);
                }
            });
        }

        /// <summary>
        /// A level's frontend world scene, where the car select and the results stand the
        /// vehicles: the car select's place, a podium with its three places, and six places for a
        /// team.
        /// </summary>
        private static void BuildWorldScene()
        {
            UiFrontendWorldScene scene = new GameObject("WorldScene").AddComponent<UiFrontendWorldScene>();
            UiFrontendWorldScene.UiSceneObject podium = new UiFrontendWorldScene.UiSceneObject { m_id = UiFrontendWorldScene.EObjects.Podium };
            podium.m_object = NewSceneObject(typeof(UiControl), "Podium", scene, 0, 0) as UiControl;
            List<UiFrontendWorldScene.UiScenePositionList> positions = new List<UiFrontendWorldScene.UiScenePositionList>();
            foreach (UiFrontendWorldScene.EPosition id in new[] { UiFrontendWorldScene.EPosition.OneCar, UiFrontendWorldScene.EPosition.VictoryPodium, UiFrontendWorldScene.EPosition.VictoryTeam })
            {
                UiFrontendWorldScene.UiScenePositionList list = new UiFrontendWorldScene.UiScenePositionList { m_id = id };
                for (int i = 0; i < 6; ++i)
                {
                    list.m_positions.Add((UiFrontendScenePositions)NewSceneObject(typeof(UiFrontendScenePositions), id.ToString() + i, scene, 0, 0));
                }
                positions.Add(list);
            }
            SetSerializedField(scene, "m_objects", new List<UiFrontendWorldScene.UiSceneObject> { podium });
            SetSerializedField(scene, "m_positions", positions);
        }

        /// <summary>
        /// The track of the track level: a ring around c_trackCentre between an inner and an outer
        /// spline, eight lines across it, and the AI's racing line down its middle. Its start
        /// line crosses the ring at its nearest point to the starting grid, which lies behind it.
        /// </summary>
        private static void BuildTrack()
        {
            GameObject track = new GameObject("TrackSpace");
            track.transform.position = c_trackCentre;
            SplineComponent inner = Ring<SplineComponent>(track, c_trackRadius - 20f);
            SplineComponent outer = Ring<SplineComponent>(track, c_trackRadius + 20f);
            AISplineComponent racingLine = Ring<AISplineComponent>(track, c_trackRadius);
            List<TrackSpaceComponent.TrackSpaceLine> lines = new List<TrackSpaceComponent.TrackSpaceLine>();
            for (int i = 0; i < 8; ++i)
            {
                lines.Add(new TrackSpaceComponent.TrackSpaceLine(inner.GetLength() * i / 8f, outer.GetLength() * i / 8f));
            }
            TrackSpaceComponent trackSpace = track.AddComponent<TrackSpaceComponent>();
            SetSerializedField(trackSpace, "m_innerSpline", inner);
            SetSerializedField(trackSpace, "m_outerSpline", outer);
            SetSerializedField(trackSpace, "m_lineList", lines);
            SetSerializedField(trackSpace, "m_zoneList", new List<TrackSpaceZone>());
            SetSerializedField(trackSpace, "m_AISplines", new List<AISplineComponent> { racingLine });
            SetSerializedField(trackSpace, "m_respawnSpline", racingLine);
        }

        /// <summary>
        /// A closed spline, a circle of this radius about its object, run anticlockwise seen from
        /// above from its nearest point to the grid.
        /// </summary>
        private static T Ring<T>(GameObject track, float radius) where T : SplineComponent
        {
            const float kappa = 0.5519150475f;
            Vector3[] points = { new Vector3(0f, 0f, -radius), new Vector3(radius, 0f, 0f), new Vector3(0f, 0f, radius), new Vector3(-radius, 0f, 0f) };
            Vector3[] ins = new Vector3[4];
            Vector3[] outs = new Vector3[4];
            for (int i = 0; i < 4; ++i)
            {
                Vector3 along = new Vector3(-points[i].z, 0f, points[i].x) / radius;
                ins[i] = along * -kappa * radius;
                outs[i] = along * kappa * radius;
            }
            GameObject splineObject = new GameObject(typeof(T).Name + radius);
            splineObject.transform.SetParent(track.transform, false);
            T spline = splineObject.AddComponent<T>();
            CubicSpline curve = new CubicSpline(points, ins, outs, true);
            SetSerializedField(spline, "m_highPrecisionSpline", curve);
            SetSerializedField(spline, "m_fastSpline", new LinearSpline(curve, 40));
            return spline;
        }

        /// <summary>
        /// The assets of one vehicle: its properties, set-up, model, sound bank and default
        /// customisation, and the physical vehicle prefab that the resources hold.
        /// </summary>
        internal static List<ScriptableObject> BuildVehicle(GameObject prefabs, out GDVehicle gameplayAsset)
        {
            VehicleProperties buggy = ScriptableObject.CreateInstance<VehicleProperties>();
            buggy.name = "Buggy";
            SetSerializedField(buggy, "m_availableInMaster", true);
            SetSerializedField(buggy.DefaultModel, "m_referenceName", "Buggy_Model");
            VehicleSetup setup = ScriptableObject.CreateInstance<VehicleSetup>();
            SetSerializedField(setup, "m_handling", Handling());
            gameplayAsset = ScriptableObject.CreateInstance<GDVehicle>();
            SetSerializedField(gameplayAsset, "m_statusSetup", ScriptableObject.CreateInstance<GDStatusSetup>());
            SetSerializedField(gameplayAsset, "m_health", ScriptableObject.CreateInstance<GDHealth>());
            SetSerializedField(setup, "m_vehicleGameplay", gameplayAsset);
            Resources.Add("Vehicles/Buggy/Buggy_Setup", setup);
            VehicleModel model = ScriptableObject.CreateInstance<VehicleModel>();
            // A body two wide, one high and four long.
            Mesh collision = new Mesh();
            collision.vertices = new[] { new Vector3(-1f, 0f, -2f), new Vector3(1f, 1f, 2f), new Vector3(1f, 0f, -2f) };
            collision.triangles = new[] { 0, 1, 2 };
            SetSerializedField(model, "m_collisionMesh", collision);
            SetSerializedField(model, "m_prefab", NewPrefab("BuggyModel", prefabs));
            GDVehicleAudio audio = ScriptableObject.CreateInstance<GDVehicleAudio>();
            SetSerializedField(audio, "m_bankName", new Engine.Audio.BankId("Buggy"));
            SetSerializedField(model, "m_vehicleAudio", audio);
            Resources.Add("Vehicles/Buggy/Buggy_Model", model);

            GameObject physical = NewPrefab("PhysicalVehicle", prefabs);
            // Its body on the vehicles' layer, which the wheels' rays pass through, and its hit box
            // on the gameplay objects' layer, which projectiles hit (the struts stand inside it).
            physical.layer = 8;
            physical.AddComponent<Rigidbody>();
            physical.AddComponent<GDVehicleObject>();
            physical.AddComponent<GDVehicleAndDeployableNetworking>();
            physical.AddComponent<MeshCollider>();
            GameObject hitbox = NewPrefab("Hitbox", physical);
            hitbox.layer = LayerMask.NameToLayer("GameplayObjects");
            BoxCollider body = hitbox.AddComponent<BoxCollider>();
            body.size = new Vector3(2f, 1f, 4f);
            body.center = new Vector3(0f, 0.5f, 0f);
            hitbox.AddComponent<GDHitboxComponent>();
            NewPrefab("Trigger", physical).AddComponent<MeshCollider>();
            foreach (string root in new[] { "Gameplay", "Model", "FX", "UI" })
            {
                NewPrefab(root, physical);
            }
            GameObject gameplay = physical.transform.Find("Gameplay").gameObject;
            gameplay.AddComponent<GDVehicleAIComponent>();
            gameplay.AddComponent<GDModificationComponent>();
            gameplay.AddComponent<GDProgressComponent>();
            gameplay.AddComponent<GDVehiclePhysicsComponent>();
            gameplay.AddComponent<GDStatesComponent>();
            gameplay.AddComponent<GDHealthComponent>();
            gameplay.AddComponent<GDPhysicsComponent>();
            gameplay.AddComponent<GDInputEffectComponent>();
            gameplay.AddComponent<GDPostProcessScreenEffectProxyComponent>();
            gameplay.AddComponent<GDOsdAbilityIndicator>();
            Resources.Add("Vehicles/Common/PhysicalVehicle", physical);

            List<ScriptableObject> assets = new List<ScriptableObject> { buggy };
            foreach (UnlockDescription unlock in new UnlockDescription[] { ScriptableObject.CreateInstance<EmoteDescription>(), ScriptableObject.CreateInstance<KillMarkerDescription>(), ScriptableObject.CreateInstance<SkinDescription>(), ScriptableObject.CreateInstance<KillScreenDescription>() })
            {
                unlock.name = "Buggy" + unlock.GetType().Name;
                unlock.m_vehicleReference = buggy;
                unlock.m_unlockedByDefault = true;
                unlock.m_valid = true;
                unlock.m_rarityType = ERarityType.Common;
                assets.Add(unlock);
            }
            SetSerializedField(assets[3], "m_model", buggy.DefaultModel);
            return assets;
        }

        /// <summary>
        /// The buggy's handling, for racing and battle: four driven wheels on springs that hold it
        /// a little over the ground, an engine, and the simulator's gravity (the engine stand-in
        /// applies no gravity to bodies, so an extra gravity of 9.81 pulls at the earth's).
        /// </summary>
        private static VehicleHandlingAsset Handling()
        {
            VehicleHandlingAsset handling = TestGame.Asset<VehicleHandlingAsset>("BuggyHandling");
            FillDesignValues(handling);
            foreach (VehicleHandlingAsset.handlingClass group in new[] { handling.raceHandling, handling.battleHandling })
            {
                Tune(group, "FrontWheelDrive", true, "RearWheelDrive", true, "ExtraGravity", 9.81f);
            }
            foreach (VehicleHandlingAsset.gripClass grip in new[] { handling.raceGrip, handling.battleGrip })
            {
                Tune(grip, "FrontGrip", 1f, "FrontMaxGrip", 5f, "FrontMaxSlipAngle", 30f, "RearGrip", 1f, "RearMaxGrip", 5f, "RearMaxSlipAngle", 30f);
            }
            foreach (VehicleHandlingAsset.engineClass engine in new[] { handling.raceEngine, handling.battleEngine })
            {
                Tune(engine, "maxRPM", 6000f, "maxPower", 300f, "idleRPM", 1000f, "gearing", 4f, "wheelRadius", 0.4f, "efficiency", 0.8f, "wheelInertia", 1f,
                    "tractionConstant", 10f, "tractionLimit", 20f);
            }
            Tune(handling.self_righting, "PitchClampMaxAngle", 45f, "RollClampMaxAngle", 45f);
            foreach (VehicleHandlingAsset.suspensionClass2 suspension in new[] { handling.suspensionFront, handling.suspensionRear })
            {
                Tune(suspension, "AttachmentPoint", new Vector3(0.8f, 0f, suspension == handling.suspensionFront ? 1.2f : -1.2f), "StrutHeight", 0.9f, "RayCastLength", 3f,
                    "SpringRestLength", 1.5f, "SpringMaxExtension", 0.5f, "SpringStrength", 30f, "CompressionDamping", 5f, "ReboundDamping", 5f);
            }
            return handling;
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
        /// The designer's values of a handling asset as the engine loads them: a value left unset
        /// in the file is there, at zero (a graph with an empty curve).
        /// </summary>
        private static void FillDesignValues(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object value = field.GetValue(target);
                if (value == null && typeof(GVDBType).IsAssignableFrom(field.FieldType))
                {
                    value = RuntimeHelpers.GetUninitializedObject(field.FieldType);
                    if (value is GVDBType_Graph)
                    {
                        ((GVDBType_Graph)value).m_value = new AnimationCurve();
                    }
                    field.SetValue(target, value);
                }
                else if (value != null && field.FieldType.IsClass && !(value is string) && !(value is UnityEngine.Object) && !(value is GVDBType))
                {
                    FillDesignValues(value);
                }
            }
        }

        /// <summary>
        /// Boots the game past the store check until the frontend is up on its press start page,
        /// with the home page, the loading screen, the frontend's player info overlay (which the
        /// game closes when it finds the lead offline) and the assets given so far (not the
        /// vehicle's unless WithVehicle added them). The store client runs (the test's own call),
        /// its account not logged on, but with the online server. The home page's scene holds
        /// what the test adds.
        /// </summary>
        public TestLevel Start(Action<MP_Home> homePage = null)
        {
            Game.WithPage(typeof(OverlaySystem), UiLoadingGroup.ELoadGroup.Frontend, "OP_PlayerInfo", () => FillSerializedFields(new GameObject("OP_PlayerInfo").AddComponent<OP_PlayerInfo>(), 0));
            // The boot, press start and home pages, and the loading screen between the frontend
            // and a level.
            Game.WithStartPages().WithHomePage(homePage);
            WithPage<MP_Loading>(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Persistent, "MP_Loading", 0);
            Steamworks.SteamAPI.StandInClient(true, m_server != null);
            // The game manager of this run, as the state manager keeps an earlier run's states.
            Game.Start(() => GameManager.Instance() != null && GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend
                && GameStateManager.Instance().GetCurrentGameState().CurrentStatus == GameState.Status.Active);
            // A new process looks these assets up anew: the mutators when first asked, the
            // modifications when their class first initialises.
            SetStaticField(typeof(DAOLevelLoading), "s_mutatorGameProperty", null);
            typeof(GDModificationSetup).TypeInitializer.Invoke(null, null);
            m_started = true;
            return this;
        }

        /// <summary>
        /// The online services server on this machine, with these parts of its configuration: it
        /// confirms ownership (the test's own call), and the store client's account is logged on
        /// when the run starts.
        /// </summary>
        public TestLevel WithOnlineServer(params XElement[] configuration)
        {
            m_server = new OnlineServer.OnlineServiceServer();
            Game.WithOnlineServer(m_server, configuration);
            return this;
        }

        /// <summary>
        /// From the frontend (booted if it isn't yet; for a hosted game, not yet), the lead player
        /// presses start and signs in (offline, or online for a hosted game) and the local lobby's
        /// choice is launched: the mode, teams, the level of the kind they need, and NPCs filling
        /// the lobby's seats up to the number of players. The game loads the level and spawns the
        /// vehicles through its own states, until the level is on.
        /// </summary>
        public TestLevel Launch(EGameMode mode, bool teams, int players, bool hosted = false)
        {
            if (!m_started)
            {
                WithVehicle();
            }
            GameModeSpecificProperties modes = Game.Get<GameModeSpecificProperties>();
            SetSerializedField(modes.EliminationProperties.AirStrike, "m_spawnMissileAction", s_airStrike);
            // The states of carrying the bomb and the flag, which the AI asks a vehicle about.
            SetSerializedField(modes.BombDeliveryProperties, "m_carryingBombState", TestGame.Asset<GDState>("CarryingBomb"));
            SetSerializedField(modes.CaptureTheFlagProperties, "m_carryingFlagState", TestGame.Asset<GDState>("CarryingFlag"));
            if (hosted)
            {
                // A hosted game needs the lead signed in online (offline, its party ends a
                // networked game).
                WithOnlineServer();
            }
            if (!m_started)
            {
                Start();
            }
            if (hosted)
            {
                // Signed in online, to the home page.
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId && EngineUiModule.Instance().IsUIFadeFullyOff());
                TestGame.Press(KeyCode.Return);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Home.c_pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
            }
            else
            {
                // The lead presses start and goes on offline, to the home page.
                TestGame.PressStartOffline();
            }
            LevelLoadingContext context = LevelLoadingContext.Instance();
            context.StartSkirmishLobby();
            context.LobbyType = ELobbyType.Local;
            context.GameMode = mode;
            context.TeamsEnabled = teams;
            context.CarSelection = ECarSelection.Random;
            context.LevelIsRandom = false;
            context.LevelName = teams ? c_arena : c_track;
            context.BackFillWithAIForTotalNumPlayers(players);
            context.SetPropertiesBasedOnLevelType(teams ? ELevelType.Arena : ELevelType.Track);
            context.LaunchLocalContext();
            if (hosted)
            {
                // The game is hosted for other machines to join as it leaves its loading, when it
                // has loaded the level and no one has joined that it should wait for, as the
                // network page hosts (whose lobby pages hold no team deathmatch in an arena, and
                // seat twelve).
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateLoadingLevel && GameStateLoadingLevel.Instance().GetUpdateState() == "Fading");
                PersonaManager.Instance().GameLobby.OpenLobby();
                Multiplayer.MMNetworkManager.StartMMGameServer(teams ? ELevelType.Arena : ELevelType.Track, false);
            }
            RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateLevel);
            return this;
        }

        /// <summary>
        /// An in-game page (menu or overlay system), as its scene holds it: what its inspector
        /// sets is there, each a plain object of its own, with lists of this many rows.
        /// </summary>
        public TestLevel WithInGamePage<T>(Type system, string scene, int rows, Action<T> build = null) where T : UiPage
        {
            return WithPage(system, UiLoadingGroup.ELoadGroup.InGame, scene, rows, build);
        }

        /// <summary>
        /// The game page and the pause menu, as their scenes hold them, both taking the players'
        /// input: the pause menu's buttons (laid out top down in their order) run its methods
        /// on the pad's A, the restart through its dialogue, whose first option restarts; the
        /// pad's B goes back to the game; the popup system holds the quit dialogue, whose first
        /// option quits.
        /// </summary>
        public TestLevel WithPauseMenu()
        {
            Game.WithDialoguePopup();
            return WithInGamePage<MP_Game>(typeof(MenuSystem), "MP_Game", 0, page => page.m_hasInputEvents = true)
                .WithInGamePage<MP_Pause>(typeof(MenuSystem), "MP_Pause", 0, page =>
                {
                    page.m_hasInputEvents = true;
                    for (int i = 0; i < page.m_positionsButtons.Length; ++i)
                    {
                        page.m_positionsButtons[i].transform.localPosition = new Vector3(0f, -100f * i, 0f);
                    }
                    foreach (MP_Pause.EButton option in Enum.GetValues(typeof(MP_Pause.EButton)))
                    {
                        Animator animator = Child<Animator>(page, option.ToString());
                        UiButton button = animator.gameObject.AddComponent<UiButton>();
                        SetSerializedField(button, "m_Transition", UiSelectable.Transition.Animation);
                        page.m_objects[(int)option] = button;
                    }
                    PT_Dialogue restart = Dialogue("lng_restart");
                    restart.OnOption1Event = TestGame.ScriptFunction(restart.OnRestartGame);
                    UiAction_TriggerPopup restartPrompt = ScriptableObject.CreateInstance<UiAction_TriggerPopup>();
                    restartPrompt.Trigger = restart;
                    UiAction[] actions = { ScriptableObject.CreateInstance<UiAction_MenuBack>(), TestGame.ScriptFunction(page.OnChangeCar), TestGame.ScriptFunction(page.OnControlSettings),
                        TestGame.ScriptFunction(page.OnAudioSettings), restartPrompt, TestGame.ScriptFunction(page.OnQuit), TestGame.ScriptFunction(page.OnDebugFinishPressed),
                        TestGame.ScriptFunction(page.OnStopMusic) };
                    for (int i = 0; i < actions.Length; ++i)
                    {
                        TestGame.Map(page, page.m_objects[i].m_inputActionMappings, "A", actions[i]);
                    }
                    TestGame.Map(page, page.m_pageInputActionMappings, "B", ScriptableObject.CreateInstance<UiAction_MenuBack>());
                    PT_Dialogue quit = Dialogue("lng_quit");
                    quit.OnOption1Event = TestGame.ScriptFunction(quit.OnQuitGame);
                    SetSerializedField(PopupSystem.Instance(), "m_quitStdTrigger", quit);
                });
        }

        /// <summary>
        /// A dialogue of the small dialogue popup: yes, the first option, which the caller sets,
        /// or no, which closes it.
        /// </summary>
        private static PT_Dialogue Dialogue(string title)
        {
            PT_Dialogue dialogue = TestGame.Asset<PT_Dialogue>(title);
            dialogue.PopupId = PP_DialogueSmall.c_pageId;
            dialogue.TitleText = title;
            dialogue.Option1Text = "lng_yes";
            dialogue.Option2Text = "lng_no";
            return dialogue;
        }

        /// <summary>
        /// On the pause menu, goes down its buttons to this one and presses it (the keyboard's
        /// Return, the pad's A); a dialogue it opens is answered with its first option.
        /// </summary>
        public static void PressPauseButton(MP_Pause.EButton option)
        {
            MP_Pause pause = (MP_Pause)MenuSystem.Instance().GetCurrentPage();
            for (int i = 0; pause.CurrentSelectable != pause.m_objects[(int)option]; ++i)
            {
                Xunit.Assert.True(i < pause.m_objects.Count, "no button " + option);
                TestGame.Press(KeyCode.DownArrow);
            }
            TestGame.Press(KeyCode.Return);
            if (option == MP_Pause.EButton.Restart || option == MP_Pause.EButton.Quit)
            {
                RunUntil(() => PopupSystem.Instance().IsPopupOpen() && PopupSystem.Instance().Get().State == UiPage.EState.eState_On);
                TestGame.Press(KeyCode.Return);
            }
        }

        private TestLevel WithPage<T>(Type system, UiLoadingGroup.ELoadGroup group, string scene, int rows, Action<T> build = null) where T : UiPage
        {
            Game.WithPage(system, group, scene, () =>
            {
                T page = new GameObject(scene).AddComponent<T>();
                Wire(page, rows, 0);
                if (build != null)
                {
                    build(page);
                }
            });
            return this;
        }

        /// <summary>
        /// Fills what a scene object's inspector sets: its serialized values, and each object,
        /// component or list of them that it refers to (itself or through its serialized
        /// classes), made under it and filled the same way.
        /// </summary>
        private static void Wire(Component owner, int rows, int depth)
        {
            FillSerializedFields(owner, 0);
            Wire(owner, owner, rows, depth);
        }

        private static void Wire(object target, Component owner, int rows, int depth)
        {
            // The game's own scripts and classes; the engine's components keep what they are given.
            for (Type type = target.GetType(); type.Assembly == typeof(GameStateLevel).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    object value = field.GetValue(target);
                    Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : ElementType(field.FieldType);
                    if (element != null)
                    {
                        if (SceneObject(element))
                        {
                            Array array = field.FieldType.IsArray ? (Array)value : (Array)value.GetType().GetProperty("Array").GetValue(value);
                            if (array.Length == 0 && rows > 0)
                            {
                                value = field.FieldType.IsArray ? Array.CreateInstance(element, rows) : Activator.CreateInstance(field.FieldType, rows);
                                field.SetValue(target, value);
                                array = field.FieldType.IsArray ? (Array)value : (Array)value.GetType().GetProperty("Array").GetValue(value);
                            }
                            for (int i = 0; i < array.Length; ++i)
                            {
                                if (array.GetValue(i) == null)
                                {
                                    array.SetValue(NewSceneObject(element, field.Name + i, owner, rows, depth), i);
                                }
                            }
                        }
                    }
                    else if (value == null && SceneObject(field.FieldType))
                    {
                        field.SetValue(target, NewSceneObject(field.FieldType, field.Name, owner, rows, depth));
                    }
                    else if (value != null && field.FieldType.IsClass && !(value is UnityEngine.Object) && value.GetType().Assembly == typeof(GameStateLevel).Assembly && depth < 3)
                    {
                        Wire(value, owner, rows, depth + 1);
                    }
                }
            }
        }

        /// <summary>
        /// An object of a page's scene under this one, with what its inspector sets, filled as a
        /// page is (Wire).
        /// </summary>
        public static T Wired<T>(Component parent, string name) where T : Component
        {
            return (T)NewSceneObject(typeof(T), name, parent, 0, 1);
        }

        /// <summary>
        /// An object of a page's scene under this one, with its serialized values and the
        /// references that the test sets.
        /// </summary>
        public static T Child<T>(Component parent, string name) where T : Component
        {
            return (T)NewSceneObject(typeof(T), name, parent, 0, 3);
        }

        private static bool SceneObject(Type type)
        {
            return type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract);
        }

        /// <summary>The element type of an engine list (an extended or fixed array), or null.</summary>
        private static Type ElementType(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(ExtendedArray<>) || type.GetGenericTypeDefinition() == typeof(FixedArray<>)))
                {
                    return type.GetGenericArguments()[0];
                }
            }
            return null;
        }

        private static object NewSceneObject(Type type, string name, Component owner, int rows, int depth)
        {
            // An object of a page's scene is laid out on its canvas.
            GameObject child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (type == typeof(UiCanvas))
            {
                // A canvas of the page sits on the engine's canvas.
                child.AddComponent<Canvas>();
            }
            Component component = child.AddComponent(type);
            if (depth < 3)
            {
                Wire(component, rows, depth + 1);
            }
            else
            {
                FillSerializedFields(component, 0);
            }
            return component;
        }

        /// <summary>
        /// Puts a vehicle on the track's racing line, this far on from the start line and facing
        /// along it, as the physics would carry it there.
        /// </summary>
        public static void PlaceOnTrack(GDVehicleObject vehicle, float distance)
        {
            float angle = distance / c_trackRadius;
            vehicle.transform.position = c_trackCentre + new Vector3(Mathf.Sin(angle), 0f, -Mathf.Cos(angle)) * c_trackRadius;
            vehicle.transform.rotation = Quaternion.LookRotation(new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)));
        }

        public static void RunUntilLevelFlowIn(ELevelFlowState state)
        {
            RunUntil(() => LevelFlow.Instance() != null && LevelFlow.Instance().CurrentState == state);
        }

        public void Dispose()
        {
            // The level is left as the player quits it, which closes its pages and takes its
            // subsystems down.
            if (GameManager.Instance() != null && GameStateManager.Instance().GetCurrentGameState() is GameStateLevel)
            {
                LevelLoadingContext.Instance().LoadNext = false;
                GameStateManager.Instance().TriggerFromGame(GameStateManager.Error.Quit);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateUnloadingLevel);
            }
            Game.Dispose();
            Steamworks.SteamAPI.StandInClient(false, false);
            if (m_server != null)
            {
                m_server.Dispose();
            }
            m_profileFolder.Dispose();
        }
    }
}
