using System;
using System.Collections.Generic;
using Engine;
using Engine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The menus' own jobs: the popup queue, the scrolling lists, the popups built from trigger
    /// assets and the choice of the frontend world scene.
    /// </summary>
    [Collection("Engine")]
    public class UiTests
    {
        private class TestPopupPage : PopupPage
        {
            public static readonly int c_pageId = HashUtils.HashString("PP_UiTest");

            public override int GetPageId()
            {
                return c_pageId;
            }
        }

        private class TestOverlayPage : OverlayPage
        {
            public int m_pageId;

            public override int GetPageId()
            {
                return m_pageId;
            }
        }

        private class TestMenuPage : MenuPage
        {
            public override int GetPageId()
            {
                return HashUtils.HashString("MP_UiTest");
            }
        }

        private class TestEntryDescription : ListEntryDescription
        {
            public TestEntryDescription(int index) : base(index)
            {
            }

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

            public override void Refresh()
            {
                base.Refresh();
                m_shownIndex = m_description != null ? m_description.Index : -1;
            }
        }

        /// <summary>
        /// The ui systems as the ui module holds them, each taking the pages of a loaded scene
        /// through its own scene set-up, as its loading group has it do when the scene loads.
        /// </summary>
        private class TestPopupSystem : PopupSystem
        {
            public void TakeScene(string sceneName)
            {
                InitialiseScene(SceneManager.GetSceneByName(sceneName), UiLoadingGroup.ELoadGroup.Frontend);
            }
        }

        private class TestOverlaySystem : OverlaySystem
        {
            public void TakeScene(string sceneName)
            {
                InitialiseScene(SceneManager.GetSceneByName(sceneName), UiLoadingGroup.ELoadGroup.Frontend);
            }
        }

        private class TestWorldSceneSystem : FrontendWorldSceneSystem
        {
            public void TakeScene(string sceneName)
            {
                InitialiseScene(SceneManager.GetSceneByName(sceneName), UiLoadingGroup.ELoadGroup.Frontend);
            }
        }

        /// <summary>
        /// What the ui scene sets up before any page opens: the ui module and the overlay system.
        /// </summary>
        private static void StartUi()
        {
            EngineLoop.Reset();
            new EngineUiModule().Initialise();
            new GameObject("Overlays").AddComponent<OverlaySystem>().Initialise();
        }

        /// <summary>
        /// A ui system with its frontend loading group under it, initialised as the ui module does.
        /// </summary>
        private static T NewSystem<T>(string name) where T : UiSystemBase
        {
            GameObject systemObject = new GameObject(name);
            T system = systemObject.AddComponent<T>();
            GameObject groupObject = new GameObject("Frontend");
            groupObject.transform.SetParent(systemObject.transform);
            groupObject.AddComponent<UiLoadingGroup>();
            system.Initialise();
            return system;
        }

        /// <summary>
        /// Loads the registered scenes, as the game manager does for a loading group.
        /// </summary>
        private static void LoadScenes(params string[] sceneNames)
        {
            foreach (string sceneName in sceneNames)
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
            EngineLoop.LoadPendingScenes();
        }

        private static PopupData NewPopup(int priority)
        {
            PopupData data = new PopupData();
            data.PageId = TestPopupPage.c_pageId;
            data.Priority = priority;
            return data;
        }

        [Fact]
        public void Popups_AHigherPriorityPopupBumpsTheOneShownWhichComesBackAfterIt()
        {
            StartUi();
            TestPopupSystem popups = NewSystem<TestPopupSystem>("Popups");
            TestPopupPage page = null;
            SceneManager.RegisterScene("PP_UiTest", () => page = new GameObject("PP_UiTest").AddComponent<TestPopupPage>());
            LoadScenes("PP_UiTest");
            popups.TakeScene("PP_UiTest");
            UiTimeDelta delta = EngineUiModule.Instance().TimeDeltaZero;

            PopupData low = NewPopup(1);
            PopupData high = NewPopup(5);
            popups.Add(low, null);
            Assert.Same(page, popups.Get());
            Assert.Same(low, page.Data);
            Assert.Equal(UiPage.EState.eState_On, page.State);

            popups.Add(high, null);
            popups.GameUpdate(delta);
            popups.GameUpdate(delta);
            Assert.Same(high, page.Data);
            Assert.Equal(UiPage.EState.eState_On, page.State);

            popups.Remove(high, null);
            popups.GameUpdate(delta);
            popups.GameUpdate(delta);
            Assert.Same(low, page.Data);
            Assert.Equal(0, popups.GetQueueCount());
        }

        [Fact]
        public void Popups_ALowerPriorityPopupWaitsForTheOneShown()
        {
            StartUi();
            TestPopupSystem popups = NewSystem<TestPopupSystem>("Popups");
            TestPopupPage page = null;
            SceneManager.RegisterScene("PP_UiTest", () => page = new GameObject("PP_UiTest").AddComponent<TestPopupPage>());
            LoadScenes("PP_UiTest");
            popups.TakeScene("PP_UiTest");
            UiTimeDelta delta = EngineUiModule.Instance().TimeDeltaZero;

            PopupData high = NewPopup(5);
            PopupData low = NewPopup(1);
            popups.Add(high, null);
            popups.Add(low, null);
            popups.GameUpdate(delta);

            Assert.Same(high, page.Data);
            Assert.Same(low, popups.GetQueue(0));
        }

        [Fact]
        public void Overlays_OpenTogetherAndAClosedOneLeavesTheOthersOpen()
        {
            StartUi();
            TestOverlaySystem overlays = NewSystem<TestOverlaySystem>("Overlays");
            int hudId = HashUtils.HashString("OP_UiTestHud");
            int clockId = HashUtils.HashString("OP_UiTestClock");
            SceneManager.RegisterScene("OP_UiTestHud", () => new GameObject("OP_UiTestHud").AddComponent<TestOverlayPage>().m_pageId = hudId);
            SceneManager.RegisterScene("OP_UiTestClock", () => new GameObject("OP_UiTestClock").AddComponent<TestOverlayPage>().m_pageId = clockId);
            LoadScenes("OP_UiTestHud", "OP_UiTestClock");
            overlays.TakeScene("OP_UiTestHud");
            overlays.TakeScene("OP_UiTestClock");

            overlays.Open(hudId, null);
            overlays.Open(clockId, null);
            Assert.True(overlays.IsPageOpen(hudId));
            Assert.True(overlays.IsPageOpen(clockId));

            overlays.Close(hudId, null);
            overlays.GameUpdate(EngineUiModule.Instance().TimeDeltaZero);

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

            PopupData data = new PopupData(dialogue);

            Assert.Equal(TestPopupPage.c_pageId, data.PageId);
            Assert.Equal(7, data.Priority);
            Assert.Equal("Quit?", data.TextTitle);
            Assert.Equal("Progress is kept.", data.TextBody);
            Assert.Equal(2, data.GetNumButtons());
            Assert.Same(yes, data.GetButton(0).Action);
            Assert.Equal("No", data.GetButton(1).Text);
            Assert.NotEqual(0, data.GetButton(1).Flags & (int)PopupSystem.EFlags.DismissableByButton);
            Assert.False(data.GetButton(2).IsValid);
        }

        [Fact]
        public void ScrollingList_KeepsTheCurrentEntryAboveTheSubPanelAndHidesRowsWithNoEntry()
        {
            EngineLoop.Reset();
            GameObject pageObject = new GameObject("MP_UiTest");
            pageObject.AddComponent<TestMenuPage>();
            GameObject listObject = new GameObject("List");
            listObject.transform.SetParent(pageObject.transform);
            UiListDescription listDescription = listObject.AddComponent<UiListDescription>();
            TestEntry[] rows = new TestEntry[5];
            for (int i = 0; i < rows.Length; ++i)
            {
                GameObject rowObject = new GameObject("Row" + i);
                rowObject.transform.SetParent(listObject.transform);
                rows[i] = rowObject.AddComponent<TestEntry>();
            }
            listDescription.m_listEntries = rows;

            StandardListContentProvider provider = new StandardListContentProvider();
            for (int i = 0; i < 10; ++i)
            {
                provider.Add(new TestEntryDescription(i));
            }
            ScrollingList list = (ScrollingList)listDescription.GetListInstance();
            list.SetContentProvider(provider);
            list.SubPanelBottomOffset = 1;

            list.CurrentIndex = 6;
            Assert.Equal(3, list.FirstVisibleItemIndex);
            Assert.Equal(6, rows[3].m_shownIndex);
            Assert.Equal(6, list.CurrentEntry.Index);

            list.CurrentIndex = 1;
            Assert.Equal(1, list.FirstVisibleItemIndex);

            provider.Clear();
            provider.Add(new TestEntryDescription(0));
            provider.Add(new TestEntryDescription(1));
            listDescription._Update();
            Assert.Equal(1, list.CurrentIndex);
            Assert.Equal(1, rows[1].m_shownIndex);
            Assert.False(rows[2].gameObject.activeSelf);
        }

        [Fact]
        public void WorldScenes_TheSceneOfTheLevelIsOpenedRatherThanARandomOne()
        {
            StartUi();
            TestWorldSceneSystem worldScenes = NewSystem<TestWorldSceneSystem>("WorldScenes");
            // With no level manager the level's scene is the blank one.
            worldScenes.PreLoadGroup(UiLoadingGroup.ELoadGroup.Frontend);
            SceneManager.RegisterScene("WS_Blank", () => new GameObject("WS_Blank").AddComponent<UiFrontendWorldScene>());
            SceneManager.RegisterScene("WS_Other", () => new GameObject("WS_Other").AddComponent<UiFrontendWorldScene>());
            LoadScenes("WS_Blank", "WS_Other");
            worldScenes.TakeScene("WS_Blank");
            worldScenes.TakeScene("WS_Other");

            worldScenes.OpenSceneBasedOnCurrentLevel();

            UiFrontendWorldScene current = worldScenes.GetCurrentScene();
            Assert.NotNull(current);
            Assert.Equal("WS_Blank", current.gameObject.scene.name);
            Assert.True(current.gameObject.activeSelf);
        }
    }
}
