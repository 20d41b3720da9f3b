using Engine;
using Engine.UI;
using Player;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// Frontend jobs run from the start, past the store check: hosting a game from the network
    /// page, the season prizes page, and the titles the title page lists.
    /// </summary>
    [Collection("Engine")]
    public class FrontendHostingPrizesAndTitlesTests
    {
        private static UiText NewText(GameObject parent, string name)
        {
            return TestGame.NewChild(parent, name).AddComponent<UiText>();
        }

        private static UiImage NewImage(GameObject parent, string name)
        {
            return TestGame.NewChild(parent, name).AddComponent<UiImage>();
        }

        private static UiListDescription NewList(GameObject parent, string name)
        {
            GameObject listObject = TestGame.NewChild(parent, name);
            listObject.AddComponent<RectTransform>();
            UiListDescription list = listObject.AddComponent<UiListDescription>();
            // Lists start with no entries; callers that need rows assign their own array.
            list.m_listEntries = new ListEntry[0];
            return list;
        }

        /// <summary>
        /// Boots to the press start page and presses start with Return: the lead persona.
        /// </summary>
        private static void PressStart()
        {
            // Return is pressed only once the press start page is fully on, and the wait below
            // ensures a lead persona exists before any later step reads it.
            RunUntil(() => MenuSystem.Instance().GetCurrentPageId() == MP_PressStart.c_pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
            TestGame.Press(KeyCode.Return);
            RunUntil(() => PersonaManager.Instance().LocalLeadPersona != null);
        }

        [Fact]
        public void HostingARaceFromTheNetworkPageOpensTheTrackLobby()
        {
            using (TestGame game = new TestGame())
            {
                // A race track, as its level setup and properties assets hold it.
                LevelSetup track = ScriptableObject.CreateInstance<LevelSetup>();
                track.name = "TestTrack";
                LevelPropertiesTrack trackProperties = TestGame.Asset<LevelPropertiesTrack>("TestTrack_Properties");
                // Set through the serialized field, as the properties asset holds it.
                SetSerializedField(trackProperties, "m_availableInMaster", true);
                game.WithAssets(track, trackProperties).WithStartPages()
                    .WithMenuPage<MP_MainMenu>("MP_MainMenu")
                    .WithMenuPage<MP_NetworkSelect>("MP_NetworkSelect")
                    .WithMenuPage<MP_LobbyTrack>("MP_LobbyTrack", page =>
                    {
                        // The lobby page's toggles and an indicator with a list for each team.
                        page.m_gameModeToggle = TestGame.NewChild(page.gameObject, "GameMode").AddComponent<UiToggle>();
                        page.m_levelToggle = TestGame.NewChild(page.gameObject, "Level").AddComponent<UiToggle>();
                        page.m_teamsIndicator = TestGame.NewChild(page.gameObject, "Teams").AddComponent<TeamsIndicator>();
                        page.m_teamsIndicator.m_teamA = NewList(page.m_teamsIndicator.gameObject, "TeamA");
                        page.m_teamsIndicator.m_teamB = NewList(page.m_teamsIndicator.gameObject, "TeamB");
                    })
                    .Start();
                PressStart();

                // Pages are reached by calling their handlers directly rather than by key presses,
                // waiting each time until the page is fully on.
                MenuSystem.Instance().Forward(MP_MainMenu.c_pageId);
                RunUntil(() => MenuSystem.Instance().GetCurrentPage() is MP_MainMenu menu && menu.State == UiPage.EState.eState_On);
                ((MP_MainMenu)MenuSystem.Instance().GetCurrentPage()).OnNetworkRacePressed();
                RunUntil(() => MenuSystem.Instance().GetCurrentPage() is MP_NetworkSelect page && page.State == UiPage.EState.eState_On);
                ((MP_NetworkSelect)MenuSystem.Instance().GetCurrentPage()).HostGame();
                RunUntil(() => MenuSystem.Instance().GetCurrentPage() is MP_LobbyTrack page && page.State == UiPage.EState.eState_On);
                // One more frame after the lobby page turns on, so the lobby data read below
                // reflects that frame.
                EngineLoop.RunFrame();

                // The host publishes the lobby's countdown, not started, with all its time left.
                Assert.True(Multiplayer.MMNetworkManager.IsHost);
                Gameplay.DAOGameLobby lobby = LevelLoadingContext.Instance().DataManager.GetDAO<Gameplay.DAOGameLobby>();
                Assert.False(lobby.CountdownStarted);
                // Exact float comparison holds only while the countdown has not ticked.
                Assert.Equal(30.0f, lobby.CountdownTimer);
                // The whole flow must complete without logging any error.
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void TheSeasonPrizesPageSetsItsElitePanelsWhenItOpens()
        {
            // Declared outside the setup callback so the assertions can reach the panel built
            // inside it.
            UiElitePrizePanel panel = null;
            using (TestGame game = new TestGame())
            {
                game.WithStartPages()
                    .WithMenuPage<MP_Season_Prizes>("MP_Season_Prizes", page =>
                    {
                        panel = TestGame.NewChild(page.gameObject, "Elite").AddComponent<UiElitePrizePanel>();
                        panel.m_textBand = NewText(panel.gameObject, "Band");
                        panel.m_prizeLootBoxIcon = NewImage(panel.gameObject, "LootBoxIcon");
                        panel.m_prizeLootBoxText = NewText(panel.gameObject, "LootBoxText");
                        panel.m_prizeTitleIcon = NewImage(panel.gameObject, "TitleIcon");
                        panel.m_prizeTitleText = NewText(panel.gameObject, "TitleText");
                        page.m_elitePrizePanels.Array = new[] { panel };
                        // One prize per panel, matched by index; a minimum rank of 10 yields the
                        // band text "lng_prize_top 10", and because it is a title prize only the
                        // title icon and text stay active.
                        page.m_elitePrizes = new[] { new MP_Season_Prizes.ElitePrize() { m_minRank = 10, m_isTitle = true, m_title = "lng_title_champion" } };
                    })
                    .Start();
                PressStart();

                MenuSystem.Instance().Forward(MP_Season_Prizes.c_pageId);
                RunUntil(() => MenuSystem.Instance().GetCurrentPage() is MP_Season_Prizes page && page.State == UiPage.EState.eState_On);

                Assert.Equal("lng_prize_top 10", panel.m_textBand.text);
                Assert.Equal("lng_title_champion", panel.m_prizeTitleText.text);
                Assert.True(panel.m_prizeTitleIcon.gameObject.activeSelf);
                Assert.False(panel.m_prizeLootBoxIcon.gameObject.activeSelf);
                Assert.False(panel.m_prizeLootBoxText.gameObject.activeSelf);
                Assert.Empty(game.Errors);
            }
        }

        /// <summary>
        /// A player title, as its asset holds it.
        /// </summary>
        private static Progression.PlayerTitleDescription NewTitle(string name, bool unlockedByDefault)
        {
            Progression.PlayerTitleDescription title = TestGame.Asset<Progression.PlayerTitleDescription>("UnlockDescription_" + name);
            title.m_valid = true;
            // Both tags are built from the name, so "rookie" gives "lng_title_rookie", the tag the
            // persona reports below.
            title.m_nameLocTag = "lng_title_" + name;
            title.m_titleLocTag = "lng_title_" + name;
            title.m_unlockedByDefault = unlockedByDefault;
            title.m_availableInBoxes = false;
            return title;
        }

        private static TitleSelectEntry NewTitleRow(GameObject list, string name)
        {
            TitleSelectEntry row = TestGame.NewChild(list, name).AddComponent<TitleSelectEntry>();
            row.m_text = NewText(row.gameObject, "Text");
            row.m_dlcText = NewText(row.gameObject, "DlcText");
            row.m_tick = TestGame.NewChild(row.gameObject, "Tick");
            row.m_lock = TestGame.NewChild(row.gameObject, "Lock");
            row.m_newIcon = TestGame.NewChild(row.gameObject, "New");
            row.m_star = TestGame.NewChild(row.gameObject, "Star");
            return row;
        }

        [Fact]
        public void ALockedTitleIsListedWithTheAchievementItNeedsAndChoosingItIsRefused()
        {
            TitleSelectEntry lockedRow = null;
            // The title everyone has, and one that an achievement rewards, which the player lacks.
            Progression.PlayerTitleDescription rookie = NewTitle("rookie", true);
            Progression.PlayerTitleDescription champion = NewTitle("champion", false);
            Engine.Achievements.AchievementDescription achievement = TestGame.Asset<Engine.Achievements.AchievementDescription>("AchievementDescription_Champion");
            SetSerializedField(achievement, "m_achievementReference", "CHAMPION");
            AssetReference reward = new AssetReference();
            // The reward points at the champion title by asset name; that link is what makes the
            // champion row show this achievement as its requirement.
            SetSerializedField(reward, "m_referenceName", champion.name);
            SetSerializedField(achievement, "m_unlockReward", reward);
            using (TestGame game = new TestGame())
            {
                game.WithAssets(rookie, champion, achievement).WithStartPages()
                    .WithMenuPage<MP_TitleSelect>("MP_TitleSelect", page =>
                    {
                        page.m_titleSelectPageList = NewList(page.gameObject, "Titles");
                        // This row is created first but placed second in the entry list below, so
                        // it is the entry the single down press reaches from the first.
                        lockedRow = NewTitleRow(page.m_titleSelectPageList.gameObject, "Row1");
                        page.m_titleSelectPageList.m_listEntries = new ListEntry[] { NewTitleRow(page.m_titleSelectPageList.gameObject, "Row0"), lockedRow };
                        page.m_firstUISelectableForNavInput = page.m_titleSelectPageList;
                        page.m_scrollbar = TestGame.NewChild(page.gameObject, "Scrollbar").AddComponent<Scrollbar>();
                        page.m_scrollbar.m_scrollbarBackground = NewImage(page.m_scrollbar.gameObject, "Background");
                        page.m_scrollbar.m_scrollbarHighlight = NewImage(page.m_scrollbar.gameObject, "Highlight");
                    })
                    .Start();
                PressStart();
                DAOPlayerCustomisation customisation = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerCustomisation>();
                // Only the rookie title is unlocked by default, so it is the persona's title
                // before anything is chosen.
                Assert.Equal("lng_title_rookie", customisation.GetTitleLoctag());

                MenuSystem.Instance().Forward(MP_TitleSelect.c_pageId);
                RunUntil(() => MenuSystem.Instance().GetCurrentPage() is MP_TitleSelect page && page.State == UiPage.EState.eState_On);
                MP_TitleSelect titles = (MP_TitleSelect)MenuSystem.Instance().GetCurrentPage();
                // One press from the first entry lands on the second, the champion row; the list
                // receives it because it is the page's first navigable selectable.
                TestGame.Press(KeyCode.DownArrow);

                Assert.True(lockedRow.m_lock.activeSelf);
                // The required-achievement tag followed by a parenthesised part, which is empty in
                // this test.
                Assert.Equal("lng_achievement_required ()", lockedRow.m_text.text);
                // Choosing the locked row must neither leave the page nor change the persona's
                // title.
                titles.OnItemSelected();
                EngineLoop.RunFrame();
                Assert.Same(titles, MenuSystem.Instance().GetCurrentPage());
                Assert.Equal("lng_title_rookie", customisation.GetTitleLoctag());
                Assert.Empty(game.Errors);
            }
        }
    }
}

