using System.Reflection;
using Engine;
using Engine.UI;
using GameDesign;
using Gameplay;
using Gameplay.Progression;
using Tutorials;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The race tutorial in a level: launched from its dialogue for a player new to the game, its
    /// stages advancing on the player's actions, through its messages on the HUD, its first lap,
    /// the restart and the race with a weapon, to its end, where the game goes on to the battle.
    /// </summary>
    [Collection("Engine")]
    public class TutorialTests
    {
        private TutorialModeMessageControl m_message;
        private UiText m_goal;

        /// <summary>
        /// The tutorial's asset as its file holds it (its track, its arena, the buggy for the
        /// player and three AI, one lap a race, the messages that the pad's A dismisses), the
        /// buggy's gun, and the pages that show it: the play page that offers it, its dialogue,
        /// the game page and the HUD with the tutorial's indicator. The lead signs in.
        /// </summary>
        private TestLevel SignedIn()
        {
            TestLevel level = new TestLevel();
            TutorialProperties tutorial = level.Game.Get<TutorialProperties>();
            SetSerializedField(tutorial, "m_raceTrack", TestLevel.c_track);
            SetSerializedField(tutorial, "m_battleArena", TestLevel.c_arena);
            VehicleChoiceArray ai = new VehicleChoiceArray(3);
            for (int i = 0; i < 3; ++i)
            {
                ai[i] = new VehicleChoice { m_vehicleName = level.Vehicle.name };
            }
            foreach (TutorialModule.ETutorialStage stage in new[] { TutorialModule.ETutorialStage.RaceSetup, TutorialModule.ETutorialStage.BattleSetup })
            {
                SetSerializedField(tutorial.GetStageProperties(stage), "m_playerVehicleChoice", new VehicleChoice { m_vehicleName = level.Vehicle.name });
                SetSerializedField(tutorial.GetStageProperties(stage), "m_aiVehicleChoices", ai);
            }
            TutorialStagePropertiesAccelerationMessage acceleration = (TutorialStagePropertiesAccelerationMessage)tutorial.GetStageProperties(TutorialModule.ETutorialStage.AccelerationMessage);
            SetSerializedField(acceleration.IndicatorProperties, "m_targetScore", 1);
            SetSerializedField(tutorial.GetStageProperties(TutorialModule.ETutorialStage.RaceRestart), "m_lapLimit", 1);
            foreach (TutorialProperties.TutorialPromptDetails message in new[] { tutorial.GetStageProperties(TutorialModule.ETutorialStage.RaceSetup).GetPromptDetails(), acceleration.AccelerationMessageDetails,
                ((TutorialStagePropertiesFirstLapComplete)tutorial.GetStageProperties(TutorialModule.ETutorialStage.FirstLapComplete)).RestartMessageDetails,
                tutorial.GetStageProperties(TutorialModule.ETutorialStage.WeaponTutorial).GetPromptDetails(),
                ((TutorialStagePropertiesFirstRaceComplete)tutorial.GetStageProperties(TutorialModule.ETutorialStage.FirstRaceFinished)).OutroMessageDetails })
            {
                SetSerializedField(message.DismissPrompt, "m_buttonPrompt", CommonGamePad.CommonButtons.BUTTON_A);
            }
            GDVehicle.GDWeaponEntryArray weapons = new GDVehicle.GDWeaponEntryArray(1);
            weapons[0] = new GDWeaponEntry();
            SetSerializedField(weapons[0], "m_weapon", TestGame.Asset<GDWeapon>("Gun"));
            SetSerializedField(level.VehicleDesign, "m_weapons", weapons);

            PT_Dialogue dialogue = TestGame.Asset<PT_Dialogue>("TutorialDialogue");
            dialogue.PopupId = PP_DialogueSmall.c_pageId;
            dialogue.Option1Text = "lng_play_tutorial";
            dialogue.OnOption1Event = TestGame.ScriptFunction(dialogue.OnTutorialTrigger);
            level.Game.WithMenuPage<MP_Play>("MP_Play", page =>
                {
                    page.m_buttonSpecialEvent = Button<UiButtonEvent>(page, "Event");
                    page.m_buttonQuickPlay = Button<UiButtonEvent>(page, "QuickPlay");
                    page.m_buttonRankedPlay = Button<UiButtonEvent>(page, "RankedPlay");
                    page.m_buttonSkirmish = Button<UiButtonEvent>(page, "Skirmish");
                    page.m_buttonSkirmish.m_lobbyId = ELobbyType.Local;
                    TestGame.Map(page, page.m_buttonSkirmish.m_inputActionMappings, "A", TestGame.ScriptFunction(page.OnSkirmish));
                    page.m_popupTriggerTutorial = dialogue;
                })
                .WithDialoguePopup();
            level.WithVehicle()
                .WithInGamePage<MP_Game>(typeof(MenuSystem), "MP_Game", 0, page => page.m_hasInputEvents = true)
                .WithInGamePage<OP_HUD>(typeof(OverlaySystem), "OP_HUD", 0, page =>
                {
                    // The tutorial's indicator: the race's own under it, the goal panel, and the
                    // notification system of the tutorial's messages, with its message control.
                    GameModeIndicatorTutorial indicator = TestLevel.Child<GameModeIndicatorTutorial>(page, "TutorialIndicator");
                    SetSerializedField(indicator, "m_standardRaceIndicatorRoot", TestLevel.Child<GameModeIndicatorRace>(indicator, "RaceIndicator"));
                    object goal = typeof(GameModeIndicatorTutorial).GetField("m_targetIndicator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(indicator);
                    Animator goalPanel = TestLevel.Child<Animator>(indicator, "Goal");
                    m_goal = TestLevel.Child<UiText>(goalPanel, "Score");
                    m_goal.m_requiresTranslation = false;
                    SetSerializedField(goal, "m_root", goalPanel.gameObject);
                    SetSerializedField(goal, "m_animator", goalPanel);
                    SetSerializedField(goal, "m_currentTarget", m_goal);
                    TutorialModeNotificationSystem messages = TestLevel.Wired<TutorialModeNotificationSystem>(indicator, "Messages");
                    m_message = TestLevel.Wired<TutorialModeMessageControl>(messages, "Message");
                    messages.m_messageControls = new NotificationMessageControl[] { m_message };
                    messages.m_registeredEventTypes = new[] { GDEventType.GameModeMessage };
                    SetSerializedField(indicator, "m_tutorialMessages", messages);
                    page.m_gameModeIndicators[(int)EGameMode.TutorialRace] = indicator;
                })
                .Start(page =>
                {
                    page.m_buttonPlay = Button<UiButton>(page, "Play");
                    page.m_firstUISelectableForNavInput = page.m_buttonPlay;
                    TestGame.Map(page, page.m_buttonPlay.m_inputActionMappings, "A", TestGame.ScriptFunction(page.OnPlayPressed));
                });
            TestGame.PressStartOffline();
            return level;
        }

        /// <summary>A button of a page's scene, with its animator.</summary>
        private static T Button<T>(Component page, string name) where T : UiButton
        {
            T button = TestLevel.Wired<T>(page, name);
            button.gameObject.AddComponent<Animator>();
            SetSerializedField(button, "m_Transition", UiSelectable.Transition.Animation);
            return button;
        }

        private static void RunUntilStage(TutorialModule.ETutorialStage stage)
        {
            RunUntil(() => TutorialModule.Instance().GetCurrentTutorialStageId() == stage);
        }

        [Fact]
        public void TheRaceTutorialLaunchedFromItsDialogueAdvancesOnThePlayersActionsToItsEnd()
        {
            using (TestLevel level = SignedIn())
            {
                // Play, then skirmish: a player new to the game is offered the tutorial, which
                // they take.
                TestGame.Press(KeyCode.Return);
                RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_Play.c_pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
                TestGame.Press(KeyCode.Return);
                RunUntil(() => PopupSystem.Instance().IsPopupOpen() && PopupSystem.Instance().Get().State == UiPage.EState.eState_On);
                TestGame.Press(KeyCode.Return);

                // The track loads into its intro, where the welcome message waits, the game
                // paused, until the player dismisses it.
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Intro);
                Assert.Equal(EGameMode.TutorialRace, LevelLoadingContext.Instance().GameMode);
                RunUntil(() => !m_message.IsMessageFinished() && Time.timeScale == 0f);
                Assert.Equal(TutorialModule.ETutorialStage.RaceSetup, TutorialModule.Instance().GetCurrentTutorialStageId());
                TestGame.Press(KeyCode.Return);
                RunUntilStage(TutorialModule.ETutorialStage.AccelerationMessage);
                // The acceleration message holds the intro until it too is dismissed.
                RunUntil(() => !m_message.IsMessageFinished() && Time.timeScale == 0f);
                Assert.Equal(ELevelFlowState.Intro, LevelFlow.Instance().CurrentState);
                TestGame.Press(KeyCode.Return);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                RunUntil(() => m_goal.text == "0/1");

                // A lap alone, to its finish: the restart message, which the player dismisses.
                GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                Vector3 grid = lead.transform.position;
                DriveUntil(lead, TutorialModule.ETutorialStage.FirstLapComplete);
                MP_Game game = (MP_Game)MenuSystem.Instance().GetCurrentPage();
                RunUntil(() => game.m_tutorialFinishElements.Visible);
                TestGame.Press(KeyCode.Return);

                // The race again from the grid, with the AI and a weapon: the weapon's message,
                // dismissed, then the race to its finish.
                RunUntilStage(TutorialModule.ETutorialStage.WeaponTutorial);
                Assert.InRange(Vector3.Distance(grid, lead.transform.position), 0f, 0.1f);
                Assert.False(game.m_tutorialFinishElements.Visible);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);
                TutorialStageWeaponTutorial weapon = (TutorialStageWeaponTutorial)TutorialModule.Instance().GetCurrentTutorialStage();
                RunUntil(() => weapon.MessageVisible && Time.timeScale == 0f);
                TestGame.Press(KeyCode.Return);
                RunUntil(() => !weapon.MessageVisible && Time.timeScale == 1f);
                DriveUntil(lead, TutorialModule.ETutorialStage.FirstRaceFinished);
                RunUntil(() => game.m_tutorialFinishElements.Visible);

                // Its end: the outro message dismissed, the track ends and the game loads the
                // tutorial's battle in the arena.
                TestGame.Press(KeyCode.Return);
                RunUntilStage(TutorialModule.ETutorialStage.BattleSetup);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateLoadingLevel);
                Assert.Equal(EGameMode.TutorialBattle, LevelLoadingContext.Instance().GameMode);
                Assert.Equal(TestLevel.c_arena, LevelLoadingContext.Instance().LevelName);
                Assert.Empty(level.Game.Errors);
            }
        }

        /// <summary>
        /// The lead's vehicle carried round the track from where it stands, as the physics would
        /// carry it, until the tutorial is at this stage.
        /// </summary>
        private static void DriveUntil(GDVehicleObject vehicle, TutorialModule.ETutorialStage stage)
        {
            float distance = vehicle.transform.position.x - TestLevel.c_trackCentre.x;
            RunUntil(() =>
            {
                distance += 100f * Time.deltaTime;
                TestLevel.PlaceOnTrack(vehicle, distance);
                return TutorialModule.Instance().GetCurrentTutorialStageId() == stage;
            });
        }
    }
}
