using System;
using Engine;
using Engine.UI;
using Player;
using Steamworks;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSupport;

namespace Game.Tests
{
    /// <summary>
    /// The settings pages, driven with the keys: a row stepped sets and applies its value, which
    /// is saved on leaving and read back by the next run; the video page's changes kept or
    /// reverted by its popup; the audio and key bindings pages opened from the pause menu of a
    /// race, which stays paused.
    /// </summary>
    [Collection("Engine")]
    public class SettingsTests : IDisposable
    {
        /// <summary>Saved settings go under the user's profile folder, here one of the test's own.</summary>
        private readonly IDisposable m_profileFolder = OwnProfileFolder();

        public SettingsTests()
        {
            // The English language file, with no text in it.
            WriteLanguageFile("English");
        }

        public void Dispose()
        {
            // The loading screens' shared clock, which a new process starts at zero, as the
            // others' runs expect.
            SetStaticField(typeof(GameStateCommon), "s_loadingTimer", 0f);
            SteamAPI.StandInClient(false, false);
            m_profileFolder.Dispose();
        }

        #region What the scenes and assets hold

        private static GameObject Child(Component parent, string name, float x = 0f)
        {
            GameObject child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = new Vector3(x, 0f, 0f);
            return child;
        }

        private static T Child<T>(Component parent, string name, float x = 0f) where T : Component
        {
            return Child(parent, name, x).AddComponent<T>();
        }

        /// <summary>
        /// A settings page's list of rows, first selected, with Escape going back.
        /// </summary>
        private static UiListDescription AddList(MenuPage page, ListEntry[] rows)
        {
            UiListDescription list = Child<UiListDescription>(page, "List");
            for (int i = 0; i < rows.Length; ++i)
                rows[i].transform.SetParent(list.transform, false);
            list.m_listEntries = rows;
            page.m_firstUISelectableForNavInput = list;
            TestGame.Map(page, page.m_pageInputActionMappings, "B", ScriptableObject.CreateInstance<UiAction_MenuBack>());
            return list;
        }

        /// <summary>
        /// A page of setting rows, each a toggle and five pips.
        /// </summary>
        private static void BuildSettingsPage(SettingsMenuPage page)
        {
            SettingsItemEntry[] rows = new SettingsItemEntry[3];
            for (int i = 0; i < rows.Length; ++i)
            {
                rows[i] = Child<SettingsItemEntry>(page, "Row" + i);
                rows[i].m_toggle = Child<UiToggle>(rows[i], "Toggle");
                rows[i].m_barPipParents = new GameObjectArray(5);
                rows[i].m_barPipHighlight = new GameObjectArray(5);
                for (int pip = 0; pip < 5; ++pip)
                {
                    rows[i].m_barPipParents[pip] = Child(rows[i], "Pip" + pip);
                    rows[i].m_barPipHighlight[pip] = Child(rows[i].m_barPipParents[pip].transform, "Lit");
                }
            }
            page.m_list = AddList(page, rows);
        }

        /// <summary>
        /// A setting: its values by id and value, shown as pips, as an on/off toggle (no values)
        /// or as a toggle of its values.
        /// </summary>
        private static void SetValues(SettingsElement setting, bool pips, params float[] idsAndValues)
        {
            SetSerializedField(setting, "m_usePips", pips);
            SetSerializedField(setting, "m_onOffOnly", idsAndValues.Length == 0);
            SettingsValuesElement[] values = new SettingsValuesElement[idsAndValues.Length / 2];
            for (int i = 0; i < values.Length; ++i)
            {
                values[i] = new SettingsValuesElement();
                SetSerializedField(values[i], "m_id", (int)idsAndValues[2 * i]);
                SetSerializedField(values[i], "m_value", idsAndValues[2 * i + 1]);
            }
            setting.SettingValues.Array = values;
        }

        /// <summary>
        /// The video settings: the quality's five presets and a brightness of five steps, 5 to 9.
        /// </summary>
        private static VideoSettingsProperties VideoSettings()
        {
            VideoSettingsProperties video = TestGame.Asset<VideoSettingsProperties>("VideoSettings");
            SetValues(video.VideoSettingsArray[(int)VideoSettingsProperties.EVideoSettings.Quality], false, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4);
            SetValues(video.VideoSettingsArray[(int)VideoSettingsProperties.EVideoSettings.Brightness], true, 5, 1.0f, 6, 1.1f, 7, 1.2f, 8, 1.3f, 9, 1.4f);
            return video;
        }

