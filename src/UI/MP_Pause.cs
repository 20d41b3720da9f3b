/*
 * Pause menu page that pauses the level when entered going forward and unpauses when left going
 * backward. Moves into its settings sub-pages keep the game paused. On Open, every button is
 * hidden, then the buttons allowed for this lobby type, archetype and mutators are shown and
 * placed in order onto consecutive positions in m_positionsButtons. Open also sets the title, the
 * "paused by" subtitle for local lobbies, and whether the time panel is visible. GameUpdate
 * rewrites the time text on every update. Input is handled for the persona that opened the pause,
 * and the actionable methods respond to the buttons.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Gameplay;
using Engine.UI;
using static GameInputModule;

namespace UI
{
    /// <summary>
    /// Pause menu.
    /// </summary>
    public class MP_Pause : MenuPage
    {
        /// <summary>
        /// Hash of the page name; GetPageId returns it.
        /// </summary>
        public static readonly int c_pageId = Engine.HashUtils.HashString("MP_Pause");

        /// <summary>
        /// Each value indexes m_objects through an (int) cast.
        /// </summary>
        public enum EButton
        {
            Resume,
            ChangeCar,
            Controls,
            Audio,
            Restart,
            Quit,
            DebugFinish,
            DebugMusic
        }

        /// <summary>
        /// MaxButtons sizes the layout positions. Open shows at most five buttons, because
        /// ChangeCar needs a non-local lobby and Restart needs a local one. MaxDebug sizes
        /// m_positionsDebug.
        /// </summary>
        public enum EConstants
        {
            MaxButtons = 6,
            MaxDebug = 2
        }

        /// <summary>
        /// Maps each EButton value to a UiButton, serialized so it can be set in the editor.
        /// </summary>
        [Serializable]
        public class Buttons : Engine.EnumeratedProperties<EButton, UiButton>
        {
        }

        [ShowInUiEditor]
        public Buttons m_objects = new Buttons();
        [ShowInUiEditor]
        public Engine.UI.GameObjectFixedArray m_positionsButtons = new GameObjectFixedArray((int)EConstants.MaxButtons);
        [ShowInUiEditor]
        public Engine.UI.GameObjectFixedArray m_positionsDebug = new GameObjectFixedArray((int)EConstants.MaxDebug);
        [ShowInUiEditor]
        public UiText m_title;
        [ShowInUiEditor]
        public UiText m_titleSub;
        [ShowInUiEditor]
        public RectTransform m_timeRootTransform;
        [ShowInUiEditor]
        public UiText m_timeTitle;
        [ShowInUiEditor]
        public UiText m_timeValue;

        /// <summary>
        /// Reused buffers: m_stringBuilder builds the subtitle after being cleared with Length = 0,
        /// and m_gameTimeBuilder is filled by TimeIndicator on every update.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder(64);
        private StringBuilder m_gameTimeBuilder = new StringBuilder(64);
        /// <summary>
        /// Read once in Open from the loading context and passed to GetGameTimeText on every
        /// update.
        /// </summary>
        private bool m_isRace;
        private float m_timeLimit;
        private float m_overtimeDuration;
        /// <summary>
        /// True from a forward Open until a backward Deactivate; IsPauseable reports it.
        /// </summary>
        private bool m_isPaused;

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override bool IsPauseable()
        {
            return m_isPaused;
        }

        public override void Open(UiPage originatorPage)
        {
            SetAnimUseUnscaledTime(true);

            base.Open(originatorPage);

            // Only a forward open pauses the game; returning from a settings sub-page opens going
            // backward while the game is still paused.
            if (m_isTransitionForward)
            {
                m_isPaused = true;
                GameStateLevel.Instance().SetGamePaused(true);
            }

            // Disable all buttons.
            for (int i = 0; i < m_objects.Count; ++i)
            {
                if (m_objects[i] != null)
                {
                    m_objects[i]._SetActive(false);

                    // We only want the buttons (not any result hilites) to scale independent of timeScale.
                    m_objects[i].animator.updateMode = AnimatorUpdateMode.UnscaledTime;
                }
            }

            // Set the pause button positions.
            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();

            // TutorialRace counts as a race for the time display.
            m_isRace = (loadingContext.GameMode == EGameMode.Race || loadingContext.GameMode == EGameMode.TutorialRace);
            m_timeLimit = loadingContext.TimeLimit;
            m_overtimeDuration = GameModeSpecificProperties.GetCurrentGameModeProperties().OvertimeDuration;
            ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
            // Next free layout slot. Each shown button takes it and advances it, so buttons pack
            // without gaps. Example, online battle: Resume 0, ChangeCar 1, Audio 2, Controls 3,
            // Quit 4. Local: Resume 0, Audio 1, Controls 2, Restart 3, Quit 4.
            int posIdx = 0;
            // False only in a local lobby when a player other than the lead persona opened the
            // pause; Audio, Restart and Quit are then shown but not interactable.
            bool isLocalHost = true;

            if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Local && EngineUiModule.Instance().CurrentPlayer != null && EngineUiModule.Instance().CurrentPlayer != Player.PersonaManager.Instance().LocalLeadPersona)
            {
                isLocalHost = false;
            }

            // Mandatory options...
            {
                m_objects[(int)EButton.Resume]._SetActive(true);
                RectTransform resumeRect = m_objects[(int)EButton.Resume].GetComponent<RectTransform>();
                RectTransform posResume = m_positionsButtons[posIdx].GetComponent<RectTransform>();
                resumeRect.position = posResume.position;
                resumeRect.pivot = posResume.pivot;
                ++posIdx;
            }

            // Local..
            {
                bool showChangeCar = false;
                bool changeCarEnabled = false;

                // In a tutorial, ChangeCar is always shown and enabled once the FirstRaceFinished
                // stage is reached. In a non-local battle, it is shown when the
                // ExclusiveVehicleSelection mutator is 0 and enabled when RandomSpawn is 0.
                if (lobbyType == ELobbyType.Tutorial)
                {
                    showChangeCar = true;
                    changeCarEnabled = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() >= Tutorials.TutorialModule.ETutorialStage.FirstRaceFinished;
                }
                else if (LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Battle && lobbyType != ELobbyType.Local)
                {
                    showChangeCar = LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.ExclusiveVehicleSelection) == 0;
                    changeCarEnabled = LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.RandomSpawn) == 0;
                }

                if (showChangeCar)
                {
                    m_objects[(int)EButton.ChangeCar]._SetActive(true);
                    m_objects[(int)EButton.ChangeCar].interactable = changeCarEnabled;
                    RectTransform changeCarRect = m_objects[(int)EButton.ChangeCar].GetComponent<RectTransform>();
                    RectTransform posChangeCar = m_positionsButtons[posIdx].GetComponent<RectTransform>();
                    changeCarRect.position = posChangeCar.position;
                    changeCarRect.pivot = posChangeCar.pivot;
                    ++posIdx;
                }
            }

            // Mandatory options...
            {
                m_objects[(int)EButton.Audio]._SetActive(true);
                m_objects[(int)EButton.Audio].interactable = isLocalHost;
                RectTransform audioRect = m_objects[(int)EButton.Audio].GetComponent<RectTransform>();
                RectTransform posAudio = m_positionsButtons[posIdx].GetComponent<RectTransform>();
                audioRect.position = posAudio.position;
                audioRect.pivot = posAudio.pivot;
                ++posIdx;
            }

            {
                m_objects[(int)EButton.Controls]._SetActive(true);
                RectTransform controlsRect = m_objects[(int)EButton.Controls].GetComponent<RectTransform>();
                RectTransform posControls = m_positionsButtons[posIdx].GetComponent<RectTransform>();
                controlsRect.position = posControls.position;
                controlsRect.pivot = posControls.pivot;
                ++posIdx;
            }

            // Local
            if (lobbyType == ELobbyType.Local)
            {
                m_objects[(int)EButton.Restart]._SetActive(true);
                m_objects[(int)EButton.Restart].interactable = isLocalHost;
                RectTransform restartRect = m_objects[(int)EButton.Restart].GetComponent<RectTransform>();
                RectTransform posRestart = m_positionsButtons[posIdx].GetComponent<RectTransform>();
                restartRect.position = posRestart.position;
                restartRect.pivot = posRestart.pivot;
                ++posIdx;
            }

            // Mandatory options...
            {
                m_objects[(int)EButton.Quit]._SetActive(true);
                m_objects[(int)EButton.Quit].interactable = isLocalHost;
                RectTransform quitRect = m_objects[(int)EButton.Quit].GetComponent<RectTransform>();
                RectTransform posQuit = m_positionsButtons[posIdx].GetComponent<RectTransform>();
                quitRect.position = posQuit.position;
                quitRect.pivot = posQuit.pivot;
                ++posIdx;
            }

            // Initial focus button.
            SetSelected(m_objects[(int)EButton.Resume], false);

            // Show who may be paused?
            if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Local)
            {
                // Names the lead persona unless a CurrentPlayer is set.
                Player.Persona pauseTrigger = Player.PersonaManager.Instance().LocalLeadPersona;

                if (EngineUiModule.Instance().CurrentPlayer != null)
                {
                    pauseTrigger = EngineUiModule.Instance().CurrentPlayer;
                }

                m_stringBuilder.Length = 0;
                // Subtitle is the translated "lng_paused_by" text, a space, and the player's name.
                m_stringBuilder.AppendFormat("{0} {1}", Engine.Localisation.GetTranslation("lng_paused_by"), pauseTrigger.GetName());
                m_titleSub.SetTranslation(m_stringBuilder.ToString());
                m_titleSub._SetActive(true);
            }
            else
            {
                m_titleSub._SetActive(false);
            }

            // Event title
            bool showTime = false;
            string titleString = "lng_paused";
            // The timer and fuller title appear only outside local and tutorial lobbies and not in
            // Elimination.
            if (LevelLoadingContext.Instance().LobbyType != ELobbyType.Local && LevelLoadingContext.Instance().LobbyType != ELobbyType.Tutorial && LevelLoadingContext.Instance().GameMode != EGameMode.Elimination)
            {
                showTime = true;
                titleString = "lng_pause_title";
            }
            m_title.text = titleString;

            // The time panel is hidden by scaling it to zero rather than deactivating it.
            Vector3 showTimeScale = showTime ? Vector3.one : Vector3.zero;
            m_timeRootTransform.localScale = showTimeScale;
        }

        public override void Deactivate()
        {
            // Leaving backward clears CurrentPlayer and unpauses; forward moves into sub-pages
            // keep the pause.
            if (m_isTransitionForward == false)
            {
                EngineUiModule.Instance().CurrentPlayer = null;
                GameStateLevel.Instance().SetGamePaused(false);
                m_isPaused = false;
            }

            base.Deactivate();
        }

        public override void GameHandleInput(Player.Persona persona)
        {
            // While a CurrentPlayer is set, input is handled as coming from that player, whichever
            // persona sent it.
            if (EngineUiModule.Instance().CurrentPlayer != null)
            {
                base.GameHandleInput(EngineUiModule.Instance().CurrentPlayer);
            }
            else
            {
                base.GameHandleInput(persona);
            }
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // The time label depends on the archetype and is reassigned on every update.
            if(LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Battle)
            {
                m_timeTitle.text = "lng_pause_battle_ends";
            }
            else
            {
                m_timeTitle.text = "lng_pause_event_time";
            }

            if (m_timeValue != null)
            {
                TimeIndicator.GetGameTimeText(m_isRace,
                                              m_timeLimit,
                                              m_overtimeDuration,
                                              m_gameTimeBuilder);

                m_timeValue.text = m_gameTimeBuilder.ToString();
            }
        }

        [UiActionable]
        public void OnDebugFinishPressed()
        {
            // Marks the local lead entrant finished, then ends the level flow.
            GameStateLevel.Instance().OnEntrantFinish(EntrantSystem.Instance().LocalLeadEntrant);
            LevelFlowSystem.Instance().FinishFlow();
        }

        [UiActionable]
        public void OnStopMusic()
        {
            // Toggles the music between stopped and playing, then relabels the debug music button.
            Engine.Audio.MusicManager manager = Engine.Audio.AudioSystem.Instance().m_musicManager;
            Engine.Audio.MusicState currentState = manager.GetCurrentState();

            if (currentState.m_stopped == true)
            {
                manager.RestartMusic(true);
            }
            else
            {
                manager.StopMusic(true);
            }

            SetupMusicButton();
        }

        [UiActionable]
        public void OnChangeCar()
        {
            // In a tutorial the menu steps back before the car select overlay opens; in other
            // lobbies the overlay opens over this page.
            if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Tutorial)
            {
                MenuSystem.Instance().Back();
            }
            OverlaySystem.Instance().Open(OP_CarSelect.c_pageId, this);
        }

        [UiActionable]
        public void OnAudioSettings()
        {
            MenuSystem.Instance().Forward(MP_Settings_Audio.c_pageId);
        }

        [UiActionable]
        public void OnControlSettings()
        {
            // The keybinds page opens only when a CurrentPlayer is set and their last input came
            // from a keyboard; otherwise the general controls page opens.
            if (EngineUiModule.Instance().CurrentPlayer == null)
            {
                MenuSystem.Instance().Forward(MP_Settings_Controls.c_pageId);
            }
            else
            {
                Player.Persona currentPlayer = EngineUiModule.Instance().CurrentPlayer;
                if (currentPlayer.LastInput.GetDeviceType() == eDeviceType.Keyboard)
                {
                    MenuSystem.Instance().Forward(MP_Settings_Controls_Keybinds.c_pageId);
                }
                else
                {
                    MenuSystem.Instance().Forward(MP_Settings_Controls.c_pageId);
                }
            }
        }


        [UiActionable]
        public void OnQuit()
        {
            // Quitting goes through the level's quit prompt rather than leaving at once.
            GameStateLevel.Instance().PromptQuit();
        }

        /// <summary>
        /// Labels the debug music button to match the music state; the stop label includes the
        /// current sound switch value.
        /// </summary>
        public void SetupMusicButton()
        {
            Engine.Audio.MusicManager manager = Engine.Audio.AudioSystem.Instance().m_musicManager;
            Engine.Audio.MusicState currentState = manager.GetCurrentState();

            if (currentState.m_stopped == true)
            {
                m_objects[(int)EButton.DebugMusic].SetTitleText(string.Format("Start Music", currentState.m_soundSwitch.Value));
            }
            else
            {
                m_objects[(int)EButton.DebugMusic].SetTitleText(string.Format("Stop Music ({0})", currentState.m_soundSwitch.Value));
            }
        }
    }
}
