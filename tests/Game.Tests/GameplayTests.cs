using System;
using System.Collections.Generic;
using System.Reflection;
using Engine;
using GameDesign;
using Gameplay;
using Gameplay.Mutator;
using Gameplay.Progression;
using Player;
using Progression;
using Progression.Shared;
using Tutorials;
using UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The gameplay's own jobs (src/Gameplay, src/Player, src/Progression, src/Tutorials): a
    /// player's progression through levels, coins, unlocks and boxes, and the tutorial's stages,
    /// run on the game assets as the asset scene hands them in; and a level of each game mode
    /// played on the booted game, from the vehicles spawning on their grid to the outro.
    /// </summary>
    [Collection("Engine")]
    public class GameplayTests : IDisposable
    {
        private const int c_unlockPrice = 40;
        private const int c_duplicateValue = 5;

        private readonly ProgressionProperties m_progressionProperties;
        private readonly PlayerTitleDescription m_title;
        private readonly ProgressionSystem m_progression;

        public GameplayTests()
        {
            EngineLoop.Reset();

            // The progression asset: three levels of 100, 200 and 300 XP, a box holds one prize,
            // a common unlock costs 40 coins and is worth 5 when drawn again.
            m_progressionProperties = ScriptableObject.CreateInstance<ProgressionProperties>();
            IntArray xpRequired = new IntArray(3);
            xpRequired[0] = 100;
            xpRequired[1] = 200;
            xpRequired[2] = 300;
            SetSerializedField(m_progressionProperties, "m_xpRequiredArray", xpRequired);
            int rarityCount = Enum.GetValues(typeof(ERarityType)).Length;
            int[] prices = new int[rarityCount];
            int[] duplicateValues = new int[rarityCount];
            prices[(int)ERarityType.Common] = c_unlockPrice;
            duplicateValues[(int)ERarityType.Common] = c_duplicateValue;
            SetSerializedField(m_progressionProperties.RewardData, "m_unlockCostPerRarity", prices);
            SetSerializedField(m_progressionProperties.RewardData, "m_duplicateValuePerRarity", duplicateValues);
            m_progressionProperties.RewardData.PrizesPerBox = 1;

            m_title = ScriptableObject.CreateInstance<PlayerTitleDescription>();
            m_title.name = "UnlockDescriptionTitleChampion";
            m_title.m_rarityType = ERarityType.Common;
            m_title.m_valid = true;
            m_title.m_nameLocTag = "lng_title_champion";
            m_title.m_titleLocTag = "lng_title_champion";

            LoadGameAssets(m_progressionProperties, m_title,
                ScriptableObject.CreateInstance<AIProperties>(),
                ScriptableObject.CreateInstance<CommonVehicleProperties>());

            m_progression = new ProgressionSystem();
            m_progression.Initialise();
            new VehicleLoaderModule().Initialise();
        }

        /// <summary>
        /// A local player besides the lead, with its starting progression.
        /// </summary>
        private static Persona NewLocalPlayer()
        {
            return new Persona(new Player.PlatformID("76561190000000001"), true, -1, false);
        }

        [Fact]
        public void APadMapsItsButtonsWithTheLayoutThePlayerChoseInTheOptions()
        {
            Boot();
            LoadGameAssets(m_progressionProperties, ScriptableObject.CreateInstance<AIProperties>());
            ProgressionSystem.Instance().OnGameAssetsLoaded();
            PersonaManager personaManager = PersonaManager.Instance();
            personaManager.Clean();
            UnityPad pad = new UnityPad(0);
            Persona lead = personaManager.NewLeadPersona(PersonaManager.ConstructLocalLeadPlatformId(), pad);
            // The layout where A and B are the triggers.
            lead.GetDAO<DAOPlayerOptions>().joypadConfigurationID = 1;

            Input.Press(KeyCode.JoystickButton0);
            pad.Update();
            EngineLoop.RunFrame();

            GameplayGamePad gamePad = lead.InputCollector.GameplayGamePad;
            // Outside a level the game's pad is paused; what the player presses is still read.
            Assert.Equal(1f, gamePad.GetAxisValueIgnorePause(CommonGamePad.CommonAxes.AXIS_RIGHT_TRIGGER));
            Assert.False(gamePad.GetButtonHeldIgnorePause(CommonGamePad.CommonButtons.BUTTON_A));
        }

        [Fact]
        public void LocalPlayersSignInToTheFreeSeatsOfTheLocalLobbyAndNPCsFillTheRest()
        {
            Boot();
            LoadGameAssets(m_progressionProperties, ScriptableObject.CreateInstance<AIProperties>());
            ProgressionSystem.Instance().OnGameAssetsLoaded();
            PersonaManager personaManager = PersonaManager.Instance();
            personaManager.Clean();
            Persona lead = personaManager.NewLeadPersona(PersonaManager.ConstructLocalLeadPlatformId(), new UnityPad(0));
            LevelLoadingContext.Instance().LobbyType = Gameplay.ELobbyType.Local;
            LevelLoadingContext.Instance().StartSkirmishLobby();
            GameLobbyGroup lobby = personaManager.GameLobby;

            // As the sign-in page adds the pads that press start, and drops one that backs out.
            Persona first = lobby.AddLocalPlayer(new UnityPad(1), new Player.PlatformID(lead.PlatformID + ":101"), lobby.GetNextAvailableLobbyIndex());
            Persona second = lobby.AddLocalPlayer(new UnityPad(2), new Player.PlatformID(lead.PlatformID + ":102"), lobby.GetNextAvailableLobbyIndex());
            lobby.RemoveLobbyMember(first);
            Persona third = lobby.AddLocalPlayer(new UnityPad(3), new Player.PlatformID(lead.PlatformID + ":101"), lobby.GetNextAvailableLobbyIndex());
            LevelLoadingContext.Instance().BackFillWithAIForTotalNumPlayers(4);

            Assert.Equal(4, lobby.MemberCount);
            Assert.Equal(3, personaManager.LocalPersonaCount);
            Assert.Equal(0, lead.LobbyIndex);
            Assert.Equal(1, third.LobbyIndex);
            Assert.Equal(2, second.LobbyIndex);
            Persona npc = lobby.GetMemberByArrayIndex(3);
            Assert.True(npc.IsNPC && npc.IsLocal && !npc.IsLocalLead);
            Assert.Equal(3, npc.LobbyIndex);
            Assert.Same(lead, personaManager.LocalLeadPersona);
        }

        [Fact]
        public void AVehicleWearsASkinOnlyOnceThePlayerOwnsIt()
        {
            Boot();
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            List<ScriptableObject> assets = BuildVehicle(prefabs);
            VehicleProperties buggy = (VehicleProperties)assets[0];
            SkinDescription gold = ScriptableObject.CreateInstance<SkinDescription>();
            gold.name = "BuggyGoldSkin";
            gold.m_vehicleReference = buggy;
            gold.m_valid = true;
            gold.m_rarityType = ERarityType.Common;
            assets.Add(gold);
            assets.Add(m_progressionProperties);
            assets.Add(ScriptableObject.CreateInstance<AIProperties>());
            assets.Add(ScriptableObject.CreateInstance<CommonVehicleProperties>());
            LoadGameAssets(assets.ToArray());
            HandAssetsTo(VehicleLoaderModule.Instance(), ProgressionSystem.Instance());
            PersonaManager.Instance().Clean();
            Persona lead = PersonaManager.Instance().NewLeadPersona(PersonaManager.ConstructLocalLeadPlatformId(), null);
            DAOPlayerCustomisation customisation = lead.GetDAO<DAOPlayerCustomisation>();
            DAOPlayerUnlocks unlocks = lead.GetDAO<DAOPlayerUnlocks>();

            Assert.False(CustomisationSystem.Instance().SelectCustomisation(lead, gold, buggy));
            Assert.Equal("BuggySkinDescription", customisation.GetVehicleCustomisation(buggy, unlocks).SkinDescription.name);

            lead.GetDAO<DAOPlayerProgression>().Duplicates = c_unlockPrice;
            Assert.True(ProgressionSystem.Instance().BuyUnlock(lead, gold));
            Assert.True(CustomisationSystem.Instance().SelectCustomisation(lead, gold, buggy));
            Assert.Same(gold, customisation.GetVehicleCustomisation(buggy, unlocks).SkinDescription);
            Assert.Empty(m_errors);
        }

        [Fact]
        public void AMutatorAddedAtTheConsoleOverridesTheLobbysOwn()
        {
            Boot();
            LoadGameAssets(s_gameModes, s_mutators, s_modifications);
            SetAssetCaches();
            LevelLoadingContext context = LevelLoadingContext.Instance();
            context.GameMode = EGameMode.Race;
            context.AddMutator(MutatorType.RaceLapCount, 2f);
            context.SetProperties(EGameArchetype.Racing);
            Assert.Equal(2, context.LapLimit);

            Engine.Console.ExecuteConsoleCommand("mutators_add", new[] { "RaceLapCount", "5" });
            context.SetProperties(EGameArchetype.Racing);

            Assert.Equal(5, context.LapLimit);
        }

        [Fact]
        public void APlayerWhoseDataDiffersFromTheOthersWithTheSameVehiclesIsRemovedFromTheGame()
        {
            Boot();
            LoadGameAssets(m_progressionProperties, ScriptableObject.CreateInstance<AIProperties>());
            ProgressionSystem.Instance().OnGameAssetsLoaded();
            PersonaManager personaManager = PersonaManager.Instance();
            personaManager.Clean();
            Persona lead = personaManager.NewLeadPersona(PersonaManager.ConstructLocalLeadPlatformId(), null);
            GameLobbyGroup lobby = personaManager.GameLobby;
            lobby.ActivateLobby(null);
            List<Persona> players = new List<Persona> { lead };
            for (int i = 0; i < 3; ++i)
            {
                Persona remote = personaManager.NewRemotePersona(new Player.PlatformID("7656119000000001" + i), -1);
                lobby.AddLobbyMember(remote, false);
                players.Add(remote);
            }
            // Every player loaded the same vehicles; the last one's data of them is not the others'.
            foreach (Persona player in players)
            {
                player.GetDAO<DAOLobby>().DataChecksumHeader = 17;
                player.GetDAO<DAOLobby>().DataChecksum = player == players[3] ? 1234 : 5678;
            }

            UnreasonableBehaviourSystem.Instance().CompareHashes();

            Assert.Equal(3, lobby.MemberCount);
            for (int i = 0; i < 3; ++i)
            {
                Assert.Same(players[i], lobby.GetMemberByArrayIndex(i));
            }
        }

        //---------------------------------------------------------------
        // A level on the booted game

        /// <summary>
        /// Assets that the game keeps in a static field once it has looked them up: one instance
        /// for every level of these tests.
        /// </summary>
        private static readonly GameModeSpecificProperties s_gameModes = ScriptableObject.CreateInstance<GameModeSpecificProperties>();
        private static readonly MutatorProperties s_mutators = ScriptableObject.CreateInstance<MutatorProperties>();
        private static readonly GDModificationProperties s_modifications = ScriptableObject.CreateInstance<GDModificationProperties>();

        private const string c_levelName = "TestLevel";
        private const float c_introDuration = 0.2f;

        private bool m_booted;
        private bool m_assetCachesSet;
        private readonly List<string> m_errors = new List<string>();

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                m_errors.Add(condition);
            }
        }

        public void Dispose()
        {
            if (m_booted)
            {
                Application.logMessageReceived -= OnLog;
                // The level is left as the game leaves it, which takes its subsystems down.
                if (GameStateManager.Instance().GetCurrentGameState() is GameStateLevel)
                {
                    GameStateManager.Instance().TriggerStateChange<GameStateUnloadingLevel>();
                    RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateUnloadingLevel);
                }
                Application.Quit();
                EngineLoop.RunFrame();
                if (Multiplayer.MMNetworkManager.NetworkSessionActive)
                {
                    Multiplayer.MMNetworkManager.StopMMNetworkGameSession(true);
                }
                ForgetEarlierRun();
            }
            if (m_assetCachesSet)
            {
                GameModeSpecificProperties.s_assetReference = null;
                SetStaticField(typeof(DAOLevelLoading), "s_mutatorGameProperty", null);
                SetStaticField(typeof(GDModificationSetup), "s_properties", null);
            }
        }

        private static void RunUntilLevelFlowIn(ELevelFlowState state)
        {
            RunUntil(() => LevelFlow.Instance() != null && LevelFlow.Instance().CurrentState == state);
        }

        /// <summary>
        /// A prefab: an object under an inactive holder, so that it stays out of play while its
        /// copies are active.
        /// </summary>
        private static GameObject NewPrefab(string name, GameObject holder)
        {
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(holder.transform, false);
            return prefab;
        }

        /// <summary>
        /// The level's art scene: a starting grid of four spawn points a team (one grid when teams
        /// are off), as the level designer places them.
        /// </summary>
        private static void BuildLevelScene(bool teams)
        {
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
        }

        /// <summary>
        /// The assets of one vehicle: its properties, set-up, model, sound bank and default
        /// customisation, and the physical vehicle prefab that the resources hold.
        /// </summary>
        internal static List<ScriptableObject> BuildVehicle(GameObject prefabs)
        {
            VehicleProperties buggy = ScriptableObject.CreateInstance<VehicleProperties>();
            buggy.name = "Buggy";
            SetSerializedField(buggy, "m_availableInMaster", true);
            SetSerializedField(buggy.DefaultModel, "m_referenceName", "Buggy_Model");
            VehicleSetup setup = ScriptableObject.CreateInstance<VehicleSetup>();
            GDVehicle gameplayAsset = ScriptableObject.CreateInstance<GDVehicle>();
            SetSerializedField(gameplayAsset, "m_statusSetup", ScriptableObject.CreateInstance<GDStatusSetup>());
            SetSerializedField(setup, "m_vehicleGameplay", gameplayAsset);
            Resources.Add("Vehicles/Buggy/Buggy_Setup", setup);
            VehicleModel model = ScriptableObject.CreateInstance<VehicleModel>();
            SetSerializedField(model, "m_prefab", NewPrefab("BuggyModel", prefabs));
            GDVehicleAudio audio = ScriptableObject.CreateInstance<GDVehicleAudio>();
            SetSerializedField(audio, "m_bankName", new Engine.Audio.BankId("Buggy"));
            SetSerializedField(model, "m_vehicleAudio", audio);
            Resources.Add("Vehicles/Buggy/Buggy_Model", model);

            GameObject physical = NewPrefab("PhysicalVehicle", prefabs);
            physical.AddComponent<Rigidbody>();
            physical.AddComponent<GDVehicleObject>();
            physical.AddComponent<GDVehicleAndDeployableNetworking>();
            foreach (string root in new[] { "Gameplay", "Model", "FX", "UI" })
            {
                NewPrefab(root, physical);
            }
            GameObject gameplay = physical.transform.Find("Gameplay").gameObject;
            gameplay.AddComponent<GDVehicleAIComponent>();
            gameplay.AddComponent<GDModificationComponent>();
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
        /// The assets that the game keeps once looked up, as it would find them among the loaded
        /// game assets.
        /// </summary>
        private void SetAssetCaches()
        {
            m_assetCachesSet = true;
            GameModeSpecificProperties.s_assetReference = s_gameModes;
            SetStaticField(typeof(DAOLevelLoading), "s_mutatorGameProperty", s_mutators);
            SetStaticField(typeof(GDModificationSetup), "s_properties", s_modifications);
        }

        /// <summary>
        /// Tells these modules that the game assets are loaded, as the asset system does.
        /// </summary>
        private static void HandAssetsTo(params object[] modules)
        {
            foreach (object module in modules)
            {
                module.GetType().GetMethod("OnGameAssetsLoaded", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(module, null);
            }
        }

        /// <summary>
        /// Boots the game past the store check (the test's own call), with the systems of the ui
        /// scene.
        /// </summary>
        private void Boot()
        {
            EngineLoop.Reset();
            NetworkManager.singleton = null;
            ForgetEarlierRun();
            BootPastStoreCheck(30);
            m_booted = true;
            Application.logMessageReceived += OnLog;

            // The ui scene's systems.
            new GameObject("Overlays").AddComponent<Engine.UI.OverlaySystem>().Initialise();
            new GameObject("Menus").AddComponent<Engine.UI.MenuSystem>().Initialise();
            new GameObject("Popups").AddComponent<Engine.UI.PopupSystem>().Initialise();
        }

        /// <summary>
        /// Boots the game, hands the modules that play a level their assets, and starts a local game
        /// of this mode on a level with its starting grid: the lead player and the NPCs that fill
        /// the lobby, each with a random vehicle. The level loads, then the game goes from spawning
        /// the vehicles into the level itself.
        /// </summary>
        private void StartLocalGame(EGameMode gameMode, bool teams, int players, bool hosted = false)
        {
            Boot();

            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject entrant = NewPrefab("Entrant", prefabs);
            entrant.AddComponent<NetworkIdentity>();
            entrant.AddComponent<GDEntrantObject>();
            entrant.AddComponent<GDPlayerFlowComponent>();
            CommonVehicleProperties common = ScriptableObject.CreateInstance<CommonVehicleProperties>();
            SetSerializedField(common, "m_entrantPrefab", entrant);

            // A countdown of five lights over the intro.
            IntroSequenceProperties intro = ScriptableObject.CreateInstance<IntroSequenceProperties>();
            intro.Default.TotalDuration = c_introDuration;
            for (int light = (int)EStartSequenceLights.ReadyUp; light <= (int)EStartSequenceLights.Go; ++light)
            {
                intro.Default.LightTimes[light] = new StartSequenceTimeEntry { Time = (light - 1) * c_introDuration / 5f };
            }
            intro.Default.OnAfterDeserialize();

            LevelSetup level = ScriptableObject.CreateInstance<LevelSetup>();
            level.name = c_levelName;
            SetSerializedField(level, "m_sceneReferences", new[] { "Levels/" + c_levelName + "_Art.unity" });
            LevelProperties levelProperties = teams ? (LevelProperties)ScriptableObject.CreateInstance<LevelPropertiesArena>() : ScriptableObject.CreateInstance<LevelPropertiesTrack>();
            levelProperties.name = c_levelName + "_Properties";
            GameObject introCamera = NewPrefab("IntroCamera", prefabs);
            GameObject lens = NewPrefab("Lens", introCamera);
            lens.AddComponent<Camera>();
            lens.AddComponent<GDAnimationFX>();
            SetSerializedField(levelProperties.CameraProperties, "m_orbitalIntroCameraPrefab", introCamera);
            SceneManager.RegisterScene(c_levelName + "_Art", () => BuildLevelScene(teams));
            foreach (GameModeProperties mode in new GameModeProperties[] { s_gameModes.TeamDeathmatchProperties })
            {
                SetSerializedField(mode, "m_eventFinishedActions", new GDActionArray());
            }

            // The music after a game picks one of four tracks by the lead's place.
            Engine.Audio.AudioProperties audio = ScriptableObject.CreateInstance<Engine.Audio.AudioProperties>();
            SetSerializedField(audio.MusicProperties[(int)Engine.Audio.MusicType.PostRace], "m_soundSwitchIds", new Engine.Audio.SoundSwitchIdArray(4));
            SetSerializedField(audio, "m_restartEventDescription", new Engine.Audio.SoundEventDescription());

            List<ScriptableObject> assets = new List<ScriptableObject>
            {
                m_progressionProperties, ScriptableObject.CreateInstance<AIProperties>(), audio,
                ScriptableObject.CreateInstance<CameraProperties>(), ScriptableObject.CreateInstance<GameplaySettingsProperties>(), ScriptableObject.CreateInstance<GDSurfaceMappings>(),
                s_gameModes, s_mutators, s_modifications, common, intro, level, levelProperties
            };
            assets.AddRange(BuildVehicle(prefabs));
            LoadGameAssets(assets.ToArray());
            SetAssetCaches();
            HandAssetsTo(Engine.Audio.AudioSystem.Instance(), VehicleLoaderModule.Instance(), LevelManager.Instance(), ProgressionSystem.Instance(), LevelLoadingContext.Instance());

            // The local game as its settings pages leave it, launched.
            PersonaManager personaManager = PersonaManager.Instance();
            personaManager.Clean();
            personaManager.NewLeadPersona(PersonaManager.ConstructLocalLeadPlatformId(), GameInputModule.Instance().GetFirstValidInputProvider());
            LevelLoadingContext context = LevelLoadingContext.Instance();
            context.LobbyType = Gameplay.ELobbyType.Local;
            context.StartSkirmishLobby();
            if (hosted)
            {
                // The game is hosted for other machines to join.
                personaManager.GameLobby.OpenLobby();
                Multiplayer.MMNetworkManager.StartMMGameServer(levelProperties.LevelType, false);
                EngineLoop.RunFrame();
            }
            context.GameMode = gameMode;
            context.TeamsEnabled = teams;
            context.CarSelection = ECarSelection.Random;
            context.LevelName = c_levelName;
            context.SetPropertiesBasedOnLevelType(levelProperties.LevelType);
            context.BackFillWithAIForTotalNumPlayers(players);
            context.SetupTeams();
            context.SetupVehicleSpawnPoints();
            context.SetupVehiclesForLoading();

            // What the level's loading state does, then on to spawning the vehicles.
            GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.LevelIncludingLoading);
            LevelManager.Instance().LoadLevelFromContext();
            VehicleLoaderModule.Instance().StartLoadingVehicles();
            RunUntil(() => LevelManager.Instance().IsLevelLoaded() && VehicleLoaderModule.Instance().AreInitialVehiclesLoaded());
            GameSubsystemManager.Instance().StartNetworking();
            GameStateManager.Instance().TriggerStateChange<GameStateSpawnVehicles>();
        }

        /// <summary>
        /// The vehicle of an entrant destroyed by another's, as the game design does when its
        /// health runs out.
        /// </summary>
        private static void Destroy(GDEntrantObject victim, GDEntrantObject killer)
        {
            GDContext context = victim.Vehicle.Context;
            context.CurrentAggressor = killer.Vehicle;
            victim.Vehicle.SetStatus(GDObjectStatus.Destroyed, ref context);
        }

        [Fact]
        public void XpAwardedTakesThePlayerUpTheLevelsAndPastTheLastIntoPrestige()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();

            m_progression.Award(player, new ProgressionSystem.AwardDescription(ProgressionSystem.AwardType.XP, 650, ProgressionSystem.AwardReason.Match), true);

            Assert.Equal(1, (int)progression.Prestige);
            Assert.Equal(1, (int)progression.Level);
            Assert.Equal(50, (int)progression.XP);
            Assert.Equal(3, (int)progression.Boxes);
        }

        [Fact]
        public void BuyingAnUnlockPaysItsPriceAndGivesIt()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = 100;

            Assert.True(m_progression.BuyUnlock(player, m_title));

            Assert.Equal(100 - c_unlockPrice, (int)progression.Duplicates);
            Assert.True(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
        }

        [Fact]
        public void AnUnlockCostingMoreThanTheCoinsHeldIsNotSold()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = c_unlockPrice - 1;

            Assert.False(m_progression.BuyUnlock(player, m_title));

            Assert.Equal(c_unlockPrice - 1, (int)progression.Duplicates);
            Assert.False(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
        }

        [Fact]
        public void ABoxGivesItsPrizeAndAPrizeAlreadyOwnedAsItsValueInCoins()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Boxes = 2;

            m_progression.GenerateAndConsumeABox(player);
            Assert.True(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
            Assert.Equal(0, (int)progression.Duplicates);

            m_progression.GenerateAndConsumeABox(player);
            Assert.Equal(0, (int)progression.Boxes);
            Assert.Equal(c_duplicateValue, (int)progression.Duplicates);
        }

        private static TutorialModule StartTutorialWithLeadPlayer(bool tutorialComplete)
        {
            new Steam.SteamModule();
            PersonaManager personaManager = new PersonaManager();
            personaManager.Initialise();
            Persona lead = personaManager.NewLeadPersona(new Player.PlatformID("76561190000000002"), null);
            lead.GetDAO<DAOPlayerProgression>().TutorialComplete = tutorialComplete;

            TutorialModule tutorial = new TutorialModule();
            tutorial.Initialise();
            return tutorial;
        }

        [Fact]
        public void TheTutorialWaitsForTheLeadPlayerThenOpensWithTheRaceSetup()
        {
            TutorialModule tutorial = StartTutorialWithLeadPlayer(false);

            tutorial.Update();
            Assert.Equal(TutorialModule.ETutorialStage.PlayerInitialised, tutorial.GetCurrentTutorialStageId());
            tutorial.Update();
            tutorial.Update();
            Assert.Equal(TutorialModule.ETutorialStage.RaceSetup, tutorial.GetCurrentTutorialStageId());
        }

        [Fact]
        public void APlayerWhoFinishedTheTutorialSkipsStraightToItsEnd()
        {
            TutorialModule tutorial = StartTutorialWithLeadPlayer(true);

            tutorial.Update();
            tutorial.Update();

            Assert.Equal(TutorialModule.ETutorialStage.Complete, tutorial.GetCurrentTutorialStageId());
        }
    

        [Fact]
        public void ATeamDeathmatchSpawnsTheTeamsOnTheirGridsCountsDownIntoPlayAndEndsAtTheKillLimit()
        {
            SetSerializedField(s_gameModes.TeamDeathmatchProperties, "m_targetScore", 1);
            StartLocalGame(EGameMode.TeamDeathmatch, true, 2);

            RunUntilLevelFlowIn(ELevelFlowState.Intro);
            LevelFlow flow = LevelFlow.Instance();
            Assert.Equal(EStartSequenceLights.ReadyUp, flow.GetCountdownState());
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
            GDEntrantObject npc = EntrantSystem.Instance().GetEntrant(1);
            Assert.Equal(TeamManager.TeamID.TeamA, lead.Team.ID);
            Assert.Equal(TeamManager.TeamID.TeamB, npc.Team.ID);
            Assert.Equal(new Vector3(0f, 0f, 0f), lead.Vehicle.transform.position);
            Assert.Equal(new Vector3(0f, 0f, 100f), npc.Vehicle.transform.position);

            Destroy(npc, lead);
            RunUntilLevelFlowIn(ELevelFlowState.Outro);

            Assert.Equal(1, flow.GetTeamScore(TeamManager.TeamID.TeamA));
            Assert.Equal(0, flow.GetTeamScore(TeamManager.TeamID.TeamB));
            Assert.Equal(EPlayerFlowState.Finished, lead.PlayerFlow.CurrentState);
            Assert.Empty(m_errors);
        }

        /// <summary>
        /// Another machine of the session, connected to the host's port: it sends game subsystem
        /// messages in the game's own form and keeps the commands of those it gets.
        /// </summary>
        private static NetworkClient ConnectPeer(List<uint> received)
        {
            NetworkClient client = new NetworkClient();
            client.RegisterHandler((short)Multiplayer.MessageType.GameSubsystemMessage, netMsg =>
            {
                netMsg.reader.ReadInt32();
                received.Add(netMsg.reader.ReadPackedUInt32());
            });
            client.Configure(Multiplayer.MMNetworkManager.HostTopology);
            client.Connect("localhost", NetworkManager.singleton.networkPort);
            EngineLoop.RunFrame();
            Assert.True(client.isConnected);
            return client;
        }

        private static void SendToHost<T>(NetworkClient peer, uint command) where T : GameSubsystem
        {
            NetworkWriter writer = new NetworkWriter();
            writer.StartMessage((short)Multiplayer.MessageType.GameSubsystemMessage);
            writer.Write(GameSubsystem.GetUID<T>());
            writer.WritePackedUInt32(command);
            writer.WritePackedUInt32(0);
            writer.FinishMessage();
            peer.SendWriter(writer, Channels.DefaultReliable);
            EngineLoop.RunFrame();
        }

        [Fact]
        public void APeersRequestToRestartTheGameRestartsItOnTheHost()
        {
            StartLocalGame(EGameMode.TeamDeathmatch, true, 2, hosted: true);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            List<uint> received = new List<uint>();
            NetworkClient peer = ConnectPeer(received);

            // LevelFlowSystem's RequestRestartFlow, then its NotifyRestartFlow back to the peers.
            SendToHost<LevelFlowSystem>(peer, 0);
            EngineLoop.RunFrame();
            peer.Disconnect();

            Assert.Contains(1u, received);
            Assert.True(LevelFlow.Instance().CurrentState < ELevelFlowState.Playing);
            Assert.Empty(m_errors);
        }

        [Theory]
        [InlineData(EGameMode.TeamDeathmatch)]
        [InlineData(EGameMode.CaptureTheFlag)]
        [InlineData(EGameMode.BombDelivery)]
        [InlineData(EGameMode.Bounty)]
        public void TheTeamAheadRanksFirst(EGameMode mode)
        {
            // A kill needs the other team's vehicle; the objective modes score without one (and
            // an NPC of capture the flag would look for flags, which this level does not hold).
            StartLocalGame(mode, true, mode == EGameMode.TeamDeathmatch ? 2 : 1);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            LevelFlow flow = LevelFlow.Instance();
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;

            // The lead's team scores once: a kill, a flag or the bomb brought home, a token banked.
            switch (mode)
            {
                case EGameMode.TeamDeathmatch: Destroy(EntrantSystem.Instance().GetEntrant(1), lead); break;
                case EGameMode.CaptureTheFlag: ((LevelFlowCaptureTheFlag)flow).OnTeamScored(lead.Team.ID); break;
                case EGameMode.BombDelivery: ((LevelFlowBombDelivery)flow).OnTeamScored(lead.Team.ID); break;
                case EGameMode.Bounty: ((LevelFlowBounty)flow).OnPlayerEnteredScoreZone(lead.Team.ID, 1); break;
            }

            Assert.Equal(1, flow.GetTeamScore(lead.Team.ID));
            Assert.Equal(0, flow.GetEntrantRank(lead));
            Assert.Empty(m_errors);
        }

        [Fact]
        public void TheTeamHoldingATerritoryScoresItsPointsAndRanksFirst()
        {
            StartLocalGame(EGameMode.Territory, true, 2);
            // A territory of the level, as its scene holds it.
            GameObject zone = new GameObject("Territory");
            zone.SetActive(false);
            GDContraptionTerritory territory = zone.AddComponent<GDContraptionTerritory>();
            FillSerializedFields(territory, 0);
            zone.SetActive(true);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;

            // A scoring tick of the lead's team, worth four points.
            territory.OnTeamScored(lead.Team.ID, 4);

            LevelFlow flow = LevelFlow.Instance();
            Assert.Equal(4, flow.GetTeamScore(lead.Team.ID));
            Assert.Equal(0, flow.GetEntrantRank(lead));
            Assert.Equal(1, flow.GetEntrantRank(EntrantSystem.Instance().GetEntrant(1)));
            Assert.Empty(m_errors);
        }

        [Fact]
        public void InALocalDeathmatchWreckingOnesOwnVehicleCostsAPoint()
        {
            StartLocalGame(EGameMode.LocalDeathmatch, true, 2);
            // The level's starting grid for this mode, and the mode's settings and intro as their
            // assets hold them.
            FillSerializedFields(s_gameModes.LocalDeathmatchProperties, 0);
            GameObject grid = new GameObject("LocalDeathmatchGrid");
            grid.SetActive(false);
            VehicleSpawnGroupLocalDeathmatch group = grid.AddComponent<VehicleSpawnGroupLocalDeathmatch>();
            SetSerializedField(group, "m_startingGrid", true);
            VehicleSpawnPoint[] points = new VehicleSpawnPoint[4];
            for (int i = 0; i < points.Length; ++i)
            {
                GameObject point = new GameObject("Spawn" + i);
                point.transform.SetParent(grid.transform, false);
                point.transform.localPosition = new Vector3(i * 10f, 0f, 0f);
                points[i] = point.AddComponent<VehicleSpawnPoint>();
            }
            SetSerializedField(group, "m_spawnPoints", points);
            grid.SetActive(true);
            IntroSequencePropertiesEntry intro = GameAssetSystem.GetAsset<IntroSequenceProperties>().LocalDeathmatch;
            intro.TotalDuration = c_introDuration;
            intro.OnAfterDeserialize();
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            LevelFlow flow = LevelFlow.Instance();
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
            Destroy(EntrantSystem.Instance().GetEntrant(1), lead);
            Assert.Equal(1, flow.GetEntrantPoints(lead));

            // The lead wrecks its own vehicle.
            Destroy(lead, lead);

            Assert.Equal(0, flow.GetEntrantPoints(lead));
            Assert.Empty(m_errors);
        }

        [Fact]
        public void TheKillsIndicatorLabelsEachTeamAsTheLeadSeesIt()
        {
            SetSerializedField(s_gameModes.TeamDeathmatchProperties, "m_targetScore", 2);
            StartLocalGame(EGameMode.TeamDeathmatch, true, 2);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
            GDEntrantObject npc = EntrantSystem.Instance().GetEntrant(1);
            Destroy(npc, lead);

            // The HUD's kills indicator as its page holds it, updated as the page does each frame.
            GameObject indicatorObject = new GameObject("KillsIndicator");
            indicatorObject.SetActive(false);
            KillsIndicator indicator = indicatorObject.AddComponent<KillsIndicator>();
            indicator.m_soloComponent = new GameObject("Solo");
            indicator.m_teamComponent = new GameObject("Teams");
            indicator.m_friendlyTeamKillsText = new GameObject("Friendly").AddComponent<Engine.UI.UiText>();
            indicator.m_enemyTeamKillsText = new GameObject("Enemy").AddComponent<Engine.UI.UiText>();
            indicatorObject.SetActive(true);
            indicator._Update();

            Assert.Equal("Friendly Team (" + lead.Team.GetName() + "): 1/2", indicator.m_friendlyTeamKillsText.text);
            Assert.Equal("Enemy Team (" + npc.Team.GetName() + "): 0/2", indicator.m_enemyTeamKillsText.text);
            Assert.Empty(m_errors);
        }
    }
}
