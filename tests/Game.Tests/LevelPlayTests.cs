/*
 * Play local levels end to end through the engine's own frame loop, checking game states, race
 * progress and results, elimination scoring, cameras, AI steering, screen and rumble effects,
 * weapons, the HUD and the pause menu. Each test sets up designer assets by writing serialized
 * fields on ScriptableObjects, registers any pages it needs and then launches a TestLevel. It then
 * advances frames with RunUntil or EngineLoop.RunFrame and asserts on the game's singletons. The
 * private helpers at the end build weapons, equip them, make effect actions, start a race in a
 * given flow state and make untranslated texts. Weapons and pages are set up before Launch, so the
 * launched level already has them. Every test ends by asserting that the game logged no errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Engine;
using Engine.Graphics;
using Engine.UI;
using GameDesign;
using Gameplay;
using Player;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// A level played from the start: a local game launched from the frontend's lobby, through
    /// the game's loading and spawning states into play, and what play does on the way.
    /// </summary>
    [Collection("Engine")]
    public class LevelPlayTests
    {
        [Fact]
        public void ALocalGameLaunchedFromTheLobbysChoiceLoadsSpawnsTheVehiclesOnTheirGridAndPlays()
        {
            using (TestLevel level = new TestLevel())
            {
                // The handlers are attached after Start and before Launch, so they record only the
                // activations caused by the launch below.
                level.WithVehicle().Start();
                List<string> states = new List<string>();
                foreach (GameState state in new GameState[] { GameStateLoadingLevel.Instance(), GameStateSpawnVehicles.Instance(), GameStateLevel.Instance() })
                {
                    // The lambda captures the foreach variable, which in C# 5 and later is a new
                    // variable for each iteration, so each handler adds the name of its own state
                    // rather than the last one.
                    state.OnAfterFinishedActivating += () => states.Add(state.GetName());
                }

                level.Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);

                // Comparing the exact list also shows that each state finished activating once, in
                // the order loading, spawning, level.
                Assert.Equal(new[] { "GameStateLoadingLevel", "GameStateSpawnVehicles", "GameStateLevel" }, states);
                EntrantSystem entrants = EntrantSystem.Instance();
                Assert.Equal(4, entrants.GetEntrantCount());
                // The x positions are sorted before they are compared, so the test fixes the
                // grid's slots (0, 10, 20 and 30) but not which entrant stands on which slot.
                Assert.Equal(new[] { 0f, 10f, 20f, 30f }, Enumerable.Range(0, 4).Select(i => entrants.GetEntrant(i).Vehicle.transform.position.x).OrderBy(x => x));
                Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(0f, entrants.GetEntrant(i).Vehicle.transform.position.z));
                // Assert.Same checks reference identity: the lead entrant's persona must be the
                // same object PersonaManager reports as the local lead, not an equal copy.
                Assert.Same(Player.PersonaManager.Instance().LocalLeadPersona, entrants.LocalLeadEntrant.Persona);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void ARaceRunsItsLapsToTheFinishShowsTheOrderOnTheResultPagesAndReturnsToTheFrontend()
        {
            using (TestLevel level = new TestLevel())
            {
                // One lap, so the race finishes after a single circuit.
                SetSerializedField(level.Game.Get<GameModeSpecificProperties>().RaceProperties, "m_defaultLapCount", 1);
                // Assigned inside the MP_Results page's setup callback below and read after the
                // results have shown, to check its divisions.
                TableOfPlayersResultsSolo race = null;
                level.WithInGamePage<MP_Finish>(typeof(MenuSystem), "MP_Finish", 0)
                    .WithInGamePage<MP_Victory>(typeof(MenuSystem), "MP_Victory", 0, page => page.m_minDisplayTime = 1)
                    .WithInGamePage<MP_Results>(typeof(MenuSystem), "MP_Results", 4, page =>
                    {
                        // The page's quit, on the pad's B.
                        page.m_hasInputEvents = true;
                        // TestGame.Map binds the page's B input action to a script function that
                        // calls OnQuit; the escape press near the end of the test triggers it.
                        TestGame.Map(page, page.m_pageInputActionMappings, "B", TestGame.ScriptFunction(page.OnQuit));
                        // The race table's last row is without its optional level widget.
                        race = (TableOfPlayersResultsSolo)typeof(ResultsTableHelper).GetField("m_TableResultsRace", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page.m_resultsTableHelper);
                        // The race table is read through its private field on the helper by
                        // reflection, and its fourth row's level widget is cleared before the page
                        // runs.
                        race.PlayerLevels[3] = null;
                    })
                    .Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                EntrantSystem entrants = EntrantSystem.Instance();
                GDEntrantObject lead = entrants.LocalLeadEntrant;
                // The NPCs, then the lead, each at its own speed: the lead is the second fastest.
                GDEntrantObject[] field = Enumerable.Range(0, 4).Select(i => entrants.GetEntrant(i)).OrderBy(e => e == lead ? 1 : 0).ToArray();
                // speed[i] belongs to field[i]: the NPCs drive at 80, 130 and 50 and the lead at
                // 100, so only field[1] is faster than the lead.
                float[] speed = { 80f, 130f, 50f, 100f };
                // From their places on the grid, which lies before the start line.
                float[] distance = field.Select(e => e.Vehicle.transform.position.x - TestLevel.c_trackCentre.x).ToArray();
                // The expected finish order follows falling speed: field[1] at 130, the lead at
                // 100, field[0] at 80 and field[2] at 50.
                GDEntrantObject[] order = { field[1], lead, field[0], field[2] };
                // driveUntil moves every vehicle forward by its own speed and then reports whether
                // the flow has reached at least the given state and done holds. The >= comparison
                // treats the enum's order as the order of the flow's states.
                Func<ELevelFlowState, Func<bool>, bool> driveUntil = (state, done) =>
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        // With a frame's deltaTime of 0.02, the lead at 100 moves 2 along the
                        // track and field[2] at 50 moves 1.
                        distance[i] += speed[i] * Time.deltaTime;
                        TestLevel.PlaceOnTrack(field[i].Vehicle, distance[i]);
                    }
                    return LevelFlow.Instance().CurrentState >= state && done();
                };

                // Over the start line and half into the lap, behind the fastest.
                RunUntil(() => driveUntil(ELevelFlowState.Playing, () => lead.Vehicle.Progress.Lap == 1 && lead.Vehicle.Progress.LapProgress > TestLevel.c_trackRadius * Mathf.PI));
                // LapProgress beyond c_trackRadius times π is half of the circumference 2πr, so
                // the lead is halfway round lap 1. With one car ahead, RacingPosition reads 1,
                // which means positions count from 0 for the leader.
                Assert.Equal(1, lead.Vehicle.Progress.RacingPosition);
                // Driving carries on every frame while the test waits for Outro or later and the
                // finish page, so the other cars keep racing to the line.
                RunUntil(() => driveUntil(ELevelFlowState.Outro, () => MenuSystem.Instance().GetCurrentPageId() == MP_Finish.c_pageId));
                // Sorting the expected list by GetEntrantRank must leave it unchanged, which holds
                // only if the ranks rise along field[1], lead, field[0], field[2].
                Assert.Equal(order, order.OrderBy(e => LevelFlow.Instance().GetEntrantRank(e)));
                MP_Finish finish = (MP_Finish)MenuSystem.Instance().GetCurrentPage();
                // The lead finished second, so the second-place shield is shown and the
                // first-place one hidden.
                Assert.True(finish.m_secondShield.activeSelf && !finish.m_firstShield.activeSelf);

                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Victory.c_pageId);
                MP_Victory victory = (MP_Victory)MenuSystem.Instance().GetCurrentPage();
                // Only the first three pills are compared, by persona name, with the first three
                // entrants of the expected order.
                Assert.Equal(order.Take(3).Select(e => e.Persona.GetName()), victory.m_playerPills.Array.Take(3).Select(pill => pill.Persona.GetName()));
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Results.c_pageId);
                // The local table sits in a different private field of the same helper. Its rows
                // must list the entrants' platform IDs in finishing order.
                TableOfPlayersResultsSolo table = (TableOfPlayersResultsSolo)typeof(ResultsTableHelper).GetField("m_TableResultsLocal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .GetValue(((MP_Results)MenuSystem.Instance().GetCurrentPage()).m_resultsTableHelper);
                Assert.Equal(order.Select(e => e.Persona.PlatformID), table.PlayerInfos.Array.Select(info => info.GetPlatformID()));
                // A local game shows no divisions.
                Assert.All(race.PlayerDivisions.Array, division => Assert.False(division.gameObject.activeSelf));

                // The player quits the results with the keyboard's escape (the pad's B), once they
                // have faded in.
                RunUntil(() => EngineUiModule.Instance().IsUIFadeFullyOff());
                // Pressed only once the UI fade is fully off. The page's mapped B action then
                // calls OnQuit, and the game must come back to GameStateFrontend.
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void TheHudShowsTheLeadsLapAndPlaceAsTheRaceComputesThem()
        {
            using (TestLevel level = new TestLevel())
            {
                // Two laps, so once the lead has crossed the start line the lap text reads 1/2.
                SetSerializedField(level.Game.Get<GameModeSpecificProperties>().RaceProperties, "m_defaultLapCount", 2);
                LapIndicator lap = null;
                PositionIndicator position = null;
                level.WithInGamePage<MP_Game>(typeof(MenuSystem), "MP_Game", 0)
                    .WithInGamePage<OP_HUD>(typeof(OverlaySystem), "OP_HUD", 0, page =>
                    {
                        // The HUD is wired by hand. A race indicator holds the lap indicator and
                        // goes into the page's slot for the race mode, and a position indicator
                        // sits beside it. Each indicator gets an untranslated text so its string
                        // can be compared.
                        GameModeIndicatorRace raceIndicator = TestLevel.Child<GameModeIndicatorRace>(page, "RaceIndicator");
                        lap = TestLevel.Child<LapIndicator>(raceIndicator, "Lap");
                        lap.m_lapText = NumberText(lap);
                        SetSerializedField(raceIndicator, "m_lapIndicator", lap);
                        // The page's indicator array is indexed by the EGameMode value.
                        page.m_gameModeIndicators[(int)EGameMode.Race] = raceIndicator;
                        position = TestLevel.Child<PositionIndicator>(page, "Position");
                        position.m_positionText = NumberText(position);
                    })
                    .Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                // The HUD is an overlay page, open over MP_Game, which stays the current menu
                // page.
                RunUntil(() => OverlaySystem.Instance().IsPageOpen(OP_HUD.c_pageId));
                Assert.Equal(MP_Game.c_pageId, MenuSystem.Instance().GetCurrentPageId());
                GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                // The first vehicle in entrant order that is not the lead's, still waiting on the
                // grid.
                GDVehicleObject npc = Enumerable.Range(0, 4).Select(i => EntrantSystem.Instance().GetEntrant(i).Vehicle).First(vehicle => vehicle != lead);

                // The lead drives over the start line, past the NPCs waiting on the grid.
                float distance = lead.transform.position.x - TestLevel.c_trackCentre.x;
                // Each time the condition is checked, the lead moves on by 100 times
                // Time.deltaTime. The wait ends once it is past distance 50 and the HUD shows lap
                // 1 of 2 and place 1.
                RunUntil(() =>
                {
                    distance += 100f * Time.deltaTime;
                    TestLevel.PlaceOnTrack(lead, distance);
                    return distance > 50f && lap.m_lapText.text == "1/2" && position.m_positionText.text == "1";
                });
                // An NPC ahead of it.
                TestLevel.PlaceOnTrack(npc, distance + 20f);
                // Placing the NPC 20 ahead makes the lead second. The text shows 2, while
                // RacingPosition below reads 1, so the HUD shows the place counted from 1.
                RunUntil(() => position.m_positionText.text == "2");

                // Still lap 1, because the lead has gone only a little past distance 50 and has
                // not come round again.
                Assert.Equal(1, lead.Progress.Lap);
                Assert.Equal(1, lead.Progress.RacingPosition);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void EliminationGoesToItsOutroWhenOneIsLeftStandingWhoIsRankedFirst()
        {
            using (TestLevel level = new TestLevel())
            {
                // A round won is the game won.
                GameModeEliminationProperties elimination = level.Game.Get<GameModeSpecificProperties>().EliminationProperties;
                // Every target is 1, and of the four places only the first earns a point (1, 0, 0,
                // 0).
                SetSerializedField(elimination, "m_targetPointsPerEntrantCount", new List<int> { 1, 1, 1 });
                SetSerializedField(elimination, "m_fourPlayerPointsIncrements", new[] { 1, 0, 0, 0 });
                level.Launch(EGameMode.Elimination, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                LevelFlowElimination flow = (LevelFlowElimination)LevelFlow.Instance();
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;

                // After the three NPCs are wrecked, the lead is the only entrant left standing.
                WreckTheNpcs(flow, lead);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Outro);

                // Ranks count from 0, so 0 is first. The lead holds the single point from winning
                // the round, which meets its target of 1.
                Assert.Equal(0, flow.GetEntrantRank(lead));
                Assert.Equal(1, flow.GetEntrantPoints(lead));
                Assert.Same(lead, flow.GetWinningEntrant());
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void EliminationTellsTheCountdownsListenersAsItCountsDownToTheNextRound()
        {
            using (TestLevel level = new TestLevel())
            {
                // A round won leaves the game to play on, to the next round straight away.
                GameModeEliminationProperties elimination = level.Game.Get<GameModeSpecificProperties>().EliminationProperties;
                // With targets of 3 and 1 point per round won, the first round leaves the lead on
                // 1 of 3, so play must go on.
                SetSerializedField(elimination, "m_targetPointsPerEntrantCount", new List<int> { 3, 3, 3 });
                SetSerializedField(elimination, "m_fourPlayerPointsIncrements", new[] { 1, 0, 0, 0 });
                SetSerializedField(elimination, "m_roundRestartDuration", 0f);
                level.Game.WithAssets(TestGame.Asset<RecoveryProperties>("Recovery"));
                level.Launch(EGameMode.Elimination, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                LevelFlowElimination flow = (LevelFlowElimination)LevelFlow.Instance();
                int countdowns = 0;
                // The handler is attached only once play has begun, so it counts countdowns
                // entered afterwards; exactly one is expected, at the end of the first round.
                LevelFlowSystem.Instance().OnEnterCountdown += () => ++countdowns;
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;

                WreckTheNpcs(flow, lead);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.EliminationCountdown);

                Assert.Equal(1, countdowns);
                Assert.Empty(level.Game.Errors);
            }
        }

        /// <summary>The NPCs are wrecked one after the other, as their health runs out, each eliminated in turn.</summary>
        private static void WreckTheNpcs(LevelFlowElimination flow, GDEntrantObject lead)
        {
            // The NPCs are collected into a list before any is destroyed. Each iteration waits
            // until that NPC's flow is Eliminated and the elimination buffer has ended, so each
            // elimination is handled before the next NPC is destroyed.
            foreach (GDEntrantObject npc in Enumerable.Range(0, 4).Select(i => EntrantSystem.Instance().GetEntrant(i)).Where(e => e != lead).ToList())
            {
                // SetStatus takes its context by ref, so the vehicle's context is first put in a
                // local variable.
                GDContext context = npc.Vehicle.Context;
                npc.Vehicle.SetStatus(GDObjectStatus.Destroyed, ref context);
                RunUntil(() => npc.PlayerFlow.CurrentState == EPlayerFlowState.Eliminated && !flow.EliminationBufferActive);
            }
        }

        [Fact]
        public void EliminationOfMoreThanSixScoresItsFirstEliminationAndPlaysOn()
        {
            using (TestLevel level = new TestLevel())
            {
                // The points tables go up to six entrants; seven play, to the target of six.
                SetSerializedField(level.Game.Get<GameModeSpecificProperties>().EliminationProperties, "m_targetPointsPerEntrantCount", new List<int> { 3, 3, 3, 3, 3 });
                // Seven entrants, one more than the points tables cover; the test checks that
                // scoring and play still go on.
                level.Launch(EGameMode.Elimination, false, 7);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                LevelFlowElimination flow = (LevelFlowElimination)LevelFlow.Instance();
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
                GDEntrantObject npc = Enumerable.Range(0, 7).Select(i => EntrantSystem.Instance().GetEntrant(i)).First(e => e != lead);

                GDContext context = npc.Vehicle.Context;
                npc.Vehicle.SetStatus(GDObjectStatus.Destroyed, ref context);
                // Its elimination waits out the buffer, and is scored as the buffer starts again.
                RunUntil(() => npc.PlayerFlow.CurrentState == EPlayerFlowState.Eliminated && !flow.EliminationBufferActive);
                // The two waits must run in this order: first the buffer must end, then start
                // again. Otherwise the rank below would be read before the elimination is scored.
                RunUntil(() => flow.EliminationBufferActive);

                // The first one out ranks last, and the others play on.
                Assert.Equal(7, EntrantSystem.Instance().GetEntrantCount());
                // With seven entrants ranked from 0 to 6, rank 6 is last.
                Assert.Equal(6, flow.GetLocalEntrantRank(npc));
                Assert.Equal(ELevelFlowState.Playing, flow.CurrentState);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void TheGameCameraOrbitsTheLeadInTheIntroThenFollowsItsVehicle()
        {
            // RaceIn launches a local race of four and runs it to Intro, where the orbital intro
            // camera is active.
            using (TestLevel level = RaceIn(ELevelFlowState.Intro))
            {
                CameraManager cameras = CameraManager.Instance();
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;

                CameraLogic intro = cameras.GetCurrentCameraLogic(CameraID.GameCamera0);
                Assert.IsType<CameraLogicOrbitalIntro>(intro);
                // One frame lets the intro camera place itself before its position is read.
                EngineLoop.RunFrame();
                // Turned by the level's pan angle about the lead.
                float pan = LevelLoadingContext.Instance().GetLevelProperties().CameraProperties.TopDown.PanAngle;
                // The expected position is c_introLens rotated about the world's up axis by the
                // pan angle and then added to the lead's centre. For example, a pan of 90 turns an
                // offset of (0, 0, 1) into (1, 0, 0).
                Assert.Equal(lead.Vehicle.CachedCentre + Quaternion.Euler(0f, pan, 0f) * TestLevel.c_introLens, intro.Transform.Position);

                // In play, the lead's own camera, wherever its vehicle goes.
                RunUntil(() => LevelFlow.Instance().CurrentState == ELevelFlowState.Playing && cameras.GetCurrentCameraLogic(CameraID.GameCamera0) == lead.PlayerFlow.PlayerCameraLogic);
                CameraLogic follow = cameras.GetCurrentCameraLogic(CameraID.GameCamera0);
                Assert.Same(lead.Vehicle, follow.Target);
                // The follow camera's offset from the vehicle's centre is recorded before the
                // vehicle is moved, so the test can check that the camera keeps it.
                Vector3 offset = follow.Transform.Position - lead.Vehicle.CachedCentre;
                // The vehicle jumps to distance 40 along the track. After 100 frames the camera
                // must be back within 0.1 of the same offset.
                TestLevel.PlaceOnTrack(lead.Vehicle, 40f);
                for (int frame = 0; frame < 100; ++frame)
                {
                    EngineLoop.RunFrame();
                }
                Assert.True((follow.Transform.Position - lead.Vehicle.CachedCentre - offset).magnitude < 0.1f);
                // The vehicle must also still lie within the track's radius plus 1 of the track's
                // centre.
                Assert.True((lead.Vehicle.CachedCentre - TestLevel.c_trackCentre).magnitude < TestLevel.c_trackRadius + 1f);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void AnAIDriverSteersAlongTheTrackAndBacksOffItsThrottleToTurnBackOntoIt()
        {
            using (TestLevel level = RaceIn(ELevelFlowState.Playing))
            {
                GDVehicleObject npc = Enumerable.Range(0, 4).Select(i => EntrantSystem.Instance().GetEntrant(i)).First(e => e.Persona.IsNPC).Vehicle;
                VehicleAILogic driver = npc.VehicleAI.AILogic;
                // drive holds the NPC at distance 20 for ten frames, turned each frame by turn
                // degrees from the rotation PlaceOnTrack gives it. It then returns the driver's
                // steering as x and its throttle as y.
                Func<float, Vector2> drive = turn =>
                {
                    for (int frame = 0; frame < 10; ++frame)
                    {
                        TestLevel.PlaceOnTrack(npc, 20f);
                        npc.transform.rotation = npc.transform.rotation * Quaternion.Euler(0f, turn, 0f);
                        EngineLoop.RunFrame();
                    }
                    return new Vector2(driver.Steering, driver.Throttle);
                };

                // On the racing line, it steers into the track's bend on the throttle; turned off
                // the track, outwards or inwards, it steers hard back onto it and lets go of the
                // throttle.
                Vector2 along = drive(0f);
                Vector2 outwards = drive(90f);
                Vector2 inwards = drive(-90f);
                // On the line, steering must be positive and the throttle open.
                Assert.True(along.x > 0f && along.y > 0f);
                // Turned outwards, the driver answers with full steering of +1 and no throttle;
                // turned inwards, with -1, the opposite sense.
                Assert.Equal(new Vector2(1f, 0f), outwards);
                Assert.Equal(new Vector2(-1f, 0f), inwards);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void AStateShowsItsScreenEffectAndRumblesThePadWhileItLastsAndNotAfter()
        {
            using (TestLevel level = RaceIn(ELevelFlowState.Playing))
            {
                // A state of half a second that whites the screen out to 0.6 and runs the pad's
                // motors at 0.8 and 0.4 while it lasts.
                PostProcessScreenEffect whiteOut = ScriptableObject.CreateInstance<PostProcessScreenEffect>();
                // The white-out loops over a flat curve at 0.6, so it should read 0.6 on any frame
                // while the effect plays.
                SetSerializedField(whiteOut, "m_loop", true);
                SetSerializedField(whiteOut, "m_whiteOutAmplitudeCurve", AnimationCurve.Linear(0f, 0.6f, 1f, 0.6f));
                PadRumbleEffect rumble = ScriptableObject.CreateInstance<PadRumbleEffect>();
                SetSerializedField(rumble, "m_loop", true);
                SetSerializedField(rumble, "m_leftMotorAmplitude", 0.8f);
                SetSerializedField(rumble, "m_rightMotorAmplitude", 0.4f);
                // Flat curves at 1 leave each motor at its own amplitude, 0.8 and 0.4, the values
                // the assertions expect.
                SetSerializedField(rumble, "m_leftMotorCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
                SetSerializedField(rumble, "m_rightMotorCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
                GDStateTimed state = TestGame.Asset<GDStateTimed>("WhiteOutState");
                SetSerializedField(state, "m_duration", 0.5f);
                SetSerializedField(state, "m_networkMode", GDNetworkReplication.LocalOnLocalObjects);
                // The state's activate actions start both effects, and its deactivate actions stop
                // the same two effect instances.
                SetSerializedField(state, "m_onActivate", Actions(
                    Effect<GDActionPlayPostProcessScreenEffect>("m_postProcessScreenEffect", whiteOut), Effect<GDActionPlayMotionEffect>("m_padRumble", rumble)));
                SetSerializedField(state, "m_onDeactivate", Actions(
                    Effect<GDActionStopPostProcessScreenEffect>("m_postProcessScreenEffect", whiteOut), Effect<GDActionStopMotionEffect>("m_padRumble", rumble)));
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
                PostProcessStack screen = lead.PlayerFlow.PlayerPostProcessLogic.PostProcessSettings;
                // The pad player and its motor values are private, so they are read by reflection.
                // motors reads the fields again each time it is called, so it always gives the
                // current values.
                object pad = typeof(Persona).GetField("m_padRumblePlayer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lead.Persona);
                Func<Vector2> motors = () => new Vector2(
                    (float)pad.GetType().GetField("m_leftMotorValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pad),
                    (float)pad.GetType().GetField("m_rightMotorValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pad));

                // The state put on the lead's vehicle, as a pickup's action puts it.
                GDActionApplyState apply = ScriptableObject.CreateInstance<GDActionApplyState>();
                // CurrentTarget selects the context's target, which is set to the lead's own
                // vehicle below.
                SetSerializedField(apply, "m_affectedObject", GDObjectSelectorAny.CurrentTarget);
                SetSerializedField(apply, "m_state", state);
                GDContext context = lead.Vehicle.Context;
                context.CurrentTarget = lead.Vehicle;
                apply.Execute(ref context);
                // Five frames let the state and its effects take hold before the values are read.
                for (int frame = 0; frame < 5; ++frame)
                {
                    EngineLoop.RunFrame();
                }
                Assert.True(lead.Vehicle.GetGameplayComponent<GDStatesComponent>().IsStateActive(state));
                // Precision 3 compares to three decimal places.
                Assert.Equal(0.6f, screen.WhiteOut.intensity, 3);
                Assert.Equal(new Vector2(0.8f, 0.4f), motors());

                RunUntil(() => !lead.Vehicle.GetGameplayComponent<GDStatesComponent>().IsStateActive(state));
                // The state is no longer active, and one more frame lets the results of its stop
                // actions reach the screen and the pad.
                EngineLoop.RunFrame();
                Assert.Equal(0f, screen.WhiteOut.intensity);
                // Exactly zero on both motors: nothing of the rumble remains once the state has
                // ended.
                Assert.Equal(Vector2.zero, motors());
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void ARumblePlayedAgainToUpdateItsAmplitudeRunsItsFullDurationAgainAtTheNewAmplitude()
        {
            using (TestLevel level = RaceIn(ELevelFlowState.Playing))
            {
                // A rumble of one second at 0.8 and 0.4 that a new play updates, played at half
                // amplitude and again at full amplitude 0.6 seconds in.
                PadRumbleEffect rumble = ScriptableObject.CreateInstance<PadRumbleEffect>();
                SetSerializedField(rumble, "m_leftMotorAmplitude", 0.8f);
                SetSerializedField(rumble, "m_rightMotorAmplitude", 0.4f);
                SetSerializedField(rumble, "m_leftMotorCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
                SetSerializedField(rumble, "m_rightMotorCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
                // UpdateAmplitude decides what happens when this rumble is played again while it
                // is still running.
                SetSerializedField(rumble, "m_superposition", PadRumbleEffect.ESuperposition.UpdateAmplitude);
                GDActionPlayMotionEffect half = Effect<GDActionPlayMotionEffect>("m_padRumble", rumble);
                GDActionPlayMotionEffect.MotionEffectProperties options = GDActionPlayMotionEffect.MotionEffectProperties.Default;
                options.Amplitude = 0.5f;
                // Options at amplitude 0.5 scale the motors' 0.8 and 0.4 down to 0.4 and 0.2, the
                // values expected 0.6 seconds in.
                SetSerializedField(half, "m_padRumbleOptions", options);
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
                object pad = typeof(Persona).GetField("m_padRumblePlayer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lead.Persona);
                Func<Vector2> motors = () => new Vector2(
                    (float)pad.GetType().GetField("m_leftMotorValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pad),
                    (float)pad.GetType().GetField("m_rightMotorValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pad));
                GDContext context = lead.Vehicle.Context;

                half.Execute(ref context);
                // Time.time at the first play is the base for both waits below.
                float played = Time.time;
                RunUntil(() => Time.time >= played + 0.6f);
                Assert.Equal(new Vector2(0.4f, 0.2f), motors());

                // 1.2 seconds after the first play, past its end, it rumbles at full amplitude.
                Effect<GDActionPlayMotionEffect>("m_padRumble", rumble).Execute(ref context);
                // Played again at 0.6 with the default amplitude, the rumble runs a full second
                // from then. So at 1.2, past the first play's end at 1.0, it is still running, now
                // at 0.8 and 0.4.
                RunUntil(() => Time.time >= played + 1.2f);
                Assert.Equal(new Vector2(0.8f, 0.4f), motors());
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void AScreenEffectFadingInOverAnotherAddsItsOwnWhiteOutOnly()
        {
            using (TestLevel level = RaceIn(ELevelFlowState.Playing))
            {
                // Two white-outs of 0.3 each: one at once, the other fading in over ten seconds.
                PostProcessScreenEffect[] whiteOuts = new PostProcessScreenEffect[2];
                for (int i = 0; i < whiteOuts.Length; ++i)
                {
                    whiteOuts[i] = ScriptableObject.CreateInstance<PostProcessScreenEffect>();
                    SetSerializedField(whiteOuts[i], "m_loop", true);
                    SetSerializedField(whiteOuts[i], "m_whiteOutAmplitudeCurve", AnimationCurve.Linear(0f, 0.3f, 1f, 0.3f));
                }
                // Only the second effect fades in, over 10 seconds. The first, without a fade-in,
                // shows its full 0.3 within five frames.
                SetSerializedField(whiteOuts[1], "m_fadeInDuration", 10f);
                GDEntrantObject lead = EntrantSystem.Instance().LocalLeadEntrant;
                PostProcessStack screen = lead.PlayerFlow.PlayerPostProcessLogic.PostProcessSettings;
                GDContext context = lead.Vehicle.Context;

                Effect<GDActionPlayPostProcessScreenEffect>("m_postProcessScreenEffect", whiteOuts[0]).Execute(ref context);
                for (int frame = 0; frame < 5; ++frame)
                {
                    EngineLoop.RunFrame();
                }
                Assert.Equal(0.3f, screen.WhiteOut.intensity, 3);

                // A few frames into its fade, the second has added little of its own 0.3.
                Effect<GDActionPlayPostProcessScreenEffect>("m_postProcessScreenEffect", whiteOuts[1]).Execute(ref context);
                for (int frame = 0; frame < 5; ++frame)
                {
                    EngineLoop.RunFrame();
                }
                // The lower bound shows the first effect's 0.3 is kept rather than replaced, and
                // the upper bound that the second has added at most 0.05 in its first frames.
                Assert.InRange(screen.WhiteOut.intensity, 0.3f, 0.35f);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void AWeaponFiredFromTheKeyboardHitsTheVehicleAheadAndIsRefusedWhileItCoolsDown()
        {
            using (TestLevel level = new TestLevel())
            {
                // A gun fired with the pad's B (the keyboard's space): one shot, 25 damage to what
                // it hits, then a second to cool down.
                GDProjectileSystemProjectile projectiles = ScriptableObject.CreateInstance<GDProjectileSystemProjectile>();
                // The muzzle node list holds Muzzle, the same name as the child that is added to
                // the gun model below.
                StringArray muzzles = new StringArray(1);
                muzzles[0] = "Muzzle";
                SetSerializedField(projectiles, "m_muzzleNodes", muzzles);
                GDActionDealDamage damage = ScriptableObject.CreateInstance<GDActionDealDamage>();
                SetSerializedField(damage, "m_affectedObject", GDObjectSelectorAny.CurrentTarget);
                SetSerializedField(damage, "m_damage", 25f);
                // When a projectile hits a target, the damage action runs and takes 25 from the
                // context's current target.
                SetSerializedField(projectiles.ProjectileProperties, "m_onProjectileHitTarget", Actions(damage));
                // Fired with pad B, with a cooldown of 1 second.
                GDWeapon gun = Weapon("Gun", CommonGamePad.CommonButtons.BUTTON_B, 1f);
                SetSerializedField(gun, "m_projectileSystem", projectiles);
                // Its model: the projectiles' emitter, and the muzzle at the front, half a metre up.
                GameObject model = TestLevel.NewPrefab("GunModel", level.Prefabs);
                GDProjectileSystemProjectileComponent emitter = model.AddComponent<GDProjectileSystemProjectileComponent>();
                GDProjectileRenderDataArray renders = new GDProjectileRenderDataArray(1);
                renders[0] = new GDProjectileRenderData();
                // The emitter keeps its projectile data in a private field, so the render list of
                // one entry is set on it through reflection.
                SetSerializedField(typeof(GDProjectileSystemProjectileComponent).GetField("m_projectileData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(emitter), "m_projectileRenders", renders);
                GameObject muzzle = TestLevel.NewPrefab("Muzzle", model);
                muzzle.transform.localPosition = new Vector3(0f, 0.5f, 2.5f);
                muzzle.AddComponent<ModelNode>();
                // The vehicle design's weapon list is replaced by this single gun before the level
                // is launched.
                Equip(level, gun, GDWeaponType.Primary, model);

                level.Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                GDVehicleObject ahead = Enumerable.Range(0, 4).Select(i => EntrantSystem.Instance().GetEntrant(i).Vehicle).First(vehicle => vehicle != lead);
                // The lead is placed at distance 0 and the other vehicle 6 further along, ahead of
                // the muzzle, which sits 2.5 in front of the model.
                TestLevel.PlaceOnTrack(lead, 0f);
                TestLevel.PlaceOnTrack(ahead, 6f);
                GDHealthComponent health = ahead.GetGameplayComponent<GDHealthComponent>();
                GDWeaponComponent weapon = lead.GetComponentInChildren<GDWeaponComponent>();
                // One frame lets the placement settle before the target's full health is read.
                EngineLoop.RunFrame();
                float full = health.CurrentHP;

                TestGame.Press(KeyCode.Space);
                RunUntil(() => health.CurrentHP < full);
                // Exactly one hit of 25 has landed.
                Assert.Equal(full - 25f, health.CurrentHP);
                // Fired again at once, it is cooling down: no second shot.
                TestGame.Press(KeyCode.Space);
                // Straight after the second press, the weapon reports that it cannot activate
                // because it is cooling down.
                Assert.Equal(GDWeaponComponent.EActivatability.CantActivateCooldown, weapon.Activatability);
                for (int frame = 0; frame < 10; ++frame)
                {
                    EngineLoop.RunFrame();
                }
                // Ten more frames would give a second shot time to land; health still one hit down
                // shows that none was fired.
                Assert.Equal(full - 25f, health.CurrentHP);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void ADamageGivenAsAValueDoesNotFillTheMegaWeaponAtOneHit()
        {
            using (TestLevel level = new TestLevel())
            {
                // A mega weapon used with the pad's Y, charged to 20 of the 100 it needs, and the
                // physical vehicle's prefab handing a hit's callback on to its own weapons.
                GDWeapon mega = Weapon("Mega", CommonGamePad.CommonButtons.BUTTON_Y, 0f);
                // The mega cooldown replaces the standard cooldown that Weapon set up with a
                // duration of 0.
                SetSerializedField(mega, "m_cooldown", ScriptableObject.CreateInstance<GDCooldownMega>());
                Equip(level, mega, GDWeaponType.Mega, TestLevel.NewPrefab("MegaModel", level.Prefabs));
                ((GameObject)Resources.Load("Vehicles/Common/PhysicalVehicle")).transform.Find("Gameplay").gameObject.AddComponent<GDCallbackComponent>();
                level.Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                GDVehicleObject other = Enumerable.Range(0, 4).Select(i => EntrantSystem.Instance().GetEntrant(i).Vehicle).First(vehicle => vehicle != lead);
                GDHealthComponent health = other.GetGameplayComponent<GDHealthComponent>();
                float full = health.CurrentHP;

                // The lead's hit of 25, its amount given as a value, worth 10 of mega charge.
                GDActionDealDamage damage = ScriptableObject.CreateInstance<GDActionDealDamage>();
                // The amount of damage comes from a constant float value asset of 25 instead of a
                // plain number field.
                GDValueConstantFloat amount = ScriptableObject.CreateInstance<GDValueConstantFloat>();
                SetSerializedField(amount, "m_value", 25f);
                SetSerializedField(damage, "m_affectedObject", GDObjectSelectorAny.CurrentTarget);
                SetSerializedField(damage, "m_gdValueDamage", amount);
                // Adding 10 of charge to 20 makes 30, still short of 100, so the mega weapon's
                // cooldown must not be ready after the hit.
                SetSerializedField(damage, "m_megaChargeIncrease", 10f);
                GDContext context = lead.Context;
                context.CurrentTarget = other;
                // The context comes from the lead and targets the other vehicle, so the lead deals
                // the damage and gains the mega charge.
                damage.Execute(ref context);
                EngineLoop.RunFrame();

                Assert.Equal(full - 25f, health.CurrentHP);
                Assert.False(lead.GetComponentInChildren<GDWeaponComponent>().Cooldown.IsReady());
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void AnAbilityUsedFromTheKeyboardCoolsDownOnTheHudsAbilityIndicator()
        {
            using (TestLevel level = new TestLevel())
            {
                // An ability used with the pad's Y (the keyboard's left shift), that boosts the
                // vehicle for a second and then takes two to cool down.
                GDStateTimed boost = TestGame.Asset<GDStateTimed>("Boost");
                // The boost lasts 1 second, and the weapon that applies it cools down for 2
                // seconds.
                SetSerializedField(boost, "m_duration", 1f);
                SetSerializedField(boost, "m_networkMode", GDNetworkReplication.LocalOnLocalObjects);
                GDActionApplyState apply = ScriptableObject.CreateInstance<GDActionApplyState>();
                // Self applies the state to the vehicle that uses the ability.
                SetSerializedField(apply, "m_affectedObject", GDObjectSelectorAny.Self);
                SetSerializedField(apply, "m_state", boost);
                GDWeapon ability = Weapon("Boost", CommonGamePad.CommonButtons.BUTTON_Y, 2f);
                SetSerializedField(ability, "m_onActivate", Actions(apply));
                Equip(level, ability, GDWeaponType.Secondary, null);
                level.Vehicle.Weapons[(int)GDWeaponType.Secondary] = TestGame.Asset<UiWeapon>("BoostIcon");

                // The HUD's abilities of the first local player, with the ability's indicator.
                UiAbilityIndicator indicator = null;
                level.WithInGamePage<MP_Game>(typeof(MenuSystem), "MP_Game", 0)
                    .WithInGamePage<OP_HUD>(typeof(OverlaySystem), "OP_HUD", 0, page =>
                    {
                        GameModeIndicatorRace raceIndicator = TestLevel.Child<GameModeIndicatorRace>(page, "RaceIndicator");
                        UiAbilityGroupLocal abilities = TestLevel.Wired<UiAbilityGroupLocal>(raceIndicator, "Player1Abilities");
                        indicator = TestLevel.Wired<UiAbilityIndicator>(abilities, "Secondary");
                        SetSerializedField(indicator, "m_weaponType", GDWeaponType.Secondary);
                        SetSerializedField(indicator, "m_text", NumberText(indicator));
                        ((UiAbilityGroup.UiEntrantAbilities)typeof(UiAbilityGroup).GetField("m_abilityIndicators", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(abilities))[(int)GDWeaponType.Secondary] = indicator;
                        // Only the first of the four local players' ability groups is set; the
                        // others stay null.
                        SetSerializedField(raceIndicator, "m_multiplayerAbilityGroups", new UiAbilityGroupLocal[] { abilities, null, null, null });
                        page.m_gameModeIndicators[(int)EGameMode.Race] = raceIndicator;
                    })
                    .Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                RunUntil(() => OverlaySystem.Instance().IsPageOpen(OP_HUD.c_pageId));
                EngineLoop.RunFrame();
                // Before the ability is used, its indicator shows an empty text.
                Assert.Equal(string.Empty, indicator.Text.text);

                TestGame.Press(KeyCode.LeftShift);
                // The state is checked right after the press, so the boost is already active on
                // the vehicle.
                Assert.True(lead.GetGameplayComponent<GDStatesComponent>().IsStateActive(boost));
                // The seconds left, counting down until it is ready again.
                List<string> shown = new List<string> { indicator.Text.text };
                // The text is recorded only when it changes, which gives the sequence of distinct
                // texts up to the point where it goes empty again.
                RunUntil(() =>
                {
                    if (shown[shown.Count - 1] != indicator.Text.text)
                    {
                        shown.Add(indicator.Text.text);
                    }
                    return indicator.Text.text == string.Empty;
                });
                // The last three distinct texts must be 2, 1 and empty, the 2-second cooldown
                // counting down in whole seconds. Anything recorded earlier, around the press, is
                // ignored.
                Assert.Equal(new[] { "2", "1", string.Empty }, shown.Skip(shown.Count - 3));
                Assert.True(lead.GetComponentInChildren<GDWeaponComponent>().Cooldown.IsReady());
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void ThePauseMenuPausesResumesRestartsAndQuitsToTheFrontend()
        {
            using (TestLevel level = new TestLevel())
            {
                level.WithPauseMenu()
                    .Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Game.c_pageId);
                GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                // The spawn position on the grid, compared later with the position of the vehicle
                // spawned by the restart.
                Vector3 onTheGrid = lead.transform.position;

                // In the game the keyboard's escape is the pad's start, which pauses; on the pause
                // menu it is the pad's B, which goes back to the game.
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Pause.c_pageId);
                // Pausing sets the time scale to 0, and going back to the game must set it to 1
                // again.
                Assert.Equal(0f, Time.timeScale);
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Game.c_pageId);
                Assert.Equal(1f, Time.timeScale);

                // Paused again on the way round, the restart that its dialogue confirms puts the
                // lead back on the grid, playing.
                TestLevel.PlaceOnTrack(lead, 100f);
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Pause.c_pageId);
                // PressPauseButton presses the pause page's Restart button. The flow must then
                // pass through Intro again before it reaches Playing.
                TestLevel.PressPauseButton(MP_Pause.EButton.Restart);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Intro);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                // Its vehicle spawned anew.
                Assert.Equal(onTheGrid, EntrantSystem.Instance().LocalLeadEntrant.Vehicle.transform.position);
                // After the restart the game page is current again and time runs at full speed.
                Assert.Equal(MP_Game.c_pageId, MenuSystem.Instance().GetCurrentPageId());
                Assert.Equal(1f, Time.timeScale);

                // And the quit that its dialogue confirms leaves for the frontend.
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Pause.c_pageId);
                TestLevel.PressPauseButton(MP_Pause.EButton.Quit);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend);
                // Quitting from the pause menu must also leave the time scale at 1.
                Assert.Equal(1f, Time.timeScale);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void AnArenaMatchQuitToTheFrontendTakesItsPlayersCameraLogicsFromTheCameraManager()
        {
            using (TestLevel level = new TestLevel())
            {
                level.WithPauseMenu()
                    .Launch(EGameMode.TeamDeathmatch, true, 2);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Game.c_pageId);
                CameraManager cameras = CameraManager.Instance();
                // Each entrant's flow is cast to PlayerFlowArena, so the cast throws if a flow is
                // of any other type.
                PlayerFlowArena[] flows = Enumerable.Range(0, 2).Select(i => (PlayerFlowArena)EntrantSystem.Instance().GetEntrant(i).PlayerFlow.PlayerFlow).ToArray();
                // held lists every camera logic and post-process logic the manager holds at the
                // moment it is called, so the lists before and after the quit can be compared.
                Func<List<object>> held = () => Enumerable.Range(0, cameras.GetCameraLogicCount()).Select(i => (object)cameras.GetCameraLogic(i))
                    .Concat(Enumerable.Range(0, cameras.GetPostProcessLogicCount()).Select(i => (object)cameras.GetPostProcessLogic(i))).ToList();
                // During play, each player's outro post-process logic is already held by the
                // manager.
                Assert.All(flows, flow => Assert.Contains(flow.OutroPostProcessLogic, held()));

                // Each player's camera, its post-process and its outro's logics go with the match.
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Pause.c_pageId);
                TestLevel.PressPauseButton(MP_Pause.EButton.Quit);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend);
                // After the quit, none of the players' camera, post-process or outro logics may be
                // left in the manager.
                Assert.Empty(held().Intersect(flows.SelectMany(flow => new object[] { flow.PlayerCameraLogic, flow.PlayerPostProcessLogic, flow.OutroPostProcessLogic })));
                Assert.Empty(level.Game.Errors);
            }
        }

        /// <summary>A weapon used with this button of the pad, and cooling down for this long.</summary>
        private static GDWeapon Weapon(string name, CommonGamePad.CommonButtons button, float cooldownDuration)
        {
            // The trigger is a pad-button condition, and the cooldown a standard one of the given
            // length. Callers may replace the cooldown afterwards, as the mega test does.
            GDConditionPadButton trigger = ScriptableObject.CreateInstance<GDConditionPadButton>();
            SetSerializedField(trigger, "m_button", button);
            GDCooldownStandard cooldown = ScriptableObject.CreateInstance<GDCooldownStandard>();
            SetSerializedField(cooldown, "m_duration", cooldownDuration);
            GDWeapon weapon = TestGame.Asset<GDWeapon>(name);
            SetSerializedField(weapon, "m_activationInput", trigger);
            SetSerializedField(weapon, "m_cooldown", cooldown);
            return weapon;
        }

        /// <summary>The level's vehicle with this weapon, in this slot, with this model.</summary>
        private static void Equip(TestLevel level, GDWeapon weapon, GDWeaponType type, GameObject model)
        {
            // A one-entry array, so the design carries only this weapon, in the given slot. The
            // model may be null, as it is for the boost ability.
            GDVehicle.GDWeaponEntryArray weapons = new GDVehicle.GDWeaponEntryArray(1);
            weapons[0] = new GDWeaponEntry();
            SetSerializedField(weapons[0], "m_weapon", weapon);
            SetSerializedField(weapons[0], "m_weaponType", type);
            SetSerializedField(weapons[0], "m_weaponModel", model);
            SetSerializedField(level.VehicleDesign, "m_weapons", weapons);
        }

        /// <summary>An action that plays or stops this effect on the object it acts on.</summary>
        private static T Effect<T>(string field, ScriptableObject effect) where T : GDAction
        {
            // Each action acts on its Self object, and the named field receives the effect, so one
            // helper builds both play and stop actions for either kind of effect.
            T action = ScriptableObject.CreateInstance<T>();
            SetSerializedField(action, "m_onObject", GDObjectSelectorAny.Self);
            SetSerializedField(action, field, effect);
            return action;
        }

        /// <summary>A local race of four launched, run until its flow is in this state.</summary>
        private static TestLevel RaceIn(ELevelFlowState state)
        {
            // The level is returned still running and not disposed; each caller owns it and
            // disposes it in its using block.
            TestLevel level = new TestLevel().Launch(EGameMode.Race, false, 4);
            TestLevel.RunUntilLevelFlowIn(state);
            return level;
        }

        /// <summary>A text of a page that shows numbers as they are, untranslated.</summary>
        private static UiText NumberText(Component parent)
        {
            // With m_requiresTranslation off, the text keeps the strings the indicators set, which
            // the tests compare with literals such as 1/2 and 2.
            UiText text = TestLevel.Child<UiText>(parent, "Text");
            text.m_requiresTranslation = false;
            return text;
        }
    }
}
