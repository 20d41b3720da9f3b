using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using Engine;
using Engine.UI;
using Gameplay;
using Player;
using Progression;
using UI;
using UnityEngine;
using UnityEngine.Events;
using XInputDotNetPure;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The frontend's pages, from the start past the store check: local play set up through its
    /// pages and launched, the player's profile, titles, credits, boxes, garage and rankings.
    /// </summary>
    [Collection("Engine")]
    public class FrontendTests : IDisposable
    {
        private readonly IDisposable m_profileFolder = OwnProfileFolder();

        public void Dispose()
        {
            m_profileFolder.Dispose();
            Steamworks.SteamAPI.StandInClient(false, false);
            foreach (PlayerIndex pad in Enum.GetValues(typeof(PlayerIndex)))
                GamePad.StandInPad(pad, false);
        }

        /// <summary>
        /// What a page's scene holds under it: each object field that the scene sets (a game
        /// object, or a component of the field's type) is a child object of its own, with what its
        /// own fields hold in turn.
        /// </summary>
        private static void BuildChildren(Component owner, int depth = 0)
        {
            for (Type type = owner.GetType(); type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    // The game's own widgets have every serialized object set; the engine ui's,
                    // those its editor shows.
                    bool set = field.GetCustomAttribute<ShowInUiEditor>() != null
                        || (type.Namespace == "UI" && (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null));
                    FieldInfo arrayField = fieldType.GetField("m_array", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (set && arrayField != null && typeof(Component).IsAssignableFrom(arrayField.FieldType.GetElementType()))
                    {
                        // An array of widgets, each its own child (none where the scene holds none).
                        if (field.GetValue(owner) == null)
                            field.SetValue(owner, Activator.CreateInstance(fieldType, 0));
                        Array elements = (Array)arrayField.GetValue(field.GetValue(owner));
                        for (int i = 0; i < elements.Length; ++i)
                        {
                            if ((UnityEngine.Object)elements.GetValue(i) == null)
                                elements.SetValue(Child(elements.GetType().GetElementType(), owner, field.Name + i, depth + 1), i);
                        }
                        continue;
                    }
                    bool isObject = fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract);
                    if (!isObject || !set || (UnityEngine.Object)field.GetValue(owner) != null)
                        continue;
                    if (fieldType == typeof(GameObject) || typeof(Transform).IsAssignableFrom(fieldType))
                    {
                        GameObject child = new GameObject(field.Name);
                        child.AddComponent<RectTransform>();
                        child.transform.SetParent(owner.transform);
                        field.SetValue(owner, fieldType == typeof(GameObject) ? (object)child : child.GetComponent(fieldType));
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
        private static void Wire(UiPage page, List<UiInput.UiInputToActionMapping> mappings, string input, UnityAction method)
        {
            TestGame.Map(page, mappings, input, TestGame.ScriptFunction(method));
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
        /// The boot page, the title screen and the home page (its play button first).
        /// </summary>
        private static TestGame WithTitleScreen(TestGame game, bool loggedOn = false)
        {
            // The store client runs, its account logged on or not (the test's own call).
            Steamworks.SteamAPI.StandInClient(true, loggedOn);
            // The ui asset's picture of a player who has none, and the title every player has.
            SetSerializedField(game.Get<UI.UiProperties>(), "m_defaultPersonaAvatar", Icon());
            Progression.PlayerTitleDescription rookie = Title("Rookie");
            rookie.m_unlockedByDefault = true;
            rookie.m_availableInBoxes = false;
            return game.WithAssets(rookie).WithStartPages().WithMenuPage("MP_Home", HomePage());
        }

        /// <summary>
        /// The play page's scene: its tiles with their lobby types, and what the test wires.
        /// </summary>
        private static Action<MP_Play> PlayPage(Action<MP_Play> wire)
        {
            return Scene<MP_Play>(page =>
            {
                page.m_buttonQuickPlay.m_lobbyId = ELobbyType.Quick;
                page.m_buttonRankedPlay.m_lobbyId = ELobbyType.Ranked;
                page.m_buttonSpecialEvent.m_lobbyId = ELobbyType.Event;
                page.m_buttonSkirmish.m_lobbyId = ELobbyType.Local;
                wire(page);
            });
        }

        /// <summary>
        /// A public tile of the play page: A hands the focus to its modes, the race above the
        /// tile, whose A starts the public race.
        /// </summary>
        private static void WirePublicRace(MP_Play page, UiButtonEvent tile)
        {
            tile.m_buttonRace.transform.localPosition = new Vector3(0.0f, 100.0f, 0.0f);
            Wire(page, tile.m_inputActionMappings, "A", page.OnEventButtonPressed);
            Wire(page, tile.m_buttonRace.m_inputActionMappings, "A", page.OnPublicRace);
        }

        /// <summary>
        /// The home page's scene, its play button first.
        /// </summary>
        private static Action<MP_Home> HomePage()
        {
            return Scene<MP_Home>(page =>
            {
                page.m_firstUISelectableForNavInput = page.m_buttonPlay;
                Wire(page, page.m_buttonPlay.m_inputActionMappings, "A", page.OnPlayPressed);
            });
        }

        /// <summary>
        /// Start pressed on the keyboard at the title screen, where the game makes the lead
        /// player, whom it returns once the home page is open. The store client's account is not
        /// logged on, so the sign-in fails, and the game goes on offline from its error.
        /// </summary>
        private static Persona PressStart()
        {
            TestGame.PressStartOffline();
            return PersonaManager.Instance().LocalLeadPersona;
        }

        /// <summary>
        /// Start pressed at the title screen with the store client's account logged on: the game
        /// signs in to the online services, then opens the home page.
        /// </summary>
        private static void SignIn()
        {
            RunUntil(() => IsOpen(MP_PressStart.c_pageId));
            TestGame.Press(KeyCode.Return);
            RunUntil(() => IsOpen(MP_Home.c_pageId));
        }

        /// <summary>The page, open.</summary>
        private static T Open<T>(int pageId) where T : MenuPage
        {
            MenuSystem.Instance().Forward(pageId);
            RunUntil(() => IsOpen(pageId));
            return (T)MenuSystem.Instance().GetCurrentPage();
        }

        /// <summary>A player title of the game's unlocks.</summary>
        private static Progression.PlayerTitleDescription Title(string name)
        {
            Progression.PlayerTitleDescription title = TestGame.Asset<Progression.PlayerTitleDescription>(name);
            title.m_valid = true;
            title.m_nameLocTag = "lng_title_" + name;
            title.m_titleLocTag = "lng_title_" + name;
            return title;
        }

        /// <summary>The divisions asset, with this many divisions.</summary>
        private static DivisionProperties Divisions(int count)
        {
            DivisionProperties divisions = TestGame.Asset<DivisionProperties>("Divisions");
            SetSerializedField(divisions, "m_divisions", new DivisionElementArray(count));
            for (int i = 0; i < count; ++i)
            {
                divisions.Divisions[i] = new DivisionElement();
                SetSerializedField(divisions.Divisions[i], "m_id", i);
            }
            return divisions;
        }

        /// <summary>A vehicle of the game, for local play.</summary>
        private static VehicleProperties Vehicle(string name)
        {
            VehicleProperties vehicle = TestGame.Asset<VehicleProperties>(name);
            SetSerializedField(vehicle, "m_availableInMaster", true);
            SetSerializedField(vehicle, "m_availableInSkirmishAuto", true);
            return vehicle;
        }

        /// <summary>A picture, as an asset's sprite.</summary>
        private static Sprite Icon()
        {
            return Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false, false), new Rect(0, 0, 1, 1), Vector2.zero);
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
                    .WithMenuPage("MP_Play", PlayPage(page => Wire(page, page.m_buttonSkirmish.m_inputActionMappings, "A", page.OnSkirmish)))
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
                            Wire(page, mode.m_inputActionMappings, "A", page.OnSelectGameMode);
                        Wire(page, tracks.m_buttonSelect.m_inputActionMappings, "A", page.OnSelectTrack);
                        foreach (UiToggle option in new[] { options.m_toggleOption1, options.m_toggleOption2, options.m_toggleOption3, options.m_toggleOption4 })
                            Wire(page, option.m_inputActionMappings, "A", page.OnSetOptions);
                    }))
                    .Start();
                Persona lead = PressStart();
                // A player who has played the tutorial, as the lead's saved progression holds it.
                lead.GetDAO<DAOPlayerProgression>().TutorialComplete = true;
                LevelLoadingContext context = LevelLoadingContext.Instance();

                // Play, skirmish, then the keyboard signs in and starts.
                TestGame.Press(KeyCode.Return);
                RunUntil(() => IsOpen(MP_Play.c_pageId));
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
    
        /// <summary>A value of a mutator's setting, as its asset holds it.</summary>
        private static SettingsValuesElement SettingValue(int id, float value, string displayLocTag)
        {
            SettingsValuesElement element = new SettingsValuesElement();
            SetSerializedField(element, "m_id", id);
            SetSerializedField(element, "m_value", value);
            SetSerializedField(element, "m_displayLocTag", displayLocTag);
            return element;
        }

        [Fact]
        public void LocalPlay_TheMutatorValueShownIsTheOneStoredWhenTheAssetHoldsTheValuesOutOfIdOrder()
        {
            // The race's experience scaler, its asset holding the double before the single.
            GlobalMutatorSettingsProperties global = TestGame.Asset<GlobalMutatorSettingsProperties>("GlobalMutators");
            MutatorSettingsElement xp = global.GlobalMutators[(int)GlobalMutatorSettingsProperties.EGlobalMutatorSettings.XpScaler];
            SetSerializedField(xp, "m_visibleInSkirmishRace", true);
            SetSerializedField(xp, "m_settingNameLocTag", "lng_mutator_xp");
            SettingsValuesElementArray values = new SettingsValuesElementArray(2);
            values[0] = SettingValue(1, 2.0f, "lng_x2");
            values[1] = SettingValue(0, 1.0f, "lng_x1");
            SetSerializedField(xp, "m_settingValues", values);
            UiToggleSettings toggle = null;
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                game.WithAssets(global, TestGame.Asset<EliminationMutatorSettingsProperties>("EliminationMutators"), TestGame.Asset<RaceMutatorSettingsProperties>("RaceMutators"),
                        ScriptableObject.CreateInstance<Gameplay.Mutator.MutatorProperties>())
                    .WithMenuPage("MP_Local_Play_Select_Mutators", Scene<MP_Local_Play_Select_Mutators>(page =>
                    {
                        page.m_uiToggleArray = new UiToggleSettingsArray(1);
                        page.m_uiToggleArray[0] = toggle = Child<UiToggleSettings>(page, "Toggle0");
                        toggle.m_leftButton = Child<UnityEngine.UI.Image>(toggle, "Left");
                        toggle.m_rightButton = Child<UnityEngine.UI.Image>(toggle, "Right");
                        page.m_firstUISelectableForNavInput = toggle;
                    }))
                    .Start();
                PressStart();

                // The player steps the scaler from the single to the double, and leaves the page.
                Open<MP_Local_Play_Select_Mutators>(MP_Local_Play_Select_Mutators.c_pageId);
                Assert.Equal("lng_x1", ((UiToggleDataInt)toggle.CurrentObject).m_name);
                TestGame.Press(KeyCode.RightArrow);
                Assert.Equal("lng_x2", ((UiToggleDataInt)toggle.CurrentObject).m_name);
                MenuSystem.Instance().Back();
                RunUntil(() => IsOpen(MP_Home.c_pageId));

                Assert.Equal(2.0f, LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.XpModifier));
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void LocalPlay_AFifthPlayerSignsInAndBacksOutBesideTheFourThatThePageShows()
        {
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                game.WithMenuPage("MP_Local_Play_Sign_In", Scene<MP_Local_Play_Sign_In>()).Start();
                PressStart();
                GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;

                // Four pads connected; the lead's keyboard signs in, then each pad presses start,
                // and the last backs out.
                Open<MP_Local_Play_Sign_In>(MP_Local_Play_Sign_In.c_pageId);
                PlayerIndex[] pads = (PlayerIndex[])Enum.GetValues(typeof(PlayerIndex));
                foreach (PlayerIndex pad in pads)
                    GamePad.StandInPad(pad, true);
                TestGame.Press(KeyCode.Return);
                foreach (PlayerIndex pad in pads)
                    GameplayTests.PressPad(pad, "Start");
                Assert.Equal(5, lobby.MemberCount);
                Assert.Equal(4, lobby.GetMemberByArrayIndex(4).LobbyIndex);
                GameplayTests.PressPad(PlayerIndex.Four, "B");

                Assert.Equal(4, lobby.MemberCount);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void PlayerProfile_ShowsTheLeadsLevelAndItsProgressAndTheEliteBadgeOfTheHighestDivisionReached()
        {
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                IntArray xpRequired = new IntArray(3);
                xpRequired[0] = 100;
                xpRequired[1] = 200;
                xpRequired[2] = 300;
                SetSerializedField(game.Get<Gameplay.Progression.ProgressionProperties>(), "m_xpRequiredArray", xpRequired);
                game.WithAssets(Divisions(3))
                    .WithMenuPage("MP_Player_Profile", Scene<MP_Player_Profile>())
                    .Start();
                // The lead's saved progression: level 2 and a quarter of the way to the next, in
                // the second of three divisions, having reached the third (the elite) before.
                Persona lead = PressStart();
                lead.GetDAO<DAOPlayerProgression>().Level = 2;
                lead.GetDAO<DAOPlayerProgression>().XP = 50;
                lead.GetDAO<DAOPlayerSeason>().Division = 1;
                lead.GetDAO<DAOPlayerStats>().HighestDivision = 2;

                MP_Player_Profile profile = Open<MP_Player_Profile>(MP_Player_Profile.c_pageId);
                EngineLoop.RunFrame();

                Assert.Equal("2", profile.m_levelIndicator.m_levelText.rawText);
                Assert.Equal(0.25f, profile.m_XPPercentageWheel.fillAmount);
                Assert.False(profile.m_currentEliteRank.activeSelf);
                Assert.True(profile.m_highestEliteRank.activeSelf);
                Assert.Empty(game.Errors);
            }
        }
    
        [Fact]
        public void TitleSelect_AnOwnedTitleChosenIsWornAndThePageGoesBack()
        {
            Progression.PlayerTitleDescription champion = Title("Champion");
            TitleSelectEntry[] rows = new TitleSelectEntry[2];
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                game.WithAssets(champion)
                    .WithMenuPage("MP_TitleSelect", Scene<MP_TitleSelect>(page =>
                    {
                        UiListDescription list = page.m_titleSelectPageList;
                        rows[0] = Child<TitleSelectEntry>(list, "Row0");
                        rows[1] = Child<TitleSelectEntry>(list, "Row1");
                        list.m_listEntries = rows;
                        page.m_firstUISelectableForNavInput = list;
                        Wire(page, list.m_inputActionMappings, "A", page.OnItemSelected);
                    }))
                    .Start();
                // The lead's saved unlocks hold the champion's title besides the default.
                Persona lead = PressStart();
                lead.GetDAO<DAOPlayerUnlocks>().AddUnlock(champion, false);
                MP_TitleSelect titles = Open<MP_TitleSelect>(MP_TitleSelect.c_pageId);
                UiList list = titles.m_titleSelectPageList.GetListInstance();

                // The title worn is the one ticked and current.
                Assert.Equal("Rookie", ((TitleSelectEntryDescription)list.CurrentEntry).TitleID);
                Assert.True(rows[0].m_tick.activeSelf);
                Assert.False(rows[1].m_tick.activeSelf);

                TestGame.Press(KeyCode.DownArrow);
                Assert.Equal("Champion", ((TitleSelectEntryDescription)list.CurrentEntry).TitleID);
                TestGame.Press(KeyCode.Return);

                RunUntil(() => IsOpen(MP_Home.c_pageId));
                Assert.Equal("lng_title_Champion", lead.GetDAO<DAOPlayerCustomisation>().GetTitleLoctag());
                Assert.Empty(game.Errors);
            }
        }
    
        /// <summary>A section of the credits asset: its title and its lines.</summary>
        private static CreditPropertiesElement Section(string title, params string[] lines)
        {
            CreditPropertiesElement section = new CreditPropertiesElement();
            SetSerializedField(section, "m_sectionTitle", title);
            StringArray body = new StringArray(lines.Length);
            for (int i = 0; i < lines.Length; ++i)
                body[i] = lines[i];
            SetSerializedField(section, "m_sectionBodylist", body);
            return section;
        }

        [Fact]
        public void Credits_ShowTheFirstSectionsAndEachSlotTakesTheNextSectionOnceItScrollsPastTheTopThenTheFirstAgain()
        {
            CreditsProperties credits = TestGame.Asset<CreditsProperties>("Credits");
            credits.CreditElementArray = new CreditPropertiesElementArray(3);
            credits.CreditElementArray[0] = Section("Design", "Ann", "Bob");
            credits.CreditElementArray[1] = Section("Code", "Cy");
            credits.CreditElementArray[2] = Section("Music", "Di");
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                game.WithAssets(credits)
                    .WithMenuPage("MP_Settings_Credits", Scene<MP_Settings_Credits>(page =>
                    {
                        page.m_titleArray = new UITextArray(2);
                        page.m_bodyArray = new UITextArray(2);
                        for (int i = 0; i < 2; ++i)
                        {
                            page.m_titleArray[i] = Child<UiText>(page, "Title" + i);
                            page.m_bodyArray[i] = Child<UiText>(page, "Body" + i);
                        }
                        page.m_scrollspeed = 5.0f;
                    }))
                    .Start();
                PressStart();

                MP_Settings_Credits page = Open<MP_Settings_Credits>(MP_Settings_Credits.c_pageId);
                UITextArray titles = page.m_titleArray;
                Assert.Equal("Design", titles[0].rawText);
                Assert.Equal("Ann\nBob", page.m_bodyArray[0].rawText);
                Assert.Equal("Code", titles[1].rawText);
                Assert.True(titles[1].rectTransform.localPosition.y < titles[0].rectTransform.localPosition.y);

                RunUntil(() => titles[0].rawText == "Music");
                Assert.Equal("Di", page.m_bodyArray[0].rawText);
                Assert.True(titles[0].rectTransform.localPosition.y < titles[1].rectTransform.localPosition.y);
                RunUntil(() => titles[1].rawText == "Design");
                Assert.Empty(game.Errors);
            }
        }
    
        /// <summary>
        /// The frontend's world scene: its loot box camera, the loot box with its effects, and the
        /// four places that show what a box held.
        /// </summary>
        private static void BuildWorldScene()
        {
            UiFrontendWorldScene scene = new GameObject("WS_Blank").AddComponent<UiFrontendWorldScene>();
            UiFrontendWorldScene.UiSceneCamera camera = new UiFrontendWorldScene.UiSceneCamera();
            camera.m_id = UiFrontendWorldScene.ECamera.LootBox;
            camera.m_camera = Child<Camera>(scene, "LootBoxCamera");
            UiFrontendWorldScene.UiSceneObject box = new UiFrontendWorldScene.UiSceneObject();
            box.m_id = UiFrontendWorldScene.EObjects.LootBox;
            // The box is hidden until a page shows it.
            box.m_object = Child<LootBox>(scene, "LootBox");
            box.m_object.gameObject.AddComponent<GameDesign.GDContraptionLootBox>();
            box.m_object.gameObject.SetActive(false);
            UiFrontendWorldScene.UiScenePositionList places = new UiFrontendWorldScene.UiScenePositionList();
            places.m_id = UiFrontendWorldScene.EPosition.LootBox;
            for (int i = 0; i < 4; ++i)
                places.m_positions.Add((UiFrontendScenePositions)Child(typeof(LootBox).Assembly.GetType("UI.UiFrontendScenePositionsLootbox"), scene, "Place" + i));
            SetSerializedField(scene, "m_cameras", new List<UiFrontendWorldScene.UiSceneCamera> { camera });
            SetSerializedField(scene, "m_objects", new List<UiFrontendWorldScene.UiSceneObject> { box });
            SetSerializedField(scene, "m_positions", new List<UiFrontendWorldScene.UiScenePositionList> { places });
        }

        [Fact]
        public void OpenPacks_TheLeadsBoxOpensToItsPrizesAndThenNoneIsLeft()
        {
            Progression.PlayerTitleDescription[] prizes = { Title("Champion"), Title("Ace"), Title("Hero"), Title("Star") };
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                // A box holds four prizes; a title's icon, and the common rarity's look.
                Gameplay.Progression.ProgressionProperties progressionProperties = game.Get<Gameplay.Progression.ProgressionProperties>();
                progressionProperties.RewardData.PrizesPerBox = 4;
                progressionProperties.UnlockTypes[(int)Progression.Shared.ERewardType.PlayerTitle].m_icon = Icon();
                UiRarityProperties rarities = TestGame.Asset<UiRarityProperties>("Rarities");
                SetSerializedField(rarities, "m_rarity", new RarityElementArray(1));
                rarities.Rarity[0] = new RarityElement();
                game.WithAssets(prizes)
                    .WithAssets(rarities)
                    .WithPage(typeof(FrontendWorldSceneSystem), UiLoadingGroup.ELoadGroup.Frontend, "WS_Blank", BuildWorldScene)
                    .WithMenuPage("MP_Open_Packs", Scene<MP_Open_Packs>(page => Wire(page, page.m_pageInputActionMappings, "A", page.OnOpenPacks)))
                    .WithMenuPage("MP_Open_Packs_Contents", Scene<MP_Open_Packs_Contents>(page =>
                    {
                        for (int i = 0; i < 4; ++i)
                        {
                            page.m_lootBoxDescriptionArray[i] = Child<LootBoxDescriptionTwo>(page, "Prize" + i);
                            page.m_lootBoxDescriptionArray[i].m_lootId = i;
                        }
                        TestGame.Map(page, page.m_pageInputActionMappings, "B", ScriptableObject.CreateInstance<UiAction_MenuBack>());
                    }))
                    .Start();
                // The lead's saved progression holds one box.
                Persona lead = PressStart();
                DAOPlayerProgression progression = lead.GetDAO<DAOPlayerProgression>();
                progression.Boxes = 1;

                MP_Open_Packs packs = Open<MP_Open_Packs>(MP_Open_Packs.c_pageId);
                LootBox box = (LootBox)FrontendWorldSceneSystem.Instance().GetCurrentScene().GetObject(UiFrontendWorldScene.EObjects.LootBox);
                Assert.Equal("1", box.m_text.rawText);
                Assert.True(packs.m_openParent.activeSelf);
                Assert.False(packs.m_noBoxesParent.activeSelf);

                // Opened: the box's four prizes are the lead's, each shown in its place.
                TestGame.Press(KeyCode.Return);
                RunUntil(() => IsOpen(MP_Open_Packs_Contents.c_pageId));
                MP_Open_Packs_Contents contents = (MP_Open_Packs_Contents)MenuSystem.Instance().GetCurrentPage();
                RunUntil(() => !string.IsNullOrEmpty(contents.m_lootBoxDescriptionArray[3].m_itemNameText.rawText));
                Assert.Equal(0, (int)progression.Boxes);
                for (int i = 0; i < 4; ++i)
                {
                    Assert.True(lead.GetDAO<DAOPlayerUnlocks>().HasUnlock(prizes[i]));
                    // The award history starts with the box itself.
                    Assert.Equal("lng_title_" + progression.AwardHistory[i + 1].m_awardId, contents.m_lootBoxDescriptionArray[i].m_itemNameText.rawText);
                }

                // Back, with none left.
                TestGame.Press(KeyCode.Escape);
                RunUntil(() => IsOpen(MP_Open_Packs.c_pageId));
                Assert.Equal("0", box.m_text.rawText);
                Assert.True(packs.m_noBoxesParent.activeSelf);
                Assert.False(packs.m_openParent.activeSelf);
                Assert.Empty(game.Errors);
            }
        }
    
        /// <summary>A skin of the vehicle, of this rarity.</summary>
        private static Progression.SkinDescription Skin(string name, VehicleProperties vehicle, Progression.Shared.ERarityType rarity)
        {
            Progression.SkinDescription skin = TestGame.Asset<Progression.SkinDescription>(name);
            skin.m_valid = true;
            skin.m_vehicleReference = vehicle;
            skin.m_rarityType = rarity;
            skin.m_nameLocTag = "lng_" + name;
            return skin;
        }

        /// <summary>
        /// The dialogue popup's scene: the page with its title, body and three option buttons, each
        /// option's action taken from the popup's data.
        /// </summary>
        private static void BuildDialoguePopup()
        {
            PP_DialogueSmall page = new GameObject("PP_DialogueSmall").AddComponent<PP_DialogueSmall>();
            FillSerializedFields(page, 0);
            page.m_hasInputEvents = true;
            BuildChildren(page);
            for (int i = 0; i < 3; ++i)
                page.PageActions.Add(ScriptableObject.CreateInstance<UiAction_DynamicCallback>());
            page.m_option2Button.transform.localPosition = new Vector3(0.0f, -100.0f, 0.0f);
            page.m_option3Button.transform.localPosition = new Vector3(0.0f, -200.0f, 0.0f);
        }

        /// <summary>A dialogue popup's asset, its first option running this (by default, its own buy).</summary>
        private static PT_Dialogue Dialogue(UnityAction option1 = null)
        {
            PT_Dialogue dialogue = TestGame.Asset<PT_Dialogue>("Dialogue");
            dialogue.PopupId = PP_DialogueSmall.c_pageId;
            dialogue.TitleText = "lng_title";
            dialogue.BodyText = "lng_body";
            dialogue.Option1Text = "lng_ok";
            dialogue.OnOption1Event = TestGame.ScriptFunction(option1 ?? dialogue.OnBuyItem);
            return dialogue;
        }

        [Fact]
        public void Garage_AnOwnedSkinIsWornOneAffordableIsBoughtAndOneTooDearIsRefused()
        {
            VehicleProperties buggy = Vehicle("Buggy");
            Progression.SkinDescription blue = Skin("BuggyBlue", buggy, Progression.Shared.ERarityType.Common);
            Progression.SkinDescription red = Skin("BuggyRed", buggy, Progression.Shared.ERarityType.Common);
            Progression.SkinDescription chrome = Skin("BuggyChrome", buggy, Progression.Shared.ERarityType.Epic);
            PT_Dialogue outOfCoins = null;
            using (TestGame game = WithTitleScreen(new TestGame()))
            {
                // A common unlock costs 40 coins, an epic one 500.
                int[] prices = new int[Enum.GetValues(typeof(Progression.Shared.ERarityType)).Length];
                prices[(int)Progression.Shared.ERarityType.Common] = 40;
                prices[(int)Progression.Shared.ERarityType.Epic] = 500;
                SetSerializedField(game.Get<Gameplay.Progression.ProgressionProperties>().RewardData, "m_unlockCostPerRarity", prices);
                game.WithAssets(buggy, blue, red, chrome)
                    .WithPage(typeof(PopupSystem), UiLoadingGroup.ELoadGroup.Persistent, "PP_DialogueSmall", BuildDialoguePopup)
                    .WithMenuPage("MP_Garage", Scene<MP_Garage>(page =>
                    {
                        UiButtonVehicle car = Child<UiButtonVehicle>(page, "Buggy");
                        car.m_vehicleProperties = buggy;
                        page.m_vehicleButtons = new UiButtonVehicleExtendedArray(1);
                        page.m_vehicleButtons[0] = car;
                        page.m_highlightSelect = car;
                        page.m_firstUISelectableForNavInput = car;
                        Wire(page, car.m_inputActionMappings, "A", page.OnSelectCar);
                        UiButtonAbilityPanel skins = Child<UiButtonAbilityPanel>(page, "Skins");
                        page.m_highlightType = skins;
                        Wire(page, skins.m_inputActionMappings, "A", page.OnSelectType);
                        UiListDescription list = page.m_list;
                        list.m_listEntries = new ListEntry[4];
                        for (int i = 0; i < 4; ++i)
                            list.m_listEntries[i] = (ListEntry)Child(typeof(MP_Garage).Assembly.GetType("UI.CustomisationItemEntry"), list, "Row" + i);
                        page.m_highlightList = list;
                        Wire(page, list.m_inputActionMappings, "A", page.OnSelectItem);
                        page.m_popupTriggerBuyItem = Dialogue();
                        outOfCoins = Dialogue(PopupSystem.OnSimpleCancel);
                        page.m_popupTriggerOutOfCoins = outOfCoins;
                    }))
                    .Start();
                // The lead's saved progression: the blue skin and 50 coins.
                Persona lead = PressStart();
                lead.GetDAO<DAOPlayerUnlocks>().AddUnlock(blue, false);
                DAOPlayerProgression progression = lead.GetDAO<DAOPlayerProgression>();
                progression.Duplicates = 50;

                MP_Garage garage = Open<MP_Garage>(MP_Garage.c_pageId);
                DAOPlayerUnlocks unlocks = lead.GetDAO<DAOPlayerUnlocks>();
                Func<UnlockDescription> worn = () => lead.GetDAO<DAOPlayerCustomisation>().GetVehicleCustomisation(buggy, unlocks).SkinDescription;

                // The car, its skins: the owned one first, then by rarity.
                TestGame.Press(KeyCode.Return);
                TestGame.Press(KeyCode.Return);
                UiList items = garage.m_list.GetListInstance();
                Assert.Same(blue, ((CustomisationItemEntryDescription)items.CurrentEntry).Content);
                TestGame.Press(KeyCode.Return);
                Assert.Same(blue, worn());

                // The common one is bought from its popup; the epic one is more than is left.
                TestGame.Press(KeyCode.DownArrow);
                Assert.Same(red, ((CustomisationItemEntryDescription)items.CurrentEntry).Content);
                TestGame.Press(KeyCode.Return);
                Assert.Same(garage.m_popupTriggerBuyItem, PopupSystem.Instance().Get().Data.Trigger);
                TestGame.Press(KeyCode.Return);
                Assert.True(unlocks.HasUnlock(red));
                Assert.Equal(10, (int)progression.Duplicates);
                RunUntil(() => !PopupSystem.Instance().IsPopupOpenOrQueued());

                TestGame.Press(KeyCode.DownArrow);
                Assert.Same(chrome, ((CustomisationItemEntryDescription)items.CurrentEntry).Content);
                TestGame.Press(KeyCode.Return);
                Assert.Same(outOfCoins, PopupSystem.Instance().Get().Data.Trigger);
                Assert.False(unlocks.HasUnlock(chrome));
                Assert.Equal(10, (int)progression.Duplicates);
                Assert.Same(blue, worn());
                Assert.Empty(game.Errors);
            }
        }
    
        /// <summary>
        /// Points of a session, from the games it played.
        /// </summary>
        private static void AddPoints(string session, int points)
        {
            bool done = false;
            OnlineServices.Contracts.AddPointsParams add = new OnlineServices.Contracts.AddPointsParams();
            add.SessionToken = session;
            add.Points = points;
            OnlineServices.GameProgression.AddPoints(add, (bool ok, string error, OnlineServices.Contracts.AddPointsResult result) => done = ok);
            RunUntil(() => done);
        }

        /// <summary>
        /// A division band of the login's configuration: the points it starts at, those below
        /// which a player drops out of it, and the prize for reaching it.
        /// </summary>
        private static XElement Band(int minPoints, int relegationMinPoints, string promotionPrizeCode)
        {
            return new XElement("DivisionBandEntry", new XElement("MinPoints", minPoints), new XElement("RelegationMinPoints", relegationMinPoints),
                new XElement("PromotionPrizeCode", promotionPrizeCode));
        }

        /// <summary>A rankings page's scene: its two lists of rows and the player's own pill.</summary>
        private static void BuildRankings(UiListDescription pillsA, UiListDescription pillsB, UiListDescription own)
        {
            foreach (UiListDescription list in new[] { pillsA, pillsB, own })
            {
                list.m_listEntries = new ListEntry[3];
                for (int i = 0; i < 3; ++i)
                    list.m_listEntries[i] = Child<LeaderboardInfoEntry>(list, "Row" + i);
            }
        }

        private static string[] Rows(UiListDescription list, Func<LeaderboardInfoEntry, UiText> text)
        {
            return Array.ConvertAll(list.m_listEntries, row => text((LeaderboardInfoEntry)row).rawText);
        }

        [Fact]
        public void Rankings_YourRankShowsTheNextDivisionsPrizeAndTheElitePlayersAndTheFriendsComeFromTheOnlineServicesWithTheLeadAtItsPlace()
        {
            PrestigeProperties prestiges = TestGame.Asset<PrestigeProperties>("Prestiges");
            SetSerializedField(prestiges, "m_prestiges", new PrestigeElementArray(1));
            prestiges.Prestiges[0] = new PrestigeElement();
            using (OnlineServer.OnlineServiceServer server = new OnlineServer.OnlineServiceServer())
            using (TestGame game = WithTitleScreen(new TestGame(), true))
            {
                // The online services on this machine hand out three division bands at login:
                // reaching the second gives three boxes.
                game.WithOnlineServer(server, new XElement("DivisionBands", new XElement("Entries", Band(0, 0, ""), Band(1000, 500, "Boxes:3"), Band(5000, 4000, "Boxes:10"))))
                    .WithAssets(Divisions(3), prestiges)
                    .WithMenuPage("MP_Rankings_Your_Rank", Scene<MP_Rankings_Your_Rank>(page =>
                    {
                        page.m_previousDivisionPill = new GameObjectArray(1);
                        page.m_previousDivisionPill[0] = Child<RectTransform>(page, "PreviousPill").gameObject;
                        page.m_nextDivisionPill = new GameObjectArray(1);
                        page.m_nextDivisionPill[0] = Child<RectTransform>(page, "NextPill").gameObject;
                    }))
                    .WithMenuPage("MP_Rankings_Elite_Players", Scene<MP_Rankings_Elite_Players>(page => BuildRankings(page.m_leaderboardPillsA, page.m_leaderboardPillsB, page.m_playerNotInListPill)))
                    .WithMenuPage("MP_Rankings_Friends", Scene<MP_Rankings_Friends>(page => BuildRankings(page.m_leaderboardPillsA, page.m_leaderboardPillsB, page.m_playerNotInListPill)))
                    .Start();
                // The lead signs in with start; they know two other players, and each has points.
                SignIn();
                AddPoints(OnlineTests.LogIn("76561190000000011", "Ann"), 300);
                AddPoints(OnlineTests.LogIn("76561190000000012", "Bob"), 100);
                AddPoints(OnlineServices.Account.SessionToken, 200);
                string lead = Steamworks.SteamFriends.GetPersonaName();

                // Your rank, in the first division: no division before it, the next one's prize.
                MP_Rankings_Your_Rank yourRank = Open<MP_Rankings_Your_Rank>(MP_Rankings_Your_Rank.c_pageId);
                Assert.True(yourRank.m_previousBlankPanel.activeSelf);
                Assert.Equal("3", yourRank.m_nextDivisionLootboaxPrizeValue.text);
                Assert.True(yourRank.m_nextDivisionLootboaxPrizeValue.gameObject.activeSelf);
                Assert.False(yourRank.m_nextDivisionTitlePrizeValue.gameObject.activeSelf);

                // The elite: every account by points, the lead's row current.
                MP_Rankings_Elite_Players elite = Open<MP_Rankings_Elite_Players>(MP_Rankings_Elite_Players.c_pageId);
                RunUntil(() => !elite.m_spinner.activeSelf);
                Assert.True(elite.m_leaderboardAParent.activeSelf);
                Assert.Equal(new[] { "Ann", lead, "Bob" }, Rows(elite.m_leaderboardPillsA, row => row.m_nameText));
                Assert.Equal(new[] { "1", "2", "3" }, Rows(elite.m_leaderboardPillsA, row => row.m_positionValue));
                Assert.Equal(new[] { "300", "200", "100" }, Rows(elite.m_leaderboardPillsA, row => row.m_pointsValue));
                Assert.Equal(1, elite.m_leaderboardPillsA.GetListInstance().CurrentIndex);

                // The friends: the store client's friends (none run here) and the lead.
                MP_Rankings_Friends friends = Open<MP_Rankings_Friends>(MP_Rankings_Friends.c_pageId);
                RunUntil(() => !friends.m_spinner.activeSelf);
                Assert.True(friends.m_leaderboardAParent.activeSelf);
                Assert.Equal(new[] { lead, "", "" }, Rows(friends.m_leaderboardPillsA, row => row.m_nameText));
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void SeasonPrizes_EachDivisionPanelShowsThePrizeThatTheLoginsConfigurationGivesItsDivision()
        {
            UiSeasonPrizePanel[] panels = new UiSeasonPrizePanel[2];
            using (OnlineServer.OnlineServiceServer server = new OnlineServer.OnlineServiceServer())
            using (TestGame game = WithTitleScreen(new TestGame(), true))
            {
                // The first division's prize is two boxes, the second's the champion's title.
                game.WithOnlineServer(server, new XElement("DivisionBands", new XElement("Entries", Band(0, 0, ""), Band(1500, 1000, ""))),
                        new XElement("DivisionPrizes", new XElement("Entries", new XElement("DivisionPrizeEntry", new XElement("PrizeCode", "Boxes:2")),
                            new XElement("DivisionPrizeEntry", new XElement("PrizeCode", "Unlock:Champion")))))
                    .WithAssets(Divisions(2), Title("Champion"))
                    .WithMenuPage("MP_Season_Prizes", Scene<MP_Season_Prizes>(page =>
                    {
                        for (int i = 0; i < panels.Length; ++i)
                        {
                            panels[i] = Child<UiSeasonPrizePanel>(page, "Division" + i);
                            panels[i].m_divisionId = i;
                        }
                        page.m_seasonPrizePanels.Array = panels;
                    }))
                    .Start();
                SignIn();

                Open<MP_Season_Prizes>(MP_Season_Prizes.c_pageId);
                Assert.Equal("2", panels[0].m_prizeLootBoxText.rawText);
                Assert.True(panels[0].m_prizeLootBoxIcon.gameObject.activeSelf);
                Assert.False(panels[0].m_prizeTitleText.gameObject.activeSelf);
                Assert.Equal("1 500", panels[1].m_pointsText.rawText);
                Assert.Equal("lng_title_Champion", panels[1].m_prizeTitleText.rawText);
                Assert.True(panels[1].m_prizeTitleIcon.gameObject.activeSelf);
                Assert.False(panels[1].m_prizeLootBoxText.gameObject.activeSelf);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void PlayOnline_ThePublicRaceIsRankedWhileTheServersSeasonIsActiveAndQuickWithout()
        {
            foreach (bool season in new[] { true, false })
            {
                using (OnlineServer.OnlineServiceServer server = new OnlineServer.OnlineServiceServer() { SeasonActive = season })
                using (TestGame game = WithTitleScreen(new TestGame(), true))
                {
                    // The login's configuration plays races in ranked and in quick matches. On the
                    // play page, the quick tile first, the ranked one to its right; pressing the
                    // ranked tile hands the focus to its modes, the race above the battle.
                    game.WithOnlineServer(server, new XElement("Playlists", new XElement("Playlists",
                            new XElement("Playlist", new XElement("Type", "ranked"), new XElement("SubType", "race")),
                            new XElement("Playlist", new XElement("Type", "quick"), new XElement("SubType", "race")))))
                        .WithMenuPage("MP_Play", PlayPage(page =>
                        {
                            page.m_buttonRankedPlay.transform.localPosition = new Vector3(300.0f, 0.0f, 0.0f);
                            WirePublicRace(page, page.m_buttonRankedPlay);
                        }))
                        .Start();
                    SignIn();
                    // The lead's saved progression: the tutorial played, ranked play unlocked.
                    DAOPlayerProgression progression = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerProgression>();
                    progression.TutorialComplete = true;
                    progression.Level = game.Get<Gameplay.Progression.ProgressionProperties>().RankedPlayUnlockLevel;

                    TestGame.Press(KeyCode.Return);
                    RunUntil(() => IsOpen(MP_Play.c_pageId));
                    TestGame.Press(KeyCode.RightArrow);
                    TestGame.Press(KeyCode.Return);
                    TestGame.Press(KeyCode.UpArrow);
                    TestGame.Press(KeyCode.Return);
                    Assert.Equal(season ? ELobbyType.Ranked : ELobbyType.Quick, LevelLoadingContext.Instance().LobbyType);
                    Assert.Equal(season ? "ranked" : "quick", LevelLoadingContext.Instance().CurrentPlaylist.Type);
                    Assert.Empty(game.Errors);
                }
            }
        }

        [Fact]
        public void PlayOnline_TheEventTileShowsItsPlayPromptWhileTheFocusIsOnIt()
        {
            using (OnlineServer.OnlineServiceServer server = new OnlineServer.OnlineServiceServer())
            using (TestGame game = WithTitleScreen(new TestGame(), true))
            {
                // The login's configuration holds an event on now. On the play page, the quick
                // tile first, the event one to its right.
                game.WithOnlineServer(server, new XElement("CurrentEvent", new XElement("CurrentEvent", new XElement("EventID", 1))))
                    .WithMenuPage("MP_Play", PlayPage(page => page.m_buttonSpecialEvent.transform.localPosition = new Vector3(300.0f, 0.0f, 0.0f)))
                    .Start();
                SignIn();
                // The lead's saved progression: the tutorial played.
                PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerProgression>().TutorialComplete = true;

                // Play, then the focus moves from the quick tile to the event one.
                TestGame.Press(KeyCode.Return);
                RunUntil(() => IsOpen(MP_Play.c_pageId));
                MP_Play play = (MP_Play)MenuSystem.Instance().GetCurrentPage();
                Assert.False(play.m_buttonSpecialEvent.m_promptPlay.activeSelf);
                TestGame.Press(KeyCode.RightArrow);

                Assert.Same(play.m_buttonSpecialEvent, play.CurrentSelectable);
                Assert.True(play.m_buttonSpecialEvent.m_promptPlay.activeSelf);
                Assert.False(play.m_buttonSpecialEvent.m_promptLocked.activeSelf);
                Assert.Empty(game.Errors);
            }
        }

        /// <summary>
        /// The debug main menu's network race hosted from the network page: the track lobby,
        /// its toggles and teams as its scene holds them, open.
        /// </summary>
        private static MP_LobbyTrack HostRace()
        {
            MenuSystem.Instance().Forward(MP_MainMenu.c_pageId);
            RunUntil(() => IsOpen(MP_MainMenu.c_pageId));
            ((MP_MainMenu)MenuSystem.Instance().GetCurrentPage()).OnNetworkRacePressed();
            RunUntil(() => IsOpen(MP_NetworkSelect.c_pageId));
            ((MP_NetworkSelect)MenuSystem.Instance().GetCurrentPage()).HostGame();
            RunUntil(() => IsOpen(MP_LobbyTrack.c_pageId));
            return (MP_LobbyTrack)MenuSystem.Instance().GetCurrentPage();
        }

        private static TestGame WithHostPages(TestGame game)
        {
            return game.WithMenuPage<MP_MainMenu>("MP_MainMenu")
                .WithMenuPage<MP_NetworkSelect>("MP_NetworkSelect")
                .WithMenuPage<MP_LobbyTrack>("MP_LobbyTrack", page =>
                {
                    page.m_gameModeToggle = Child<UiToggle>(page, "GameMode");
                    page.m_levelToggle = Child<UiToggle>(page, "Level");
                    page.m_teamsIndicator = Child<TeamsIndicator>(page, "Teams");
                    page.m_teamsIndicator.m_teamA.m_listEntries = new ListEntry[0];
                    page.m_teamsIndicator.m_teamB.m_listEntries = new ListEntry[0];
                });
        }

        [Fact]
        public void HostLobby_WhenTheNetworkStopsThePageGoesBackAndShutsTheGameLobbyDown()
        {
            using (TestGame game = WithHostPages(WithTitleScreen(new TestGame())))
            {
                game.Start();
                PressStart();
                HostRace();
                Assert.True(PersonaManager.Instance().GameLobby.IsActive);

                // The engine's network stops under the host.
                UnityEngine.Networking.NetworkManager.singleton.StopHost(true);
                RunUntil(() => IsOpen(MP_NetworkSelect.c_pageId));

                Assert.False(PersonaManager.Instance().GameLobby.IsActive);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void PlayOnline_ALonePlayersQuickRaceIsHostedWithAIAndItsLevelLoads()
        {
            using (TestLevel level = new TestLevel())
            {
                // The login's configuration: a quick race of the test level's track and vehicle,
                // and matchmaking that stops waiting for others after two seconds. The level's car
                // select shows the vehicle; the quick tile's race is above the tile.
                level.WithOnlineServer(new XElement("Playlists", new XElement("Playlists", new XElement("Playlist",
                            new XElement("Type", "quick"), new XElement("SubType", "race"), new XElement("GameModes", new XElement("string", "Race")),
                            new XElement("Levels", new XElement("string", TestLevel.c_track)), new XElement("Vehicles", new XElement("string", level.Vehicle.name))))),
                        new XElement("ServerValues", new XElement("Entries",
                            new XElement("ServerValue", new XElement("Name", "Config_MatchmakingTimeout_Hard"), new XElement("Value", "2")),
                            new XElement("ServerValue", new XElement("Name", "Config_MatchmakingTimeout_Soft"), new XElement("Value", "2")))))
                    .WithVehicle()
                    .WithInGamePage<OP_CarSelect>(typeof(OverlaySystem), "OP_CarSelect", 1, page => page.m_vehicleButtons[0].m_vehicleProperties = level.Vehicle)
                    .Game.WithMenuPage("MP_Play", PlayPage(page => WirePublicRace(page, page.m_buttonQuickPlay)));
                level.Start(HomePage());
                SignIn();
                // The lead's saved progression: the tutorial played.
                PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerProgression>().TutorialComplete = true;

                // Play, the quick tile, its race: alone, the lead hosts the game, which the AI fill,
                // and its level loads, on to the car select.
                TestGame.Press(KeyCode.Return);
                RunUntil(() => IsOpen(MP_Play.c_pageId));
                TestGame.Press(KeyCode.Return);
                TestGame.Press(KeyCode.UpArrow);
                TestGame.Press(KeyCode.Return);
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateLevel);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.VehicleSelection);
                Assert.True(Multiplayer.MMNetworkManager.IsHost);
                Assert.Equal(12, PersonaManager.Instance().GameLobby.MemberCount);
                Assert.Equal(1, PersonaManager.Instance().GameLobby.GetNumHumanLobbyMembers());

                // When the car select ends, the lead holds the one vehicle; the eleven AI, left
                // with none that no one holds, take it as well, and the race goes on to its intro.
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Intro);
                for (int i = 0; i < 12; ++i)
                    Assert.Equal(level.Vehicle.name, EntrantSystem.Instance().GetEntrant(i).Vehicle.VehicleChoice.VehicleName);
                Assert.Empty(level.Game.Errors);
            }
        }
    }
}
