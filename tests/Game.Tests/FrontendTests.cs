using System;
using System.Reflection;
using Engine;
using Engine.UI;
using Gameplay;
using Player;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The frontend's pages, from the start past the store check: local play set up through its
    /// pages and launched, the player's profile, titles, credits, boxes, garage and rankings.
    /// </summary>
    [Collection("Engine")]
    public class FrontendTests
    {
        /// <summary>
        /// What a page's scene holds under it: each object that the page's editor sets (a game
        /// object, or a component of the field's type) is a child object of its own, with what its
        /// own editor fields hold in turn.
        /// </summary>
        private static void BuildChildren(Component owner, int depth = 0)
        {
            for (Type type = owner.GetType(); type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    bool isObject = fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract && !typeof(Transform).IsAssignableFrom(fieldType));
                    if (!isObject || field.GetCustomAttribute<ShowInUiEditor>() == null || (UnityEngine.Object)field.GetValue(owner) != null)
                        continue;
                    if (fieldType == typeof(GameObject))
                    {
                        GameObject child = new GameObject(field.Name);
                        child.transform.SetParent(owner.transform);
                        field.SetValue(owner, child);
                        continue;
                    }
                    field.SetValue(owner, Child(fieldType, owner, field.Name, depth + 1));
                }
            }
        }

        /// <summary>
        /// A control or widget under its parent, with what its editor fields hold (a selectable
        /// control has its animator).
        /// </summary>
        private static Component Child(Type type, Component parent, string name, int depth = 0)
        {
            GameObject child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(parent.transform);
            if (typeof(UiSelectable).IsAssignableFrom(type))
                child.AddComponent<Animator>();
            Component component = child.AddComponent(type);
            FillSerializedFields(component, 0);
            if (component is UiSelectable)
                SetSerializedField(component, "m_Transition", UiSelectable.Transition.Animation);
            if (depth < 3)
                BuildChildren(component, depth);
            return component;
        }

        private static T Child<T>(Component parent, string name) where T : Component
        {
            return (T)Child(typeof(T), parent, name);
        }

        /// <summary>
        /// The page method that a control's input runs, wired as the page's scene wires it.
        /// </summary>
        private static void Wire(UiPage page, UiButton control, string input, Engine.UiCommon.SimpleCallback method)
        {
            UiAction_DynamicCallback action = ScriptableObject.CreateInstance<UiAction_DynamicCallback>();
            action.Callback = method;
            page.PageActions.Add(action);
            action.ActionId = page.PageActions.Count;
            UiInput.UiInputToActionMapping mapping = new UiInput.UiInputToActionMapping();
            mapping.m_inputTypeHashId = HashUtils.HashString(input);
            mapping.m_actionHashId = action.ActionId;
            control.m_inputActionMappings.Add(mapping);
        }

        /// <summary>
        /// A page's scene: what its editor fields hold, and its transitions, which wait for the
        /// screen fade (covered to close, clear to open); then what the test adds.
        /// </summary>
        private static Action<T> Scene<T>(Action<T> build = null) where T : MenuPage
        {
            return page =>
            {
                BuildChildren(page);
                page.m_bidirectionalTransitionDescription.FullScreenFadeOnWithClose = true;
                page.m_bidirectionalTransitionDescription.FullScreenFadeOffWithOpen = true;
                if (build != null)
                    build(page);
            };
        }

        /// <summary>
        /// The boot page and the title screen, whose scenes the game loads first.
        /// </summary>
        private static TestGame WithTitleScreen(TestGame game)
        {
            return game.WithPage(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Boot, "MP_Boot", () =>
                {
                    MP_Boot boot = new GameObject("MP_Boot").AddComponent<MP_Boot>();
                    FillSerializedFields(boot, 0);
                    BuildChildren(boot);
                })
                .WithMenuPage("MP_PressStart", Scene<MP_PressStart>());
        }

        /// <summary>
        /// Start pressed on the keyboard at the title screen, where the game makes the lead
        /// player; then this page. (The sign-in after it needs the store client, which does not
        /// run here, so the way on to the home page is the test's.)
        /// </summary>
        private static T PressStartThenOpen<T>(int pageId) where T : MenuPage
        {
            RunUntil(() => IsOpen(MP_PressStart.c_pageId));
            TestGame.Press(KeyCode.Return);
            Assert.NotNull(PersonaManager.Instance().LocalLeadPersona);
            MenuSystem.Instance().Forward(pageId);
            RunUntil(() => IsOpen(pageId));
            return (T)MenuSystem.Instance().GetCurrentPage();
        }

        /// <summary>A vehicle of the game, for local play.</summary>
        private static VehicleProperties Vehicle(string name)
        {
            VehicleProperties vehicle = TestGame.Asset<VehicleProperties>(name);
            SetSerializedField(vehicle, "m_availableInMaster", true);
            SetSerializedField(vehicle, "m_availableInSkirmishAuto", true);
            return vehicle;
        }

        /// <summary>True once this menu page is the current one and fully open.</summary>
        private static bool IsOpen(int pageId)
        {
            return MenuSystem.Instance().GetCurrentPageId() == pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On;
        }

        /// <summary>A level's setup and properties assets, listed for local play.</summary>
        private static ScriptableObject[] Level<T>(string name) where T : LevelProperties
        {
            LevelSetup level = TestGame.Asset<LevelSetup>(name);
            SetSerializedField(level, "m_sceneReferences", new[] { "Levels/" + name + ".unity" });
            T properties = TestGame.Asset<T>(name + "_Properties");
            SetSerializedField(properties, "m_availableInMaster", true);
            SetSerializedField(properties, "m_availableInUi", true);
            return new ScriptableObject[] { level, properties };
        }

        [Fact]
        public void LocalPlay_TheKeyboardSignsInChoosesAModeALevelAndAScoreLimitKeptInItsRangeThenLaunches()
        {
            SkirmishPanelTrack tracks = null;
            SkirmishPanelOptions options = null;
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                game.WithAssets(Level<LevelPropertiesLocalArena>("Docks"))
                    .WithAssets(Level<LevelPropertiesLocalArena>("Quarry"))
                    .WithAssets(Vehicle("Buggy"), Vehicle("Tank"), Vehicle("Truck"), Vehicle("Van"), TestGame.Asset<GameDesign.GDSurfaceMappings>("Surfaces"))
                    .WithMenuPage("MP_Play", Scene<MP_Play>(page =>
                    {
                        page.m_buttonQuickPlay.m_lobbyId = ELobbyType.Quick;
                        page.m_buttonRankedPlay.m_lobbyId = ELobbyType.Ranked;
                        page.m_buttonSpecialEvent.m_lobbyId = ELobbyType.Event;
                        page.m_buttonSkirmish.m_lobbyId = ELobbyType.Local;
                        Wire(page, page.m_buttonSkirmish, "A", page.OnSkirmish);
                    }))
                    .WithMenuPage("MP_Local_Play_Sign_In", Scene<MP_Local_Play_Sign_In>())
                    .WithMenuPage("MP_Local_Play_Select_Options", Scene<MP_Local_Play_Select_Options>(page =>
                    {
                        SkirmishPanelGameMode modes = Child<SkirmishPanelGameMode>(page, "Modes");
                        modes.m_buttonOption2.transform.localPosition = new Vector3(0.0f, -100.0f, 0.0f);
                        modes.m_buttonOption3.transform.localPosition = new Vector3(0.0f, -200.0f, 0.0f);
                        tracks = Child<SkirmishPanelTrack>(page, "Tracks");
                        options = Child<SkirmishPanelOptions>(page, "Options");
                        page.m_panelGameMode = modes;
                        page.m_panelLevel = tracks;
                        page.m_panelOptions = options;
                        page.m_panelLaunch = Child<SkirmishPanelLaunch>(page, "Launch");
                        foreach (UiButton mode in new[] { modes.m_buttonOption1, modes.m_buttonOption2, modes.m_buttonOption3 })
                            Wire(page, mode, "A", page.OnSelectGameMode);
                        Wire(page, tracks.m_buttonSelect, "A", page.OnSelectTrack);
                        foreach (UiToggle option in new[] { options.m_toggleOption1, options.m_toggleOption2, options.m_toggleOption3, options.m_toggleOption4 })
                            Wire(page, option, "A", page.OnSetOptions);
                    }))
                    .Start();
                PressStartThenOpen<MP_Play>(MP_Play.c_pageId);
                Persona lead = PersonaManager.Instance().LocalLeadPersona;
                // A player who has played the tutorial, as the lead's saved progression holds it.
                lead.GetDAO<DAOPlayerProgression>().TutorialComplete = true;
                LevelLoadingContext context = LevelLoadingContext.Instance();

                // Skirmish, then the keyboard signs in and starts.
                TestGame.Press(KeyCode.Return);
                RunUntil(() => IsOpen(MP_Local_Play_Sign_In.c_pageId));
                Assert.Equal(0, lead.GetNumProviders(GameInputModule.eInputType.Multiplayer));
                TestGame.Press(KeyCode.Return);
                Assert.Equal(1, lead.GetNumProviders(GameInputModule.eInputType.Multiplayer));
                Assert.Equal(1, PersonaManager.Instance().GameLobby.MemberCount);
                TestGame.Press(KeyCode.Return);
                RunUntil(() => IsOpen(MP_Local_Play_Select_Options.c_pageId));

                // The second mode; the first level after random; the score limit, which stays at
                // its lowest going left and steps up going right.
                TestGame.Press(KeyCode.DownArrow);
                TestGame.Press(KeyCode.Return);
                Assert.Equal(EGameMode.LocalDeathmatch, context.GameMode);
                Assert.Equal("lng_random", tracks.m_buttonSelect.m_titleText.rawText);
                TestGame.Press(KeyCode.UpArrow);
                Assert.Equal("lng_Docks", tracks.m_buttonSelect.m_titleText.rawText);
                TestGame.Press(KeyCode.Return);
                Assert.Equal("Docks", context.LevelName);
                Assert.False(context.LevelIsRandom);
                UiToggle scoreLimit = options.m_toggleOption2;
                Assert.Same(scoreLimit, MenuSystem.Instance().GetCurrentPage().CurrentSelectable);
                TestGame.Press(KeyCode.LeftArrow);
                Assert.Equal(5, ((UiToggleDataInt)scoreLimit.CurrentObject).m_value);
                TestGame.Press(KeyCode.RightArrow);
                TestGame.Press(KeyCode.Return);
                Assert.Equal(10, context.PointsLimit);

                TestGame.Press(KeyCode.Return);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateLoadingLevel);
                Assert.Equal("Docks", context.LevelName);
                Assert.Empty(game.Errors);
            }
        }
    }
}
