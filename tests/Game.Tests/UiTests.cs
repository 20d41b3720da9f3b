/*
 * Boots a test game whose UI page scenes are built in code, then drives frames and simulated
 * keyboard input and checks the resulting state of menus, popups, overlays, lists, prompts and the
 * HUD. Each test passes Boot or BootWithSignIn tuples naming the owning UI system, the loading
 * group, the scene name and a builder that creates the scene's objects, and nothing runs until
 * Start. Page ids are hashes of scene names, so the id a builder sets and the name later given to
 * Forward or MenuPage must match. Transitions, popup swaps and overlay closes settle over frames,
 * so tests advance with EngineLoop.RunFrame or RunUntil before asserting. Dispose shuts down
 * whatever game a test booted and releases that test's profile folder.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Engine;
using Engine.UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The menus' own jobs: the ui scene's systems and loading groups as the boot starts them,
    /// menu navigation, the lead's input through selection to actions, the overlays that follow
    /// the menus, translated texts, the popup queue, the scrolling lists, the popups built from
    /// trigger assets and the choice of the frontend world scene.
    /// </summary>
    [Collection("Engine")]
    public class UiTests : IDisposable
    {
        /// <summary>
        /// Popup page with a fixed id; NewPopup aims its data at that id, and StartPopups fetches
        /// the page by it, so popup data added in these tests lands on this one page.
        /// </summary>
        private class TestPopupPage : PopupPage
        {
            /// <summary>
            /// Computed once for the type; a PopupData whose PageId differs from this would not be
            /// routed here.
            /// </summary>
            public static readonly int c_pageId = HashUtils.HashString("PP_UiTest");

            public override int GetPageId()
            {
                return c_pageId;
            }
        }

        /// <summary>
        /// Overlay page whose id is set per instance, so two overlays in one test can share the
        /// class and still register under distinct ids.
        /// </summary>
        private class TestOverlayPage : OverlayPage
        {
            /// <summary>
            /// Stays 0 unless the scene builder assigns it; the overlay test assigns the hash of
            /// each scene's own name.
            /// </summary>
            public int m_pageId;

            public override int GetPageId()
            {
                return m_pageId;
            }
        }

        /// <summary>
        /// Menu page with a settable id; every builder in these tests replaces the default with the
        /// hash of its own scene name, which is what Forward and MenuPage look up.
        /// </summary>
        private class TestMenuPage : MenuPage
        {
            public int m_pageId = HashUtils.HashString("MP_UiTest");

            public override int GetPageId()
            {
                return m_pageId;
            }
        }

        /// <summary>
        /// Entry description that carries only the index given to the base constructor; the list
        /// tests add one per index to a StandardListContentProvider.
        /// </summary>
        private class TestEntryDescription : ListEntryDescription
        {
            public TestEntryDescription(int index) : base(index)
            {
            }

            /// <summary>
            /// Returns true for every index, so no description in these tests counts as invalid.
            /// </summary>
            public override bool IsValid()
            {
                return true;
            }
        }

        /// <summary>
        /// A row that keeps the index of the entry it was last given, -1 for none.
        /// </summary>
        private class TestEntry : ListEntry
        {
            public int m_shownIndex = -1;

            /// <summary>
            /// Runs the base refresh first, then records the index of the description the row now
            /// holds, so the scrolling test can read which entry landed on which row.
            /// </summary>
            public override void Refresh()
            {
                base.Refresh();
                // A row given no description records -1, the same as a row that was never
                // refreshed.
                m_shownIndex = m_description != null ? m_description.Index : -1;
            }
        }

        /// <summary>
        /// Set only by Boot; the HUD test runs through TestLevel instead, so for it this stays
        /// null.
        /// </summary>
        private TestGame m_game;
        /// <summary>
        /// Created when each test's instance is constructed (xUnit builds a new instance per test),
        /// so every test gets its own profile folder, which Dispose releases.
        /// </summary>
        private readonly IDisposable m_profileFolder = OwnProfileFolder();

        /// <summary>
        /// A run of the player ends with the test: it quits, and the process forgets what it kept
        /// of the run.
        /// </summary>
        public void Dispose()
        {
            // Null when the test never booted a game, so only a booted game is disposed.
            if (m_game != null)
            {
                m_game.Dispose();
            }
            // Called with both flags false, the reverse of the running, logged-off client that
            // BootWithSignIn sets up, and after the game itself is gone.
            Steamworks.SteamAPI.StandInClient(false, false);
            m_profileFolder.Dispose();
        }

        /// <summary>
        /// A run of the game from the start with the "ui" scene (the ui sounds, the screen fade,
        /// and the ui systems, each with a loading group of every kind listing the page scenes
        /// given for it) and the game assets; started by the test.
        /// </summary>
        private TestGame Boot(params (Type system, UiLoadingGroup.ELoadGroup group, string scene, Action build)[] pages)
        {
            // Stored before the pages are added so that Dispose can release the game even if a
            // later step or assertion throws.
            m_game = new TestGame();
            // Each tuple adds one page scene: the system that owns the page, the group it loads
            // with, the scene name and the builder that creates its objects.
            foreach (var page in pages)
            {
                m_game.WithPage(page.system, page.group, page.scene, page.build);
            }
            return m_game;
        }

        /// <summary>
        /// The frontend is up, and the screen's fade into it is over (no page takes input while
        /// the screen fades).
        /// </summary>
        private static bool FrontendUp()
        {
            // The manager is checked for null first, so this predicate can be evaluated before the
            // game state manager exists during the boot.
            return GameStateManager.Instance() != null && GameStateManager.Instance().GetCurrentGameState() is GameStateFrontend && !EngineUiModule.Instance().IsUIFadeFading();
        }

        /// <summary>
        /// A run of the game with the test's pages and the frontend's way in (the boot, press
        /// start and home pages), the store client running, its account not logged on (the test's
        /// own call).
        /// </summary>
        private TestGame BootWithSignIn(params (Type system, UiLoadingGroup.ELoadGroup group, string scene, Action build)[] pages)
        {
            // Set before Boot so the client is already running, with its account logged off, when
            // the game starts.
            Steamworks.SteamAPI.StandInClient(true, false);
            // The frontend's way-in pages are added after the test's own pages.
            return Boot(pages).WithStartPages().WithHomePage();
        }

        /// <summary>
        /// The lead presses start on the keyboard and goes on offline to the home page, then on to
        /// the test's page.
        /// </summary>
        private static void SignInAndOpen(string page)
        {
            // Leaves the lead on the home page; Forward then pushes the test's page by the hash of
            // its scene name, which must equal the m_pageId its builder set.
            TestGame.PressStartOffline();
            MenuSystem.Instance().Forward(HashUtils.HashString(page));
        }

        /// <summary>
        /// The game with the popup system's one popup page, in the persistent group; returns the
        /// page.
        /// </summary>
        private TestPopupPage StartPopups()
        {
            // The one popup page loads with the persistent group; Start waits for FrontendUp, and
            // the page is then fetched from the popup system by its fixed id.
            Boot((typeof(PopupSystem), UiLoadingGroup.ELoadGroup.Persistent, "PP_UiTest", () => new GameObject("PP_UiTest").AddComponent<TestPopupPage>())).Start(FrontendUp);
            return (TestPopupPage)PopupSystem.Instance().GetPageById(TestPopupPage.c_pageId);
        }

        /// <summary>
        /// Popup data for TestPopupPage with a given priority; the tests below treat the larger
        /// number as the higher priority, 5 outranking 1.
        /// </summary>
        private static PopupData NewPopup(int priority)
        {
            PopupData data = new PopupData();
            data.PageId = TestPopupPage.c_pageId;
            data.Priority = priority;
            return data;
        }

        /// <summary>
        /// Traces a bump and a return: low shows at once, high replaces it on the page, and
        /// removing high brings low back from the queue.
        /// </summary>
        [Fact]
        public void Popups_AHigherPriorityPopupBumpsTheOneShownWhichComesBackAfterIt()
        {
            TestPopupPage page = StartPopups();
            PopupSystem popups = PopupSystem.Instance();

            PopupData low = NewPopup(1);
            PopupData high = NewPopup(5);
            // With nothing shown, the popup appears on the page at once, without a frame being
            // run.
            popups.Add(low, null);
            Assert.Same(page, popups.Get());
            Assert.Same(low, page.Data);
            Assert.Equal(UiPage.EState.eState_On, page.State);

            popups.Add(high, null);
            // Two frames are run before the page shows the higher-priority data, so the swap does
            // not happen inside Add.
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Same(high, page.Data);
            Assert.Equal(UiPage.EState.eState_On, page.State);

            // Two more frames after Remove: the page shows the low popup again, and a queue count
            // of 0 means it was the only one waiting.
            popups.Remove(high, null);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Same(low, page.Data);
            Assert.Equal(0, popups.GetQueueCount());
        }

        [Fact]
        public void Popups_ALowerPriorityPopupWaitsForTheOneShown()
        {
            TestPopupPage page = StartPopups();
            PopupSystem popups = PopupSystem.Instance();

            PopupData high = NewPopup(5);
            PopupData low = NewPopup(1);
            // The high popup is added first, so the low one arrives while a higher priority is
            // already shown and goes to the queue, at index 0, instead of onto the page.
            popups.Add(high, null);
            popups.Add(low, null);
            EngineLoop.RunFrame();

            Assert.Same(high, page.Data);
            Assert.Same(low, popups.GetQueue(0));
        }

        [Fact]
        public void Overlays_OpenTogetherAndAClosedOneLeavesTheOthersOpen()
        {
            int hudId = HashUtils.HashString("OP_UiTestHud");
            int clockId = HashUtils.HashString("OP_UiTestClock");
            // The builders are Actions, so each assignment to m_pageId is evaluated only to set
            // the new page's id: one overlay registers under hudId, the other under clockId.
            Boot((typeof(OverlaySystem), UiLoadingGroup.ELoadGroup.Frontend, "OP_UiTestHud", () => new GameObject("OP_UiTestHud").AddComponent<TestOverlayPage>().m_pageId = hudId),
                (typeof(OverlaySystem), UiLoadingGroup.ELoadGroup.Frontend, "OP_UiTestClock", () => new GameObject("OP_UiTestClock").AddComponent<TestOverlayPage>().m_pageId = clockId)).Start(FrontendUp);
            OverlaySystem overlays = OverlaySystem.Instance();

            // Both overlays open with no frame run in between, and the second open leaves the
            // first open.
            overlays.Open(hudId, null);
            overlays.Open(clockId, null);
            Assert.True(overlays.IsPageOpen(hudId));
            Assert.True(overlays.IsPageOpen(clockId));

            // One frame after Close, the closed overlay's object is inactive and the open list
            // holds only the clock.
            overlays.Close(hudId, null);
            EngineLoop.RunFrame();

            Assert.False(overlays.IsPageOpen(hudId));
            Assert.True(overlays.IsPageOpen(clockId));
            Assert.Single(overlays.GetOpenPages());
            Assert.False(overlays.GetPageById(hudId).gameObject.activeSelf);
        }

        [Fact]
        public void Popups_ADialogueTriggerGivesItsTextsAndOptionsThatCloseThePopup()
        {
            EngineLoop.Reset();
            UI.PT_Dialogue dialogue = ScriptableObject.CreateInstance<UI.PT_Dialogue>();
            dialogue.PopupId = TestPopupPage.c_pageId;
            dialogue.Priority = 7;
            dialogue.TitleText = "Quit?";
            dialogue.BodyText = "Progress is kept.";
            dialogue.Option1Text = "Yes";
            dialogue.Option2Text = "No";
            UiAction_DynamicCallback yes = ScriptableObject.CreateInstance<UiAction_DynamicCallback>();
            dialogue.OnOption1Event = yes;

            // Built straight from the dialogue asset, with no game booted: the popup id, priority,
            // title and body are copied, and each option text gives one button.
            PopupData data = new PopupData(dialogue);

            Assert.Equal(TestPopupPage.c_pageId, data.PageId);
            Assert.Equal(7, data.Priority);
            Assert.Equal("Quit?", data.TextTitle);
            Assert.Equal("Progress is kept.", data.TextBody);
            Assert.Equal(2, data.GetNumButtons());
            // The first button carries the option 1 event as its action.
            Assert.Same(yes, data.GetButton(0).Action);
            Assert.Equal("No", data.GetButton(1).Text);
            // Flags is an int bit set, so the DismissableByButton bit is tested by masking; a
            // nonzero result means the flag is set.
            Assert.NotEqual(0, data.GetButton(1).Flags & (int)PopupSystem.EFlags.DismissableByButton);
            // Two option texts give buttons 0 and 1 only, so index 2 is not a valid button.
            Assert.False(data.GetButton(2).IsValid);
        }

        [Fact]
        public void ScrollingList_KeepsTheCurrentEntryAboveTheSubPanelAndHidesRowsWithNoEntry()
        {
            UiListDescription listDescription = null;
            TestEntry[] rows = new TestEntry[5];
            // The builder runs while the game starts, filling the captured locals; listDescription
            // and the rows stay null until then.
            Boot((typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, "MP_UiTestScroll", () =>
            {
                TestMenuPage page = new GameObject("MP_UiTestScroll").AddComponent<TestMenuPage>();
                page.m_pageId = HashUtils.HashString("MP_UiTestScroll");
                GameObject listObject = new GameObject("List");
                listObject.transform.SetParent(page.transform);
                listDescription = listObject.AddComponent<UiListDescription>();
                for (int i = 0; i < rows.Length; ++i)
                {
                    rows[i] = (TestEntry)NewRow(listObject, "Row" + i);
                }
                // Five rows show the ten entries added below, so the list has to scroll.
                listDescription.m_listEntries = rows;
            })).Start(FrontendUp);
            // The page must be on before the list instance is used, so the test waits for its
            // state rather than a fixed number of frames.
            MenuSystem.Instance().Forward(HashUtils.HashString("MP_UiTestScroll"));
            RunUntil(() => MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);

            StandardListContentProvider provider = new StandardListContentProvider();
            for (int i = 0; i < 10; ++i)
            {
                provider.Add(new TestEntryDescription(i));
            }
            // The cast holds for this list description; SubPanelBottomOffset is set on the
            // scrolling list itself.
            ScrollingList list = (ScrollingList)listDescription.GetListInstance();
            list.SetContentProvider(provider);
            list.SubPanelBottomOffset = 1;

            // With five rows and a bottom offset of 1, the current entry may sit on row 3 at the
            // lowest; 6 - 3 = 3 is the first visible index, so row 3 shows entry 6 and row 4 shows
            // entry 7.
            list.CurrentIndex = 6;
            Assert.Equal(3, list.FirstVisibleItemIndex);
            Assert.Equal(6, rows[3].m_shownIndex);
            Assert.Equal(6, list.CurrentEntry.Index);

            // Moving back to entry 1 scrolls up until it is the first visible entry, rather than
            // keeping the earlier first index of 3.
            list.CurrentIndex = 1;
            Assert.Equal(1, list.FirstVisibleItemIndex);

            // The ten entries are replaced by two while the current index is 1.
            provider.Clear();
            provider.Add(new TestEntryDescription(0));
            provider.Add(new TestEntryDescription(1));
            // The page updates its list.
            EngineLoop.RunFrame();
            // The index stays 1, now the last entry; row 1 shows it and row 2, which has no entry,
            // is hidden.
            Assert.Equal(1, list.CurrentIndex);
            Assert.Equal(1, rows[1].m_shownIndex);
            Assert.False(rows[2].gameObject.activeSelf);
        }

        [Fact]
        public void WorldScenes_TheSceneOfTheLevelIsOpenedRatherThanARandomOne()
        {
            // No level has been played, so the level's scene is the blank one; the frontend opens it
            // as it starts.
            Boot((typeof(FrontendWorldSceneSystem), UiLoadingGroup.ELoadGroup.Frontend, "WS_Blank", () => new GameObject("WS_Blank").AddComponent<UiFrontendWorldScene>()),
                (typeof(FrontendWorldSceneSystem), UiLoadingGroup.ELoadGroup.Frontend, "WS_Other", () => new GameObject("WS_Other").AddComponent<UiFrontendWorldScene>())).Start(FrontendUp);
            // Both world scenes load with the frontend group; only the scene chosen as current is
            // checked.
            FrontendWorldSceneSystem worldScenes = FrontendWorldSceneSystem.Instance();

            // The current scene must be the blank one and its object active.
            UiFrontendWorldScene current = worldScenes.GetCurrentScene();
            Assert.NotNull(current);
            Assert.Equal("WS_Blank", current.gameObject.scene.name);
            Assert.True(current.gameObject.activeSelf);
        }

        [Fact]
        public void LoadingGroups_UnloadingTheBootGroupShutsItsPageDownAndTakesItOutOfTheMenus()
        {
            // Start waits only until the boot page is registered with the menu system, not for the
            // frontend to be up.
            Boot((typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Boot, "MP_Boot", () => new GameObject("MP_Boot").AddComponent<UI.MP_Boot>()))
                .Start(() => MenuSystem.Instance() != null && MenuSystem.Instance().GetPageById(UI.MP_Boot.c_pageId) != null);
            MenuSystem menus = MenuSystem.Instance();
            // A loaded page refers back to the system that registered it.
            Assert.Same(menus, menus.GetPageById(UI.MP_Boot.c_pageId).UiSystem);

            // Two frames are run after the unload request; by then the page is gone from the menu
            // system, its scene is no longer loaded, and the group reports not loaded.
            EngineUiModule.Instance().UnloadGroups(UiLoadingGroup.ELoadGroup.Boot);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            Assert.Null(menus.GetPageById(UI.MP_Boot.c_pageId));
            Assert.False(GameManager.Instance().IsSceneLoaded("MP_Boot"));
            Assert.True(EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.Boot, UiLoadingGroup.ELoadState.eNotLoaded));
        }

        /// <summary>
        /// A menu page scene: the page, whose transitions wait for the screen fade (covered to
        /// close, clear to open).
        /// </summary>
        private static (Type, UiLoadingGroup.ELoadGroup, string, Action) MenuPageScene(string name, bool showVoipInfo = false)
        {
            // The builder gives the page the hash of its scene name as its id, so Forward and
            // MenuPage can find it by the same name.
            return (typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, name, () =>
            {
                TestMenuPage page = new GameObject(name).AddComponent<TestMenuPage>();
                page.m_pageId = HashUtils.HashString(name);
                // Only the voice overlay test passes true, making its page the one whose opening
                // also opens OP_Voip.
                page.m_showVoipInfo = showVoipInfo;
                page.m_bidirectionalTransitionDescription = new PageTransitionDescription();
                page.m_bidirectionalTransitionDescription.FullScreenFadeOnWithClose = true;
                page.m_bidirectionalTransitionDescription.FullScreenFadeOffWithOpen = true;
            });
        }

        /// <summary>
        /// Looks the page up by the hash of its scene name; casting a null reference is allowed, so
        /// an unregistered page gives null, which the boot test's wait relies on.
        /// </summary>
        private static TestMenuPage MenuPage(string name)
        {
            return (TestMenuPage)MenuSystem.Instance().GetPageById(HashUtils.HashString(name));
        }

        [Fact]
        public void Menus_TheNextPageOpensOnceTheScreenIsCoveredAndBackReturnsAlongTheHistory()
        {
            // Three menu pages of the same kind, each fading the screen on with close and off with
            // open.
            Boot(MenuPageScene("MP_UiTestA"), MenuPageScene("MP_UiTestB"), MenuPageScene("MP_UiTestC")).Start(FrontendUp);
            MenuSystem menus = MenuSystem.Instance();
            TestMenuPage a = MenuPage("MP_UiTestA");
            TestMenuPage b = MenuPage("MP_UiTestB");
            TestMenuPage c = MenuPage("MP_UiTestC");
            // Once the first page is on, the fade is fully off again.
            menus.Forward(a.m_pageId);
            RunUntil(() => a.State == UiPage.EState.eState_On);
            Assert.True(EngineUiModule.Instance().IsUIFadeFullyOff());
            // The pages the game went through before.
            List<MenuPageHistory> historyBeforeA = new List<MenuPageHistory>(menus.GetMenuPageHistory());

            // One frame after Forward, a is transitioning off while b is still off: b opens only
            // after the screen has been covered.
            menus.Forward(b.m_pageId);
            EngineLoop.RunFrame();
            Assert.Equal(UiPage.EState.eState_TransitionOff, a.State);
            Assert.Equal(UiPage.EState.eState_Off, b.State);
            // When b is on, a's object is inactive and the fade is fully off again.
            RunUntil(() => b.State == UiPage.EState.eState_On);
            Assert.False(a.gameObject.activeSelf);
            Assert.True(EngineUiModule.Instance().IsUIFadeFullyOff());

            // c is pushed and then Back pops it, returning to b along the history.
            menus.Forward(c.m_pageId);
            RunUntil(() => c.State == UiPage.EState.eState_On);
            menus.Back();
            RunUntil(() => b.State == UiPage.EState.eState_On);
            Assert.Same(b, menus.GetCurrentPage());

            // A page in the history is gone back to, not forward.
            menus.Forward(a.m_pageId);
            RunUntil(() => a.State == UiPage.EState.eState_On);
            Assert.Same(a, menus.GetCurrentPage());
            // The history, compared element by element, matches the snapshot taken when a first
            // opened, so going forward to a page already in the history unwinds to it instead of
            // adding to the history.
            Assert.Equal(historyBeforeA, menus.GetMenuPageHistory());
        }

        /// <summary>
        /// Each button gets a RectTransform and a local height, so navigation has positions to go
        /// by: the tests place a second button lower and expect DownArrow to reach it.
        /// </summary>
        private static UiButton NewButton(GameObject page, string name, float y)
        {
            GameObject buttonObject = new GameObject(name);
            buttonObject.AddComponent<RectTransform>();
            buttonObject.transform.SetParent(page.transform);
            buttonObject.transform.localPosition = new Vector3(0.0f, y, 0.0f);
            return buttonObject.AddComponent<UiButton>();
        }

        [Fact]
        public void Input_TheLeadsPadMovesTheSelectionDownAndItsAButtonRunsTheSelectedButtonsAction()
        {
            int nextPageId = HashUtils.HashString("MP_UiTestNext");
            UiButton top = null;
            UiButton below = null;
            // Signed in through the start and home pages, so the lead's input drives the page; the
            // page takes input events.
            BootWithSignIn(MenuPageScene("MP_UiTestNext"), (typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, "MP_UiTestButtons", () =>
            {
                GameObject pageObject = new GameObject("MP_UiTestButtons");
                TestMenuPage page = pageObject.AddComponent<TestMenuPage>();
                page.m_pageId = HashUtils.HashString("MP_UiTestButtons");
                page.m_hasInputEvents = true;
                top = NewButton(pageObject, "Top", 0.0f);
                below = NewButton(pageObject, "Below", -200.0f);
                // Only the lower button maps A, so A leads to the next page only once the
                // selection has moved down.
                below.m_inputActionMappings.Add(MapAction(page, "A", ForwardTo("MP_UiTestNext")));
                page.m_firstUISelectableForNavInput = top;
            })).Start(FrontendUp);
            SignInAndOpen("MP_UiTestButtons");
            UiPage buttons = MenuSystem.Instance().GetCurrentPage();
            // Selection starts on the page's first selectable, the top button.
            Assert.Same(top, buttons.CurrentSelectable);

            // Press and release are each followed by a frame before the selection is checked; the
            // lower button is then both selected and highlighted.
            Input.Press(KeyCode.DownArrow);
            EngineLoop.RunFrame();
            Input.Release(KeyCode.DownArrow);
            EngineLoop.RunFrame();
            Assert.Same(below, buttons.CurrentSelectable);
            Assert.Equal(UiSelectable.SelectionState.Highlighted, below.currentSelectionState);

            // Return acts as the pad's A here, running the selected button's mapping to the next
            // page.
            Input.Press(KeyCode.Return);
            EngineLoop.RunFrame();
            Input.Release(KeyCode.Return);
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == nextPageId);
        }

        [Fact]
        public void Overlays_TheVoiceOverlayIsOpenWhileTheCurrentMenuPageShowsVoiceInfo()
        {
            // The talk page is the only one built with showVoipInfo true; the voice overlay has
            // its indicator and loading objects as children.
            Boot(MenuPageScene("MP_UiTestA"), MenuPageScene("MP_UiTestTalk", true), (typeof(OverlaySystem), UiLoadingGroup.ELoadGroup.Frontend, "OP_Voip", () =>
            {
                UI.OP_Voip voip = new GameObject("OP_Voip").AddComponent<UI.OP_Voip>();
                voip.m_voipIndicatorObject = new GameObject("Indicator");
                voip.m_voipIndicatorObject.transform.SetParent(voip.transform);
                voip.m_voipIndicatorLoadingObject = new GameObject("LoadingIndicator");
                voip.m_voipIndicatorLoadingObject.transform.SetParent(voip.transform);
            })).Start(FrontendUp);
            MenuSystem menus = MenuSystem.Instance();
            OverlaySystem overlays = OverlaySystem.Instance();
            menus.Forward(HashUtils.HashString("MP_UiTestA"));
            RunUntil(() => MenuPage("MP_UiTestA").State == UiPage.EState.eState_On);
            // A page that does not show voice info leaves the voice overlay closed.
            Assert.False(overlays.IsPageOpen(UI.OP_Voip.c_pageId));

            menus.Forward(HashUtils.HashString("MP_UiTestTalk"));
            RunUntil(() => overlays.IsPageOpen(UI.OP_Voip.c_pageId));
            Assert.True(overlays.GetPageById(UI.OP_Voip.c_pageId).gameObject.activeSelf);

            // Going back to a page without voice info closes the overlay again.
            menus.Back();
            RunUntil(() => !overlays.IsPageOpen(UI.OP_Voip.c_pageId));
        }

        [Fact]
        public void Boot_OpensTheTranslatedBootPageAndThePromptsOnceItsGroupsAreLoadedThenLoadsTheFrontend()
        {
            UiText title = null;
            string languageFile = null;
            // The finally block deletes the language file the test writes.
            try
            {
                TestGame game = Boot((typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Boot, "MP_Boot", () =>
                    {
                        UI.MP_Boot boot = new GameObject("MP_Boot").AddComponent<UI.MP_Boot>();
                        // The version text is not translated, so its raw text is what appears.
                        boot.m_gameVersionNumber = NewText(boot.gameObject, "Version");
                        boot.m_gameVersionNumber.m_requiresTranslation = false;
                        boot.m_serverName = NewText(boot.gameObject, "Server");
                        // The title holds the key lng_back and shows in upper case.
                        title = NewText(boot.gameObject, "Title");
                        title.rawText = "lng_back";
                        title.m_case = UiText.ECase.Upper;
                    }),
                    PromptOverlayScene(null),
                    MenuPageScene("MP_UiTestFrontend"));
                // Written after the scenes are listed and before Start, mapping lng_back to Back
                // in English; with the upper case set on the title, the page shows BACK.
                languageFile = WriteLanguageFile("English", "lng_back", "Back");
                // Start waits until the boot page is current, before the prompts or the frontend.
                game.Start(() => MenuSystem.Instance() != null && MenuSystem.Instance().GetCurrentPageId() == UI.MP_Boot.c_pageId);
                UI.MP_Boot boot = (UI.MP_Boot)MenuSystem.Instance().GetCurrentPage();
                Assert.Equal(UiPage.EState.eState_On, boot.State);
                Assert.Equal("135923.5", boot.m_gameVersionNumber.text);
                // The page's title, woken when it opened, in the language loaded with the assets.
                Assert.Equal("BACK", title.text);
                // The prompts open once the persistent group and the assets are loaded.
                RunUntil(() => OverlaySystem.Instance().IsPageOpen(UI.OP_ButtonPrompt.c_pageId));
                // The boot page stays current while the prompt overlay opens over it.
                Assert.Same(boot, MenuSystem.Instance().GetCurrentPage());

                // Then the game goes on to load the frontend, whose page exists once the fade is
                // fully off, with no errors logged on the way.
                RunUntil(() => GameStateManager.Instance().GetCurrentGameState() is GameStateLoadingFrontend);
                RunUntil(() => MenuPage("MP_UiTestFrontend") != null && EngineUiModule.Instance().IsUIFadeFullyOff());
                Assert.Empty(m_game.Errors);
            }
            finally
            {
                System.IO.File.Delete(languageFile);
            }
        }

        /// <summary>
        /// The prompt overlay's scene, in the persistent group: the page with its prompt texts
        /// and icons.
        /// </summary>
        private static (Type, UiLoadingGroup.ELoadGroup, string, Action) PromptOverlayScene(Action<UI.OP_ButtonPrompt> built)
        {
            // Loaded with the persistent group, so the prompt overlay is present whichever menu
            // page is current.
            return (typeof(OverlaySystem), UiLoadingGroup.ELoadGroup.Persistent, "OP_ButtonPrompt", () =>
            {
                UI.OP_ButtonPrompt prompts = new GameObject("OP_ButtonPrompt").AddComponent<UI.OP_ButtonPrompt>();
                // Every slot up to MaxPrompts gets a text and an icon, each a child of the page,
                // so no slot the overlay fills is left empty.
                for (int i = 0; i < (int)UI.OP_ButtonPrompt.EConstants.MaxPrompts; ++i)
                {
                    prompts.m_textArray[i] = NewText(prompts.gameObject, "Prompt" + i);
                    GameObject icon = new GameObject("Icon" + i);
                    icon.transform.SetParent(prompts.transform);
                    prompts.m_imageArray[i] = icon.AddComponent<UiImage>();
                }
                // Lets a test keep the built page, as the prompt test does; null keeps nothing.
                if (built != null)
                {
                    built(prompts);
                }
            });
        }

        /// <summary>
        /// Creates a named child holding a UiText under the given parent.
        /// </summary>
        private static UiText NewText(GameObject parent, string name)
        {
            GameObject textObject = new GameObject(name);
            textObject.transform.SetParent(parent.transform);
            return textObject.AddComponent<UiText>();
        }

        /// <summary>
        /// Adds the action to the page's actions, mapped to the input as a page scene maps it.
        /// </summary>
        private static UiInput.UiInputToActionMapping MapAction(UiPage page, string input, UiAction action)
        {
            // The action is added to the page's actions before its id is taken from the list's
            // count, so ids start at 1 and each equals the action's position plus one.
            page.PageActions.Add(action);
            action.ActionId = page.PageActions.Count;
            UiInput.UiInputToActionMapping mapping = new UiInput.UiInputToActionMapping();
            // The input is referred to by the hash of its name, such as A, B, LB or RB, and the
            // mapping points at the action through its id.
            mapping.m_inputTypeHashId = HashUtils.HashString(input);
            mapping.m_actionHashId = action.ActionId;
            return mapping;
        }

        private static UiAction_MenuForward ForwardTo(string pageName, string promptText = null)
        {
            // A forward action to the page whose id is the hash of the given name.
            UiAction_MenuForward forward = ScriptableObject.CreateInstance<UiAction_MenuForward>();
            forward.TargetPageId = HashUtils.HashString(pageName);
            // The prompt overlay shows this text for the action; null by default, and the prompt
            // test sets lng_select.
            forward.PromptText = promptText;
            return forward;
        }

        [Fact]
        public void Input_TheLeftBumperRunsThePagesLBActionNotItsRBAction()
        {
            // One page maps LB to the left page and RB to the right page, at page level, so
            // neither needs a selected button.
            BootWithSignIn(MenuPageScene("MP_UiTestLeft"), MenuPageScene("MP_UiTestRight"), (typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, "MP_UiTestTabs", () =>
            {
                TestMenuPage page = new GameObject("MP_UiTestTabs").AddComponent<TestMenuPage>();
                page.m_pageId = HashUtils.HashString("MP_UiTestTabs");
                page.m_hasInputEvents = true;
                page.m_pageInputActionMappings.Add(MapAction(page, "LB", ForwardTo("MP_UiTestLeft")));
                page.m_pageInputActionMappings.Add(MapAction(page, "RB", ForwardTo("MP_UiTestRight")));
            })).Start(FrontendUp);
            SignInAndOpen("MP_UiTestTabs");

            // The keyboard's left bumper key.
            Input.Press(KeyCode.Q);
            EngineLoop.RunFrame();
            Input.Release(KeyCode.Q);

            // The test waits for any page change, then checks that it went to the left page and
            // not the right one.
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() != HashUtils.HashString("MP_UiTestTabs"));
            Assert.Equal(HashUtils.HashString("MP_UiTestLeft"), MenuSystem.Instance().GetCurrentPageId());
        }

        [Fact]
        public void Popups_TheLeadMovesToADialoguesSecondOptionAndPressesItWhichRunsItsActionAndClosesThePopup()
        {
            // Signed in with the dialogue popup and no pages of the test's own.
            BootWithSignIn().WithDialoguePopup().Start(FrontendUp);
            TestGame.PressStartOffline();
            UI.PP_DialogueSmall page = (UI.PP_DialogueSmall)PopupSystem.Instance().GetPageById(UI.PP_DialogueSmall.c_pageId);
            // The page has three option buttons; with two option texts the third is inactive and
            // selection starts on the first.
            UiButton[] options = { page.m_option1Button, page.m_option2Button, page.m_option3Button };
            UI.PT_Dialogue dialogue = ScriptableObject.CreateInstance<UI.PT_Dialogue>();
            dialogue.PopupId = UI.PP_DialogueSmall.c_pageId;
            dialogue.Option1Text = "Yes";
            dialogue.Option2Text = "No";
            bool chosen = false;
            UiAction_DynamicCallback no = ScriptableObject.CreateInstance<UiAction_DynamicCallback>();
            no.Callback = () => chosen = true;
            dialogue.OnOption2Event = no;
            // Trigger returns true for this dialogue, and the popup system then shows its page.
            Assert.True(PopupSystem.Trigger(dialogue));
            UiPage popup = PopupSystem.Instance().Get();
            Assert.Same(options[0], popup.CurrentSelectable);
            Assert.False(options[2].gameObject.activeSelf);

            // The options stand side by side.
            TestGame.Press(KeyCode.RightArrow);
            Assert.Same(options[1], popup.CurrentSelectable);
            // Return presses option 2, whose callback sets chosen; the popup then closes and its
            // page's object goes inactive.
            TestGame.Press(KeyCode.Return);

            Assert.True(chosen);
            Assert.False(PopupSystem.Instance().IsPopupOpen());
            Assert.False(popup.gameObject.activeSelf);
        }

        [Fact]
        public void Overlays_ThePromptsShowTheSelectedButtonsAndItsPagesActionsWithTheKeyboardsIcons()
        {
            UI.OP_ButtonPrompt prompts = null;
            UiButton select = null;
            UiButton plain = null;
            UiInputProperties icons = TestGame.Asset<UiInputProperties>("UiInput");
            // The keyboard's icons are in the asset's fifth set.
            UiButtonIcons keyboardIcons = ((UiButtonIconArray)typeof(UiInputProperties).GetField("m_array", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(icons))[4];
            // Fresh sprites in the A and B slots let the test check by identity which icon each
            // prompt shows.
            Sprite enter = new Sprite();
            Sprite escape = new Sprite();
            keyboardIcons.ButtonSprites[(int)UiInputIcons.A] = enter;
            keyboardIcons.ButtonSprites[(int)UiInputIcons.B] = escape;
            // The prompt overlay's builder hands its page to the test; the page maps B to back
            // with lng_back and A on its first button to a forward with lng_select.
            BootWithSignIn(
                PromptOverlayScene(page => prompts = page),
                (typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, "MP_UiTestPrompts", () =>
                {
                    TestMenuPage page = new GameObject("MP_UiTestPrompts").AddComponent<TestMenuPage>();
                    page.m_pageId = HashUtils.HashString("MP_UiTestPrompts");
                    page.m_hasInputEvents = true;
                    UiAction_MenuBack back = ScriptableObject.CreateInstance<UiAction_MenuBack>();
                    back.PromptText = "lng_back";
                    page.m_pageInputActionMappings.Add(MapAction(page, "B", back));
                    select = NewButton(page.gameObject, "Select", 0.0f);
                    select.m_inputActionMappings.Add(MapAction(page, "A", ForwardTo("MP_UiTestNext", "lng_select")));
                    plain = NewButton(page.gameObject, "Plain", -200.0f);
                    page.m_firstUISelectableForNavInput = select;
                })).WithAssets(icons).Start(FrontendUp);
            SignInAndOpen("MP_UiTestPrompts");
            // One more frame after the page opens before the prompt overlay is checked.
            EngineLoop.RunFrame();
            Assert.True(OverlaySystem.Instance().IsPageOpen(UI.OP_ButtonPrompt.c_pageId));

            // The selected button's prompt comes first, then the page's, and the third slot is
            // empty and hidden.
            Assert.Equal(new[] { "lng_select", "lng_back", "" }, new[] { prompts.m_textArray[0].rawText, prompts.m_textArray[1].rawText, prompts.m_textArray[2].rawText });
            Assert.Same(enter, prompts.m_imageArray[0].sprite);
            Assert.Same(escape, prompts.m_imageArray[1].sprite);
            Assert.False(prompts.m_textArray[2].gameObject.activeSelf);

            // The button below has no action of its own: only the page's remains.
            TestGame.Press(KeyCode.DownArrow);
            Assert.Same(plain, MenuSystem.Instance().GetCurrentPage().CurrentSelectable);
            // On the plain button only the page's back prompt remains: it moves to slot 0 with its
            // icon and slot 1 is hidden.
            Assert.Equal("lng_back", prompts.m_textArray[0].rawText);
            Assert.Same(escape, prompts.m_imageArray[0].sprite);
            Assert.False(prompts.m_textArray[1].gameObject.activeSelf);
        }

        /// <summary>
        /// A prompt with a text and an icon as children, as the small prompt popup expects in its
        /// single, left and right slots.
        /// </summary>
        private static UI.UiSimpleButtonPrompt NewPrompt(GameObject page, string name)
        {
            GameObject promptObject = new GameObject(name);
            promptObject.transform.SetParent(page.transform);
            UI.UiSimpleButtonPrompt prompt = promptObject.AddComponent<UI.UiSimpleButtonPrompt>();
            prompt.m_text = NewText(promptObject, "Text");
            prompt.m_icon = new GameObject("Icon").AddComponent<UiImage>();
            prompt.m_icon.transform.SetParent(promptObject.transform);
            return prompt;
        }

        [Fact]
        public void Popups_AnErrorRaisedBeforeAnyoneLeadsShowsOnTheSmallPromptAndAnyPadAnswersIt()
        {
            // Only the small prompt popup is built and the game goes only to the frontend, so no
            // lead has signed in when the error is raised.
            Boot((typeof(PopupSystem), UiLoadingGroup.ELoadGroup.Persistent, "PP_PromptSmall", () =>
            {
                UI.PP_PromptSmall page = new GameObject("PP_PromptSmall").AddComponent<UI.PP_PromptSmall>();
                page.m_hasInputEvents = true;
                page.m_titleText = NewText(page.gameObject, "Title");
                page.m_bodyText = NewText(page.gameObject, "Body");
                page.m_singlePrompt = NewPrompt(page.gameObject, "Single");
                page.m_leftPrompt = NewPrompt(page.gameObject, "Left");
                page.m_rightPrompt = NewPrompt(page.gameObject, "Right");
                page.m_spinner = new GameObject("Spinner").AddComponent<UiImage>();
                page.m_spinner.transform.SetParent(page.transform);
            })).Start(FrontendUp);
            bool answered = false;

            // The error has a single option labelled lng_ok and answered by input A; its callback
            // sets answered.
            Assert.True(PopupSystem.TriggerError(10, EErrorId.FailedToFindPlatfom, "lng_ok", UiInput.EInputType.A, () => answered = true));
            UI.PP_PromptSmall prompt = Assert.IsType<UI.PP_PromptSmall>(PopupSystem.Instance().Get());
            // The title shows the text given for this error id.
            Assert.Equal("lng_error_failed_to_find_platform", prompt.m_titleText.text);
            // A single option uses the single prompt.
            Assert.True(prompt.m_singlePrompt.Valid);

            // Return answers the error although no lead has signed in, then the popup closes.
            TestGame.Press(KeyCode.Return);

            Assert.True(answered);
            Assert.False(PopupSystem.Instance().IsPopupOpen());
        }

        [Fact]
        public void Input_TheLeadsPadMovesDownAListAndPastItsLastEntryOnToTheButtonBelow()
        {
            UiListDescription list = null;
            UiButton below = null;
            // The list is the page's first selectable, with two rows, and a button sits below it.
            BootWithSignIn((typeof(MenuSystem), UiLoadingGroup.ELoadGroup.Frontend, "MP_UiTestList", () =>
            {
                TestMenuPage page = new GameObject("MP_UiTestList").AddComponent<TestMenuPage>();
                page.m_pageId = HashUtils.HashString("MP_UiTestList");
                page.m_hasInputEvents = true;
                GameObject listObject = new GameObject("List");
                listObject.AddComponent<RectTransform>();
                listObject.transform.SetParent(page.transform);
                list = listObject.AddComponent<UiListDescription>();
                // The list object has a RectTransform, as the buttons do, and the button is placed
                // 300 below it.
                list.m_listEntries = new ListEntry[] { NewRow(listObject, "Row0"), NewRow(listObject, "Row1") };
                below = NewButton(page.gameObject, "Below", -300.0f);
                page.m_firstUISelectableForNavInput = list;
            })).Start(FrontendUp);
            SignInAndOpen("MP_UiTestList");
            StandardListContentProvider provider = new StandardListContentProvider();
            provider.Add(new TestEntryDescription(0));
            provider.Add(new TestEntryDescription(1));
            UiList entries = list.GetListInstance();
            // The two entries are given to the list only after the page has opened.
            entries.SetContentProvider(provider);

            // The first DownArrow moves within the list, from entry 0 to entry 1, and the
            // selection stays on the list.
            Input.Press(KeyCode.DownArrow);
            EngineLoop.RunFrame();
            Input.Release(KeyCode.DownArrow);
            EngineLoop.RunFrame();
            Assert.Equal(1, entries.CurrentIndex);
            Assert.Same(list, MenuSystem.Instance().GetCurrentPage().CurrentSelectable);

            // At the last entry, DownArrow leaves the index at 1 and moves the selection on to the
            // button below.
            Input.Press(KeyCode.DownArrow);
            EngineLoop.RunFrame();
            Input.Release(KeyCode.DownArrow);
            EngineLoop.RunFrame();
            Assert.Equal(1, entries.CurrentIndex);
            Assert.Same(below, MenuSystem.Instance().GetCurrentPage().CurrentSelectable);
        }

        [Fact]
        public void Hud_APowerupsMeterFillsAsItsCooldownRuns()
        {
            // The level is run through TestLevel rather than Boot, so m_game stays null and
            // Dispose skips it.
            using (TestLevel level = new TestLevel())
            {
                // Races without weapons hand out powerups: one, fired while the pad's Y (the
                // keyboard's left shift) is held, whose one charge takes two seconds to cool down.
                GameDesign.GDConditionPadButton trigger = ScriptableObject.CreateInstance<GameDesign.GDConditionPadButton>();
                SetSerializedField(trigger, "m_button", CommonGamePad.CommonButtons.BUTTON_Y);
                // The press mode's enum is a nonpublic nested type named Mode, so it is found by
                // reflection and its IsHeld value parsed by name.
                SetSerializedField(trigger, "m_pressMode", Enum.Parse(typeof(GameDesign.GDConditionPadButton).GetNestedType("Mode", BindingFlags.NonPublic), "IsHeld"));
                GameDesign.GDCooldownPowerupStandard cooldown = ScriptableObject.CreateInstance<GameDesign.GDCooldownPowerupStandard>();
                // Two seconds between charges, which the meter check below halves.
                SetSerializedField(cooldown, "m_interChargeDuration", 2f);
                GameDesign.GDWeapon powerup = TestGame.Asset<GameDesign.GDWeapon>("Powerup");
                SetSerializedField(powerup, "m_activationInput", trigger);
                SetSerializedField(powerup, "m_cooldown", cooldown);
                GameDesign.GDWeaponEntry entry = new GameDesign.GDWeaponEntry();
                SetSerializedField(entry, "m_weapon", powerup);
                SetSerializedField(entry, "m_weaponType", GameDesign.GDWeaponType.Secondary);
                GameDesign.PowerupWeaponsProperties powerups = TestGame.Asset<GameDesign.PowerupWeaponsProperties>("Powerups");
                // The only entry in the powerup table, so the pickup can only hand out this
                // powerup.
                powerups.PowerupWeapons.Array = new[] { new GameDesign.PowerupWeaponEntry { DropWeight = 1f, AIDropWeight = 1f, FirstPositionMultiplier = 1f, LastPostionMultiplier = 1f, WeaponEntry = entry } };
                level.Game.WithAssets(powerups);
                // Weapons are turned off for races, which is what makes the race hand out
                // powerups.
                SetSerializedField(level.Game.Get<Gameplay.GameModeSpecificProperties>().RaceProperties, "m_enableWeapons", false);

                // The HUD's abilities of the first local player, with the powerup's indicator and
                // its recharge meter.
                UiImage recharge = null;
                // The game page and a HUD whose race indicator holds the first local player's
                // abilities, with the powerup's indicator in the secondary slot.
                level.WithInGamePage<UI.MP_Game>(typeof(MenuSystem), "MP_Game", 0)
                    .WithInGamePage<UI.OP_HUD>(typeof(OverlaySystem), "OP_HUD", 0, page =>
                    {
                        UI.GameModeIndicatorRace raceIndicator = TestLevel.Child<UI.GameModeIndicatorRace>(page, "RaceIndicator");
                        UI.UiAbilityGroupLocal abilities = TestLevel.Wired<UI.UiAbilityGroupLocal>(raceIndicator, "Player1Abilities");
                        UI.UiAbilityIndicator indicator = TestLevel.Wired<UI.UiAbilityIndicator>(abilities, "Secondary");
                        SetSerializedField(indicator, "m_weaponType", GameDesign.GDWeaponType.Secondary);
                        recharge = TestLevel.Child<UiImage>(indicator, "Recharge");
                        // The recharge image is the indicator's fill, the value the test reads.
                        SetSerializedField(indicator.StandardCooldownObjects, "m_rechargeFill", recharge);
                        ((UI.UiAbilityGroup.UiEntrantAbilities)typeof(UI.UiAbilityGroup).GetField("m_abilityIndicators", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(abilities))[(int)GameDesign.GDWeaponType.Secondary] = indicator;
                        // Only the first of the four local player slots has an abilities group;
                        // the rest stay null.
                        SetSerializedField(raceIndicator, "m_multiplayerAbilityGroups", new UI.UiAbilityGroupLocal[] { abilities, null, null, null });
                        page.m_gameModeIndicators[(int)Gameplay.EGameMode.Race] = raceIndicator;
                    })
                    .Launch(Gameplay.EGameMode.Race, false, 2);
                TestLevel.RunUntilLevelFlowIn(Gameplay.ELevelFlowState.Playing);
                RunUntil(() => OverlaySystem.Instance().IsPageOpen(UI.OP_HUD.c_pageId));
                // The lead drives through a powerup pickup.
                GameDesign.GDVehicleObject lead = Gameplay.EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
                // A custom pick-up event aimed at the vehicle itself, run with a copy of the
                // lead's context passed by ref, as if the lead drove through a pickup.
                GameDesign.GDActionCustomEvent pickUp = ScriptableObject.CreateInstance<GameDesign.GDActionCustomEvent>();
                SetSerializedField(pickUp, "m_eventType", GameDesign.GDActionCustomEvent.ECustomEvent.PickUpPowerup);
                SetSerializedField(pickUp, "m_affectedObject", GameDesign.GDObjectSelectorAny.Self);
                GameDesign.GDContext context = lead.Context;
                // One frame after the pickup, the vehicle's weapon component holds the powerup and
                // its cooldown is ready.
                pickUp.Execute(ref context);
                EngineLoop.RunFrame();
                GameDesign.GDCooldownPowerupStandardInstance charge = (GameDesign.GDCooldownPowerupStandardInstance)lead.GetComponentInChildren<GameDesign.GDWeaponComponent>().Cooldown;
                Assert.True(charge.IsReady());

                // Fired and held: halfway through its cooldown, the meter is half full.
                Input.Press(KeyCode.LeftShift);
                // With a 2 second cooldown, a timer at 1 second is the halfway point, 1 / 2 = 0.5,
                // which the 0.4 to 0.6 range allows with some slack.
                RunUntil(() => !charge.IsReady() && charge.CurrentTimer <= 1f);
                // One more frame lets the HUD read the timer into the fill.
                EngineLoop.RunFrame();
                Assert.InRange(recharge.fillAmount, 0.4f, 0.6f);
                Input.Release(KeyCode.LeftShift);
                Assert.Empty(level.Game.Errors);
            }
        }

        /// <summary>
        /// A TestEntry row as a child of the list's object, so it can report the index it last
        /// showed.
        /// </summary>
        private static ListEntry NewRow(GameObject list, string name)
        {
            GameObject rowObject = new GameObject(name);
            rowObject.transform.SetParent(list.transform);
            return rowObject.AddComponent<TestEntry>();
        }
    }
}