        /// <summary>
        /// The audio settings: the effects volume, eleven steps, 0 to 10, of a tenth each.
        /// </summary>
        private static AudioSettingsProperties AudioSettings()
        {
            AudioSettingsProperties audio = TestGame.Asset<AudioSettingsProperties>("AudioSettings");
            float[] volumes = new float[22];
            for (int id = 0; id <= 10; ++id)
            {
                volumes[2 * id] = id;
                volumes[2 * id + 1] = id / 10f;
            }
            SetValues(audio.AudioSettingsArray[(int)AudioSettingsProperties.EAudioSettings.SFXVolume], true, volumes);
            return audio;
        }

        /// <summary>
        /// The key bindings: each action's default key, accelerate's W (87).
        /// </summary>
        private static ControlsKeybindingsSettingsProperties KeyBindings()
        {
            ControlsKeybindingsSettingsProperties keys = TestGame.Asset<ControlsKeybindingsSettingsProperties>("KeybindingsSettings");
            for (int i = 0; i < keys.ControlsKeybindingsSettingsArray.Count; ++i)
            {
                SetValues(keys.ControlsKeybindingsSettingsArray[i], false, 0, 87 - i);
            }
            return keys;
        }

        /// <summary>
        /// A button that the page's input can select, animated by its own animator.
        /// </summary>
        private static UiButton Button(Component parent, string name, float x = 0f)
        {
            UiButton button = Child<UiButton>(parent, name, x);
            button.gameObject.AddComponent<Animator>();
            SetSerializedField(button, "m_Transition", UiSelectable.Transition.Animation);
            return button;
        }

        /// <summary>
        /// The boot and press start pages, the home page, whose settings button (first selected)
        /// opens the video settings page, and the video settings changed popup (keep, revert) on
        /// a dialogue popup page whose option buttons sit side by side.
        /// </summary>
        private static TestGame WithFrontend(TestGame game)
        {
            return game.WithStartPages()
                .WithHomePage(page =>
                {
                    page.m_buttonSettings = Button(page.m_panelLarge.transform, "Settings");
                    UiAction_MenuForward settings = ScriptableObject.CreateInstance<UiAction_MenuForward>();
                    settings.TargetPageId = MP_Settings_Video.c_pageId;
                    TestGame.Map(page, page.m_buttonSettings.m_inputActionMappings, "A", settings);
                    page.m_firstUISelectableForNavInput = page.m_buttonSettings;
                })
                .WithDialoguePopup();
        }

        /// <summary>
        /// Runs until the page is open in this run's menu system (the one its ui scene holds, not
        /// one an earlier run of the test left behind).
        /// </summary>
        private static void RunUntilOn(int pageId)
        {
            RunUntil(() => MenuSystem.Instance() == UnityEngine.Object.FindObjectOfType<MenuSystem>() && MenuSystem.Instance().GetCurrentPageId() == pageId && MenuSystem.Instance().GetCurrentPage().State == UiPage.EState.eState_On);
        }

        /// <summary>
        /// Boots the game to press start, where Return signs the lead player in; the store
        /// client's account is not logged on (the test's own call), so the game goes on offline,
        /// to the home page.
        /// </summary>
        private static void StartSignedIn(TestGame game)
        {
            SteamAPI.StandInClient(true, false);
            WithFrontend(game).Start();
            RunUntilOn(MP_PressStart.c_pageId);
            SetSerializedField(PopupSystem.Instance(), "m_videoSettingsChangedTrigger", VideoSettingsChangedPopup());
            TestGame.PressStartOffline();
            RunUntil(() => PersonaManager.Instance().LocalLeadPersona.CloudLoaded);
        }

        /// <summary>
        /// Opens the page as its button's forward action does: the pad's controls page, which the
        /// pause menu opens for a player on a pad (these runs play on the keyboard).
        /// </summary>
        private static void Open(int pageId)
        {
            MenuSystem.Instance().Forward(pageId);
            RunUntilOn(pageId);
        }

        /// <summary>
        /// The key bindings page: three rows, each an action and its key, whose selection (A)
        /// takes the next key.
        /// </summary>
        private static void BuildKeyBindingsPage(MP_Settings_Controls_Keybinds page)
        {
            KeyBindingItemEntry[] rows = new KeyBindingItemEntry[3];
            for (int i = 0; i < rows.Length; ++i)
            {
                rows[i] = Child<KeyBindingItemEntry>(page, "Row" + i);
                rows[i].m_root = Child<UiControl>(rows[i], "Root");
                rows[i].m_textAction = Child<UiText>(rows[i], "Action");
                rows[i].m_textKey = Child<UiText>(rows[i], "Key");
            }
            page.m_list = AddList(page, rows);
            TestGame.Map(page, page.m_pageInputActionMappings, "A", TestGame.ScriptFunction(page.OnSelectedItem));
        }

