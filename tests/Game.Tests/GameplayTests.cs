using System;
using System.Collections.Generic;
using Engine;
using GameDesign;
using Gameplay;
using Gameplay.Mutator;
using Gameplay.Progression;
using Player;
using Progression;
using Progression.Shared;
using Tutorials;
using UnityEngine;
using UnityEngine.Networking;
using XInputDotNetPure;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The gameplay's own jobs (src/Gameplay, src/Player, src/Progression, src/Tutorials): a
    /// player's progression through levels, coins, unlocks and boxes, and the tutorial's stages,
    /// on the booted game with the assets that its asset scene hands in; and a level of each game
    /// mode launched from its frontend, from the vehicles spawning on their grid to the outro.
    /// </summary>
    [Collection("Engine")]
    public class GameplayTests : IDisposable
    {
        private const int c_unlockPrice = 40;
        private const int c_duplicateValue = 5;

        private readonly ProgressionProperties m_progressionProperties;
        private readonly PlayerTitleDescription m_title;
        /// <summary>The run of the game of each test, with the level that it can launch.</summary>
        private readonly TestLevel m_level = new TestLevel();

        public GameplayTests()
        {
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

            m_level.Game.WithAssets(m_progressionProperties, m_title);
        }

        /// <summary>
        /// Boots the game and the lead presses start on the keyboard and goes on offline, to the
        /// home page; returns the lead, with its starting progression.
        /// </summary>
        private Persona SignIn()
        {
            m_level.Start();
            TestGame.PressStartOffline();
            return PersonaManager.Instance().LocalLeadPersona;
        }

        /// <summary>
        /// The pad in this slot (connected, the test's own call) presses a button for a frame and
        /// lets it go the next.
        /// </summary>
        internal static void PressPad(PlayerIndex pad, string button)
        {
            GamePad.StandInPad(pad, true, button);
            EngineLoop.RunFrame();
            GamePad.StandInPad(pad, true);
            EngineLoop.RunFrame();
        }

        [Fact]
        public void APadMapsItsButtonsWithTheLayoutThePlayerChoseInTheOptions()
        {
            Persona lead = SignIn();
            // The layout where A and B are the triggers, as the player's options hold it.
            lead.GetDAO<DAOPlayerOptions>().joypadConfigurationID = 1;

            // A pad, which is the lead's as every device is in single player, holds A.
            GamePad.StandInPad(PlayerIndex.One, true, "A");
            EngineLoop.RunFrame();

            GameplayGamePad gamePad = lead.InputCollector.GameplayGamePad;
            // Outside a level the game's pad is paused; what the player presses is still read.
            Assert.Equal(1f, gamePad.GetAxisValueIgnorePause(CommonGamePad.CommonAxes.AXIS_RIGHT_TRIGGER));
            Assert.False(gamePad.GetButtonHeldIgnorePause(CommonGamePad.CommonButtons.BUTTON_A));
        }

        [Fact]
        public void LocalPlayersSignInToTheFreeSeatsOfTheLocalLobbyAndNPCsFillTheRest()
        {
            m_level.Game.WithMenuPage<UI.MP_Local_Play_Sign_In>("MP_Local_Play_Sign_In");
            Persona lead = SignIn();
            // Local play's sign-in page, as the play page's skirmish opens it.
            Engine.UI.MenuSystem.Instance().Forward(UI.MP_Local_Play_Sign_In.c_pageId);
            RunUntil(() => Engine.UI.MenuSystem.Instance().GetCurrentPage().State == Engine.UI.UiPage.EState.eState_On);
            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup lobby = personaManager.GameLobby;

            // Three pads connected; the lead's keyboard, then the pads press start, and the first
            // pad backs out.
            foreach (PlayerIndex pad in new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three })
            {
                GamePad.StandInPad(pad, true);
            }
            TestGame.Press(KeyCode.Return);
            PressPad(PlayerIndex.One, "Start");
            PressPad(PlayerIndex.Two, "Start");
            Persona second = lobby.GetMemberByArrayIndex(2);
            PressPad(PlayerIndex.One, "B");
            PressPad(PlayerIndex.Three, "Start");
            Persona third = lobby.GetMemberByArrayIndex(lobby.MemberCount - 1);
            // The launch fills the local lobby's seats.
            LevelLoadingContext.Instance().BackFillWithAIForTotalNumPlayers(4);

            Assert.Equal(4, lobby.MemberCount);
            Assert.Equal(3, personaManager.LocalPersonaCount);
            Assert.Equal(0, lead.LobbyIndex);
            Assert.Equal(1, third.LobbyIndex);
            Assert.Equal(2, second.LobbyIndex);
            Assert.Equal(lead.PlatformID + ":101", third.PlatformID.ToString());
            Persona npc = lobby.GetMemberByArrayIndex(3);
            Assert.True(npc.IsNPC && npc.IsLocal && !npc.IsLocalLead);
            Assert.Equal(3, npc.LobbyIndex);
            Assert.Same(lead, personaManager.LocalLeadPersona);
        }

        [Fact]
        public void AVehicleWearsASkinOnlyOnceThePlayerOwnsIt()
        {
            VehicleProperties buggy = m_level.Vehicle;
            SkinDescription gold = ScriptableObject.CreateInstance<SkinDescription>();
            gold.name = "BuggyGoldSkin";
            gold.m_vehicleReference = buggy;
            gold.m_valid = true;
            gold.m_rarityType = ERarityType.Common;
            m_level.WithVehicle().Game.WithAssets(gold);
            Persona lead = SignIn();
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
            m_level.Start();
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
            Persona lead = SignIn();
            PersonaManager personaManager = PersonaManager.Instance();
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
        /// The game modes asset, which the tests set before a level launches.
        /// </summary>
        private static readonly GameModeSpecificProperties s_gameModes = TestGame.Asset<GameModeSpecificProperties>("GameModes");

        /// <summary>The errors and exceptions logged since the run started.</summary>
        private List<string> m_errors
        {
            get { return m_level.Game.Errors; }
        }

        public void Dispose()
        {
            m_level.Dispose();
            foreach (PlayerIndex pad in Enum.GetValues(typeof(PlayerIndex)))
            {
                GamePad.StandInPad(pad, false);
            }
        }

        private static void RunUntilLevelFlowIn(ELevelFlowState state)
        {
            TestLevel.RunUntilLevelFlowIn(state);
        }

        /// <summary>
        /// Boots the game and launches a local game of this mode from the frontend, on the level
        /// of its kind with its starting grid: the lead player and the NPCs that fill the lobby,
        /// each with a random vehicle, loaded and spawned by the game into the level.
        /// </summary>
        private void StartLocalGame(EGameMode gameMode, bool teams, int players, bool hosted = false)
        {
            m_level.Game.WithAssets(s_gameModes);
            m_level.Launch(gameMode, teams, players, hosted);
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
            Persona player = SignIn();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();

            ProgressionSystem.Instance().Award(player, new ProgressionSystem.AwardDescription(ProgressionSystem.AwardType.XP, 650, ProgressionSystem.AwardReason.Match), true);

            Assert.Equal(1, (int)progression.Prestige);
            Assert.Equal(1, (int)progression.Level);
            Assert.Equal(50, (int)progression.XP);
            Assert.Equal(3, (int)progression.Boxes);
        }

        [Fact]
        public void BuyingAnUnlockPaysItsPriceAndGivesIt()
        {
            Persona player = SignIn();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = 100;

            Assert.True(ProgressionSystem.Instance().BuyUnlock(player, m_title));

            Assert.Equal(100 - c_unlockPrice, (int)progression.Duplicates);
            Assert.True(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
        }

        [Fact]
        public void AnUnlockCostingMoreThanTheCoinsHeldIsNotSold()
        {
            Persona player = SignIn();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = c_unlockPrice - 1;

            Assert.False(ProgressionSystem.Instance().BuyUnlock(player, m_title));

            Assert.Equal(c_unlockPrice - 1, (int)progression.Duplicates);
            Assert.False(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
        }

        [Fact]
        public void ABoxGivesItsPrizeAndAPrizeAlreadyOwnedAsItsValueInCoins()
        {
            Persona player = SignIn();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Boxes = 2;

            ProgressionSystem.Instance().GenerateAndConsumeABox(player);
            Assert.True(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
            Assert.Equal(0, (int)progression.Duplicates);

            ProgressionSystem.Instance().GenerateAndConsumeABox(player);
            Assert.Equal(0, (int)progression.Boxes);
            Assert.Equal(c_duplicateValue, (int)progression.Duplicates);
        }

        [Fact]
        public void TheTutorialWaitsForTheLeadPlayerThenOpensWithTheRaceSetup()
        {
            m_level.Start();
            // At the title screen no one leads yet: the tutorial waits.
            RunUntil(() => Engine.UI.MenuSystem.Instance().GetCurrentPageId() == UI.MP_PressStart.c_pageId);
            Assert.Equal(TutorialModule.ETutorialStage.Initialising, TutorialModule.Instance().GetCurrentTutorialStageId());

            TestGame.PressStartOffline();

            Assert.Equal(TutorialModule.ETutorialStage.RaceSetup, TutorialModule.Instance().GetCurrentTutorialStageId());
        }

        [Fact]
        public void APlayerWhoFinishedTheTutorialSkipsStraightToItsEnd()
        {
            // An earlier run, whose player finished the tutorial, their progress saved.
            Persona earlier = SignIn();
            earlier.GetDAO<DAOPlayerProgression>().TutorialComplete = true;
            earlier.TriggerCloudSave();
            m_level.Game.Dispose();

            // The next run, which loads the saves of the same profile folder.
            using (TestLevel next = new TestLevel())
            {
                next.Start();
                TestGame.PressStartOffline();

                Assert.Equal(TutorialModule.ETutorialStage.Complete, TutorialModule.Instance().GetCurrentTutorialStageId());
                Assert.Empty(next.Game.Errors);
            }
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

        /// <summary>The level's layer for capture the flag: one flag a team, standing in its base.</summary>
        private void WithFlagBases()
        {
            m_level.WithDesignLayer(s_gameModes.CaptureTheFlagProperties, Engine.LevelLayer.CaptureTheFlag, () =>
            {
                foreach (TeamManager.TeamID team in new[] { TeamManager.TeamID.TeamA, TeamManager.TeamID.TeamB })
                {
                    GameObject flagObject = new GameObject("Flag" + team);
                    flagObject.SetActive(false);
                    flagObject.transform.SetParent(new GameObject("FlagBase" + team).transform, false);
                    GDContraptionObjectiveFlag flag = flagObject.AddComponent<GDContraptionObjectiveFlag>();
                    FillSerializedFields(flag, 0);
                    SetSerializedField(flag, "m_teamId", team);
                    SetSerializedField(flag, "m_enemyModel", TestLevel.NewPrefab("EnemyModel", flagObject));
                    SetSerializedField(flag, "m_friendlyModel", TestLevel.NewPrefab("FriendlyModel", flagObject));
                    flagObject.SetActive(true);
                }
            });
        }

        [Theory]
        [InlineData(EGameMode.TeamDeathmatch)]
        [InlineData(EGameMode.CaptureTheFlag)]
        [InlineData(EGameMode.BombDelivery)]
        [InlineData(EGameMode.Bounty)]
        public void TheTeamAheadRanksFirst(EGameMode mode)
        {
            // A kill needs the other team's vehicle; the objective modes score without one. The
            // NPCs that fill the local lobby look for the flags in capture the flag: the level's
            // layer for the mode holds one a team.
            if (mode == EGameMode.CaptureTheFlag)
            {
                WithFlagBases();
            }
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
        public void AnNPCTurningToAttackInCaptureTheFlagTurnsATeammateToDefend()
        {
            // The level's layer for capture the flag holds one flag a team, in its base.
            WithFlagBases();
            StartLocalGame(EGameMode.CaptureTheFlag, true, 8);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
            List<GDVehicleObject> npcs = AI.AIManager.Instance().GetTeamMembers(lead.Team.ID, true);
            Assert.Equal(3, npcs.Count);

            // The lead's team without roles; its first NPC then turns to attack, as its game
            // design's action says.
            lead.Vehicle.VehicleAI.CTFRole = AI.AIManager.CTFRole.Neutral;
            foreach (GDVehicleObject npc in npcs)
            {
                npc.VehicleAI.CTFRole = AI.AIManager.CTFRole.Neutral;
            }
            GDActionSetCTFRole attack = ScriptableObject.CreateInstance<GDActionSetCTFRole>();
            SetSerializedField(attack, "m_roleToApply", AI.AIManager.CTFRole.Offensive);
            GDContext context = npcs[0].Context;
            attack.Execute(ref context);

            // An attacker and no defender: a teammate turns to defend.
            Assert.Equal(1, npcs.FindAll(npc => npc.VehicleAI.CTFRole == AI.AIManager.CTFRole.Defensive).Count);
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
            // The mode's settings as its asset holds them, and its starting grid in the level's
            // layer for this mode.
            FillSerializedFields(s_gameModes.LocalDeathmatchProperties, 0);
            m_level.WithDesignLayer(s_gameModes.LocalDeathmatchProperties, Engine.LevelLayer.LocalDeathmatch, () =>
            {
                VehicleSpawnGroupLocalDeathmatch group = new GameObject("LocalDeathmatchGrid").AddComponent<VehicleSpawnGroupLocalDeathmatch>();
                SetSerializedField(group, "m_startingGrid", true);
                VehicleSpawnPoint[] points = new VehicleSpawnPoint[4];
                for (int i = 0; i < points.Length; ++i)
                {
                    GameObject point = new GameObject("Spawn" + i);
                    point.transform.SetParent(group.transform, false);
                    point.transform.localPosition = new Vector3(i * 10f, 0f, 0f);
                    points[i] = point.AddComponent<VehicleSpawnPoint>();
                }
                SetSerializedField(group, "m_spawnPoints", points);
            });
            StartLocalGame(EGameMode.LocalDeathmatch, true, 2);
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
            // The HUD, whose page holds the kills indicator and updates it each frame.
            UI.KillsIndicator indicator = null;
            m_level.WithInGamePage<UI.MP_Game>(typeof(Engine.UI.MenuSystem), "MP_Game", 0)
                .WithInGamePage<UI.OP_HUD>(typeof(Engine.UI.OverlaySystem), "OP_HUD", 0, page => indicator = TestLevel.Wired<UI.KillsIndicator>(page, "KillsIndicator"));
            StartLocalGame(EGameMode.TeamDeathmatch, true, 2);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            RunUntil(() => Engine.UI.OverlaySystem.Instance().IsPageOpen(UI.OP_HUD.c_pageId));
            GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
            GDEntrantObject npc = EntrantSystem.Instance().GetEntrant(1);
            Destroy(npc, lead);
            EngineLoop.RunFrame();

            Assert.Equal("Friendly Team (" + lead.Team.GetName() + "): 1/2", indicator.m_friendlyTeamKillsText.text);
            Assert.Equal("Enemy Team (" + npc.Team.GetName() + "): 0/2", indicator.m_enemyTeamKillsText.text);
            Assert.Empty(m_errors);
        }

        [Fact]
        public void InARaceTheKillsIndicatorShowsItsSoloPanelOnALayoutWithoutATeamPanel()
        {
            // The HUD's kills indicator, on a layout that has a solo panel and no team panel.
            UI.KillsIndicator indicator = null;
            m_level.WithInGamePage<UI.MP_Game>(typeof(Engine.UI.MenuSystem), "MP_Game", 0)
                .WithInGamePage<UI.OP_HUD>(typeof(Engine.UI.OverlaySystem), "OP_HUD", 0, page =>
                {
                    indicator = TestLevel.Wired<UI.KillsIndicator>(page, "KillsIndicator");
                    indicator.m_teamComponent = null;
                });
            StartLocalGame(EGameMode.Race, false, 2);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            RunUntil(() => Engine.UI.OverlaySystem.Instance().IsPageOpen(UI.OP_HUD.c_pageId));
            EngineLoop.RunFrame();

            Assert.Equal("N/A", indicator.m_soloKillsText.text);
            Assert.Empty(m_errors);
        }

        [Fact]
        public void TheHudsAbilityIndicatorShowsNoIconForAWeaponTheVehicleGivesNoUiProperties()
        {
            // A secondary weapon, used with the pad's Y, whose slot in the vehicle's properties
            // holds no UI properties.
            GDConditionPadButton trigger = ScriptableObject.CreateInstance<GDConditionPadButton>();
            SetSerializedField(trigger, "m_button", CommonGamePad.CommonButtons.BUTTON_Y);
            GDWeapon weapon = TestGame.Asset<GDWeapon>("Boost");
            SetSerializedField(weapon, "m_activationInput", trigger);
            SetSerializedField(weapon, "m_cooldown", ScriptableObject.CreateInstance<GDCooldownStandard>());
            GDVehicle.GDWeaponEntryArray weapons = new GDVehicle.GDWeaponEntryArray(1);
            weapons[0] = new GDWeaponEntry();
            SetSerializedField(weapons[0], "m_weapon", weapon);
            SetSerializedField(weapons[0], "m_weaponType", GDWeaponType.Secondary);
            SetSerializedField(m_level.VehicleDesign, "m_weapons", weapons);
            // The HUD's abilities of the first local player, with the weapon's indicator.
            UI.UiAbilityIndicator indicator = null;
            m_level.WithInGamePage<UI.MP_Game>(typeof(Engine.UI.MenuSystem), "MP_Game", 0)
                .WithInGamePage<UI.OP_HUD>(typeof(Engine.UI.OverlaySystem), "OP_HUD", 0, page =>
                {
                    UI.GameModeIndicatorRace raceIndicator = TestLevel.Child<UI.GameModeIndicatorRace>(page, "RaceIndicator");
                    UI.UiAbilityGroupLocal abilities = TestLevel.Wired<UI.UiAbilityGroupLocal>(raceIndicator, "Player1Abilities");
                    indicator = TestLevel.Wired<UI.UiAbilityIndicator>(abilities, "Secondary");
                    SetSerializedField(indicator, "m_weaponType", GDWeaponType.Secondary);
                    ((UI.UiAbilityGroup.UiEntrantAbilities)typeof(UI.UiAbilityGroup).GetField("m_abilityIndicators", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(abilities))[(int)GDWeaponType.Secondary] = indicator;
                    SetSerializedField(raceIndicator, "m_multiplayerAbilityGroups", new UI.UiAbilityGroupLocal[] { abilities, null, null, null });
                    page.m_gameModeIndicators[(int)EGameMode.Race] = raceIndicator;
                });
            StartLocalGame(EGameMode.Race, false, 2);
            RunUntilLevelFlowIn(ELevelFlowState.Playing);
            RunUntil(() => Engine.UI.OverlaySystem.Instance().IsPageOpen(UI.OP_HUD.c_pageId));
            EngineLoop.RunFrame();

            Assert.False(indicator.AbilityIcon.gameObject.activeSelf);
            Assert.Empty(m_errors);
        }
    }
}