        /// <summary>
        /// A settings page in the in-game group, which a level loads, its scene as the page builds
        /// it.
        /// </summary>
        private static void WithInGamePage<T>(TestLevel level, Action<T> build) where T : MenuPage
        {
            level.Game.WithPage(typeof(MenuSystem), UiLoadingGroup.ELoadGroup.InGame, typeof(T).Name, () =>
            {
                T page = new GameObject(typeof(T).Name).AddComponent<T>();
                FillSerializedFields(page, 0);
                page.m_hasInputEvents = true;
                build(page);
            });
        }

        /// <summary>
        /// A local race of a run signed in, with the pause menu, paused from the keyboard; then the
        /// pause menu's button opens this page.
        /// </summary>
        private static void OpenFromThePause(TestLevel level, MP_Pause.EButton button, int pageId)
        {
            level.WithPauseMenu().Launch(Gameplay.EGameMode.Race, false, 4);
            TestLevel.RunUntilLevelFlowIn(Gameplay.ELevelFlowState.Playing);
            RunUntilOn(MP_Game.c_pageId);
            TestGame.Press(KeyCode.Escape);
            RunUntilOn(MP_Pause.c_pageId);
            TestLevel.PressPauseButton(button);
            RunUntilOn(pageId);
        }

        /// <summary>
        /// The popup's trigger asset: keep and revert answer the video page.
        /// </summary>
        private static PT_Dialogue VideoSettingsChangedPopup()
        {
            PT_Dialogue dialogue = ScriptableObject.CreateInstance<PT_Dialogue>();
            dialogue.PopupId = PP_DialogueSmall.c_pageId;
            dialogue.Option1Text = "lng_keep";
            dialogue.Option2Text = "lng_revert";
            dialogue.OnOption1Event = TestGame.ScriptFunction(dialogue.OnActionOne);
            dialogue.OnOption2Event = TestGame.ScriptFunction(dialogue.OnActionTwo);
            return dialogue;
        }

        private static void Press(KeyCode key, int times)
        {
            for (int i = 0; i < times; ++i)
                TestGame.Press(key);
        }

        /// <summary>
        /// The video settings page of a run signed in, opened.
        /// </summary>
        private static DAOConfig OpenVideoPage(TestGame game)
        {
            StartSignedIn(game.WithAssets(VideoSettings()).WithMenuPage<MP_Settings_Video>("MP_Settings_Video", BuildSettingsPage));
            TestGame.Press(KeyCode.Return);
            RunUntilOn(MP_Settings_Video.c_pageId);
            return ConfigContext.Instance().GetDAO();
        }

        #endregion

        [Fact]
        public void TheVideoPageStepsBrightnessWithTheKeysAndKeepingTheChangeSavesItForTheNextRun()
        {
            using (TestGame game = new TestGame())
            {
                DAOConfig config = OpenVideoPage(game);
                Assert.Equal(5, config.BrightnessID);

                Press(KeyCode.DownArrow, (int)VideoSettingsProperties.EVideoSettings.Brightness);
                Press(KeyCode.RightArrow, 2);

                Assert.Equal(7, config.BrightnessID);
                Assert.Equal(1.2f, Engine.Graphics.PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier);

                TestGame.Press(KeyCode.Escape);
                Assert.True(PopupSystem.Instance().IsPopupOpen());
                Assert.Equal(MP_Settings_Video.c_pageId, MenuSystem.Instance().GetCurrentPageId());
                TestGame.Press(KeyCode.Return);
                RunUntilOn(MP_Home.c_pageId);
                Assert.Empty(game.Errors);
            }

            using (TestGame game = new TestGame())
            {
                StartSignedIn(game.WithAssets(VideoSettings()));
                Assert.Equal(7, ConfigContext.Instance().GetDAO().BrightnessID);
                Assert.Equal(1.2f, Engine.Graphics.PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void RevertingTheVideoChangesGivesBackTheSettingsThePageOpenedWith()
        {
            using (TestGame game = new TestGame())
            {
                DAOConfig config = OpenVideoPage(game);
                Engine.Graphics.QualityManager quality = Engine.Graphics.QualityManager.Instance();
                string profile = quality.CurrentQualityProfile.Name;

                // The quality goes to its last preset, custom, then the brightness up a step.
                Press(KeyCode.DownArrow, (int)VideoSettingsProperties.EVideoSettings.Quality);
                Press(KeyCode.RightArrow, 4 - config.qualityID);
                Press(KeyCode.DownArrow, VideoSettingsProperties.EVideoSettings.Brightness - VideoSettingsProperties.EVideoSettings.Quality);
                TestGame.Press(KeyCode.RightArrow);
                Assert.Equal("PC Custom", quality.CurrentQualityProfile.Name);
                Assert.Equal(1.1f, Engine.Graphics.PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier);

                // Escape, then the second option of the popup: revert.
                TestGame.Press(KeyCode.Escape);
                TestGame.Press(KeyCode.RightArrow);
                TestGame.Press(KeyCode.Return);
                RunUntilOn(MP_Home.c_pageId);

                Assert.Equal(5, config.BrightnessID);
                Assert.Equal(1.0f, Engine.Graphics.PostProcessEffect_TonemappingColourGrading.s_brightnessmultiplier);
                Assert.Equal(profile, quality.CurrentQualityProfile.Name);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void TheAudioPageTurnsTheEffectsDownWithTheKeysAndLeavingSavesItForTheNextRun()
        {
            AudioSettingsProperties audio = AudioSettings();

            using (TestLevel level = new TestLevel())
            {
                level.Game.WithAssets(audio);
                WithInGamePage<MP_Settings_Audio>(level, BuildSettingsPage);
                OpenFromThePause(level, MP_Pause.EButton.Audio, MP_Settings_Audio.c_pageId);
                DAOPlayerOptions options = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>();
                Assert.Equal(10, options.SfxVolumeID);

                Press(KeyCode.LeftArrow, 2);
                Assert.Equal(8, options.SfxVolumeID);
                Assert.Equal(0.8f, options.SfxVolume);

                TestGame.Press(KeyCode.Escape);
                RunUntilOn(MP_Pause.c_pageId);
                Assert.Empty(level.Game.Errors);
            }

            using (TestGame game = new TestGame())
            {
                StartSignedIn(game.WithAssets(audio));
                Assert.Equal(8, PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>().SfxVolumeID);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void TheControlsPageTurnsVibrationOffAndPicksThePadLayoutWithTheKeysAndLeavingSavesThem()
        {
            // Vibration is off or on; the pad has three layouts.
            ControlsSettingsProperties controls = TestGame.Asset<ControlsSettingsProperties>("ControlsSettings");
            SetValues(controls.ControlsSettingsArray[(int)ControlsSettingsProperties.EControlsSettings.Vibration], false);
            SetValues(controls.ControlsSettingsArray[(int)ControlsSettingsProperties.EControlsSettings.JoypadConfiguration], false, 0, 0, 1, 1, 2, 2);

            using (TestGame game = new TestGame())
            {
                StartSignedIn(game.WithAssets(controls).WithMenuPage<MP_Settings_Controls>("MP_Settings_Controls", BuildSettingsPage));
                Open(MP_Settings_Controls.c_pageId);
                MP_Settings_Controls page = (MP_Settings_Controls)MenuSystem.Instance().GetCurrentPage();
                DAOPlayerOptions options = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>();
                Assert.True(options.PadRumbleEnabled);

                TestGame.Press(KeyCode.LeftArrow);
                TestGame.Press(KeyCode.DownArrow);
                TestGame.Press(KeyCode.RightArrow);

                Assert.False(options.PadRumbleEnabled);
                Assert.Equal(1, options.joypadConfigurationID);
                Assert.Equal((int)OnOffSelection.OFF, ((SettingsItemEntry)page.m_list.ListEntries[0]).m_toggle.CurrentIndex);
                Assert.Equal(1, ((SettingsItemEntry)page.m_list.ListEntries[1]).m_toggle.CurrentIndex);

                TestGame.Press(KeyCode.Escape);
                RunUntilOn(MP_Home.c_pageId);
                Assert.Empty(game.Errors);
            }

            using (TestGame game = new TestGame())
            {
                StartSignedIn(game.WithAssets(controls));
                DAOPlayerOptions options = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>();
                Assert.False(options.PadRumbleEnabled);
                Assert.Equal(1, options.joypadConfigurationID);
                Assert.Empty(game.Errors);
            }
        }

        [Fact]
        public void AKeyBindingRowTakesTheNextKeyPressedWhichDrivesAndIsSavedOnLeaving()
        {
            ControlsKeybindingsSettingsProperties keys = KeyBindings();

            using (TestLevel level = new TestLevel())
            {
                // The pause menu's controls button opens the key bindings for a player on the
                // keyboard.
                level.Game.WithAssets(keys);
                WithInGamePage<MP_Settings_Controls_Keybinds>(level, BuildKeyBindingsPage);
                OpenFromThePause(level, MP_Pause.EButton.Controls, MP_Settings_Controls_Keybinds.c_pageId);
                // The rows take their entries at the page's next update.
                EngineLoop.RunFrame();
                KeyBindingItemEntry accelerate = (KeyBindingItemEntry)((MP_Settings_Controls_Keybinds)MenuSystem.Instance().GetCurrentPage()).m_list.ListEntries[0];
                KeyboardWin keyboard = (KeyboardWin)GameInputModule.Instance().GetFirstInputOfType(GameInputModule.eDeviceType.Keyboard);
                DAOPlayerOptions options = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>();
                Assert.Equal(87, options.CustomKeyboardAccelerate);
                Assert.Equal("W", accelerate.m_textKey.text);

                TestGame.Press(KeyCode.Return);
                TestGame.Press(KeyCode.K);

                Assert.Equal('K', options.CustomKeyboardAccelerate);
                Assert.Equal('K', keyboard.GetKeyForKnownAction(KeyboardWin.KnownActions.GameRT));
                Assert.Equal("K", accelerate.m_textKey.text);
                Assert.Equal(MP_Settings_Controls_Keybinds.c_pageId, MenuSystem.Instance().GetCurrentPageId());

                TestGame.Press(KeyCode.Escape);
                RunUntilOn(MP_Pause.c_pageId);
                Assert.Empty(level.Game.Errors);
            }

            using (TestGame game = new TestGame())
            {
                StartSignedIn(game.WithAssets(keys));
                Assert.Equal('K', PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>().CustomKeyboardAccelerate);
                Assert.Empty(game.Errors);
            }
        }

        [Theory]
        [InlineData(MP_Pause.EButton.Audio)]
        [InlineData(MP_Pause.EButton.Controls)]
        public void ASettingsPageOpenedFromThePauseMenuKeepsTheRacePaused(MP_Pause.EButton button)
        {
            using (TestLevel level = new TestLevel())
            {
                // The audio page, and the key bindings, which the controls button opens for a
                // player on the keyboard.
                level.Game.WithAssets(AudioSettings(), KeyBindings());
                WithInGamePage<MP_Settings_Audio>(level, BuildSettingsPage);
                WithInGamePage<MP_Settings_Controls_Keybinds>(level, BuildKeyBindingsPage);
                OpenFromThePause(level, button, button == MP_Pause.EButton.Audio ? MP_Settings_Audio.c_pageId : MP_Settings_Controls_Keybinds.c_pageId);
                double clock = Gameplay.LevelFlow.Instance().CurrentStateTime;
                for (int frame = 0; frame < 10; ++frame)
                    EngineLoop.RunFrame();

                Assert.True(GameStateLevel.Instance().IsGamePaused);
                Assert.Equal(0f, Time.timeScale);
                Assert.Equal(clock, Gameplay.LevelFlow.Instance().CurrentStateTime);
                Assert.Empty(level.Game.Errors);
            }
        }

        [Fact]
        public void ASettingsPageWhoseBackGoesStraightToTheGameResumesTheRace()
        {
            using (TestLevel level = new TestLevel())
            {
                // The audio page's back (the pad's B) goes to the game page, past the pause menu.
                level.Game.WithAssets(AudioSettings());
                WithInGamePage<MP_Settings_Audio>(level, page =>
                {
                    BuildSettingsPage(page);
                    foreach (UiAction action in page.PageActions)
                    {
                        if (action is UiAction_MenuBack back)
                            back.TargetPageId = MP_Game.c_pageId;
                    }
                });
                OpenFromThePause(level, MP_Pause.EButton.Audio, MP_Settings_Audio.c_pageId);
                Assert.True(GameStateLevel.Instance().IsGamePaused);

                TestGame.Press(KeyCode.Escape);
                RunUntilOn(MP_Game.c_pageId);

                Assert.False(GameStateLevel.Instance().IsGamePaused);
                Assert.Equal(1f, Time.timeScale);
                Assert.Empty(level.Game.Errors);
            }
        }
    }
}
