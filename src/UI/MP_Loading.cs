/*
 * Fills the loading screen shown both when entering a level and when returning to the frontend,
 * reading the LevelLoadingContext singleton. It sets the level name and type, game mode texts, a
 * ranked season marker, the event title and description, and player tables for ranked modes. Open
 * does the one-time setup for each load: it picks a random loading hint and triggers a cloud save
 * for the local lead persona. GameUpdate then keeps the ranked player tables filled on every
 * update. Hint history arrays are stored on the LoadingProperties asset and allocated once per
 * page instance, so hints already shown are remembered across later opens. A static helper lets
 * other code play this page's transition-off sound.
 */
using System.Collections.Generic;
using System.Text;
using Engine;
using Engine.UI;
using Gameplay;
using Gameplay.Progression;
using OnlineServices;
using Player;
using UI;
using UnityEngine;
using UnityEngine.UI;



//-----------------------------------------------------------------------------

namespace UI
{
    public class MP_Loading : MenuPage
    {
        [ShowInUiEditor]
        public UiText           m_textLoadingState;
        [ShowInUiEditor]
        public GameObject       m_loadToGame;
        [ShowInUiEditor]
        public GameObject       m_loadToFrontend;

        [ShowInUiEditor]
        public UiText           m_textLevelType;
        [ShowInUiEditor]
        public UiText           m_textLevel;
        [ShowInUiEditor]
        public Image            m_imageLevel;

        [ShowInUiEditor]
        public UiText           m_textGameMode;
        [ShowInUiEditor]
        public GameObject       m_textGameModeItem;

        [ShowInUiEditor]
        public UiText           m_textGameModeText1;
        [ShowInUiEditor]
        public UiText           m_textGameModeText2;
        [ShowInUiEditor]
        public UiText           m_textGameModeText3;

        [ShowInUiEditor]
        public GameObject       m_GameModeTextBackground1;
        [ShowInUiEditor]
        public GameObject       m_GameModeTextBackground2;
        [ShowInUiEditor]
        public GameObject       m_GameModeTextBackground3;

        [ShowInUiEditor]
        public GameObject       m_GameModeSeasonIndicator;

        //-----------------------------

        [ShowInUiEditor]
        public UiText m_textHintTitleToGame;
        [ShowInUiEditor]
        public UiText m_textHintToGame;
        [ShowInUiEditor]
        public UiText m_textHintTitleFromGame;
        [ShowInUiEditor]
        public UiText m_textHintFromGame;
        [ShowInUiEditor]
        public GameObject m_eventPanel;
        [ShowInUiEditor]
        public UiText m_textEventTitle;
        [ShowInUiEditor]
        public UiText m_textEventDescription;
        [ShowInUiEditor]
        public Sprite m_defaultBackground;
        /// <summary>
        /// A reused buffer for building the level name localisation key. Its Length is reset to 0
        /// before each use, so earlier text never leaks into the key.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder(64);

        [ShowInUiEditor]
        public TableOfPlayers   m_tableTeamA;
        [ShowInUiEditor]
        public TableOfPlayers   m_tableTeamB;
        [ShowInUiEditor]
        public TableOfPlayers   m_tableElimination;
        [ShowInUiEditor]
        public TableOfPlayers   m_tableRace;

        /// <summary>
        /// Set once the first Open has sized every hint's History array. Later opens keep those
        /// arrays, and the shown marks in them, instead of reallocating.
        /// </summary>
        private bool            m_historyPopulated = false;

        [ShowInUiEditor]
        public SimpleTableHelper    m_simpleTableHelper;

        /// <summary>
        /// Created in Initialise only when the description exists and is valid. It stays null
        /// otherwise, and TriggerTransitionOffAudio checks for that.
        /// </summary>
        private Engine.Audio.SoundEvent m_transitionOffSoundEvent;
        [ShowInUiEditor]
        public Engine.Audio.SoundEventDescription m_transitionOffAudio = new Engine.Audio.SoundEventDescription();

        public Engine.Audio.SoundEvent         TransitionOffAudioEvent { get { return m_transitionOffSoundEvent; } }

        public static readonly int c_pageId = HashUtils.HashString("MP_Loading");
        public override int GetPageId() { return c_pageId; }

        //-----------------------------------------------------------------------------

        public override void Initialise()
        {
            base.Initialise();

            // Without a valid description no sound event is created, and the transition-off
            // trigger then does nothing.
            if (m_transitionOffAudio != null && m_transitionOffAudio.IsValid())
            {
                m_transitionOffSoundEvent = UiAudio.CreateUISoundEvent(m_transitionOffAudio);
            }
        }

        //-----------------------------------------------------------------------------

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
            ELobbyType lobbytype = loadingContext.LobbyType;

            // Ranked lobbies clear the inherited VOIP info flag. Every other lobby type sets it.
            if (lobbytype == ELobbyType.Ranked)
            {
                m_showVoipInfo = false;
            }
            else
            {
                m_showVoipInfo = true;
            }

            LoadingProperties loadingProperties = GameAssetSystem.GetAsset<LoadingProperties>();

            //-----------------------------

            if (loadingContext.LoadingToLevel)
            {
                // Exactly one of the two root objects ends up active: the in-game layout when
                // loading into a level, or the frontend layout otherwise. Only the in-game case
                // sets the level background image.
                if (m_loadToGame.activeSelf == false)
                {
                    m_loadToGame.SetActive(true);
                }

                if (m_loadToFrontend.activeSelf == true)
                {
                    m_loadToFrontend.SetActive(false);
                }

                SetBackground();
            }
            else
            {
                if (m_loadToGame.activeSelf == true)
                {
                    m_loadToGame.SetActive(false);
                }

                if (m_loadToFrontend.activeSelf == false)
                {
                    m_loadToFrontend.SetActive(true);
                }
            }

            if (m_textLevel != null)
            {
                // The level name becomes a localisation key with the "lng_" prefix. For example, a
                // level named X gives the key "lng_X".
                m_stringBuilder.Length = 0;
                m_stringBuilder.AppendFormat("lng_{0}", loadingContext.LevelName);
                m_textLevel.text = m_stringBuilder.ToString();
            }

            EGameArchetype gameArchetype = loadingContext.GameArchetype;

            if (m_textLevelType != null)
            {
                // Racing shows the "lng_track" label and Battle shows "lng_arena". Any other
                // archetype hides the label instead of leaving stale text.
                switch (gameArchetype)
                {
                    case EGameArchetype.Racing:
                    {
                        m_textLevelType.enabled = true;
                        m_textLevelType.text = "lng_track";
                    }
                    break;

                    case EGameArchetype.Battle:
                    {
                        m_textLevelType.enabled = true;
                        m_textLevelType.text = "lng_arena";
                    }
                    break;

                    default:
                    {
                        m_textLevelType.enabled = false;
                    }
                    break;
                }
            }


            // May be null. Each use below checks for that before reading the properties.
            GameModeProperties gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();

            if (m_textGameMode != null
             && gameModeProperties != null)
            {
                m_textGameMode.text = gameModeProperties.LocalisationTag;
            }

            // The game mode item is hidden for event lobbies and whenever there are no properties
            // for the current mode.
            bool showGameModeItem = lobbytype != ELobbyType.Event && gameModeProperties != null;
            if (m_textGameModeItem != null 
             && m_textGameModeItem.activeSelf != showGameModeItem)
            {
                m_textGameModeItem.SetActive(showGameModeItem);
            }

            // The three description texts are written only when all six objects exist and
            // properties are present. Otherwise they keep whatever text they had before.
            if (m_textGameModeText1 != null
             && m_textGameModeText2 != null
             && m_textGameModeText3 != null
             && m_GameModeTextBackground1 != null
             && m_GameModeTextBackground2 != null
             && m_GameModeTextBackground3 != null
             && gameModeProperties != null)
             {
                m_textGameModeText1.text = gameModeProperties.Description1Tag; 
                m_textGameModeText2.text = gameModeProperties.Description2Tag;
                m_textGameModeText3.text = gameModeProperties.Description3Tag;
            }


            // Show teams for ranked race, elimination, and team modes
            bool showRace = false;
            bool showElimination = false;
            bool showTeams = false;
            // Only ranked lobbies show player tables. For other lobby types, and for modes not
            // listed, all three flags stay false and every table is hidden below.
            if (lobbytype == ELobbyType.Ranked)
            {
                EGameMode gameMode = loadingContext.GameMode;
                switch (gameMode)
                {
                    case EGameMode.Race:            m_simpleTableHelper.PopulateSimpleSoloGame(m_tableRace);    showRace = true;        break;
                    case EGameMode.Elimination:     m_simpleTableHelper.PopulateSimpleSoloGame(m_tableElimination);     showElimination = true;   break;
                    case EGameMode.TeamDeathmatch:
                    case EGameMode.CaptureTheFlag:
                    case EGameMode.BombDelivery:
                    case EGameMode.Territory:
                        // All four team modes share the two-table team layout, with one table per
                        // side.
                        m_simpleTableHelper.PopulateSimpleTeamGame(m_tableTeamA, m_tableTeamB);
                        showTeams = true;
                        break;
                    default:
                    {
                        break;
                    }
                }
            }

            // Each of the four tables is shown or hidden on every open, so a table from an earlier
            // ranked load does not linger.
            m_tableRace._SetActive(showRace);
            m_tableElimination._SetActive(showElimination);
            m_tableTeamA._SetActive(showTeams);
            m_tableTeamB._SetActive(showTeams);

            // HINTS
            if (m_historyPopulated == false)
            {
                // Each hint set gets a History array the length of its Hints array, all false. One
                // flag per hint records that it has been shown.
                for (int i = 0; i < loadingProperties.HintEArray.Length; ++i)
                {
                    loadingProperties.HintEArray[i].History = new bool[loadingProperties.HintEArray[i].Hints.Length];
                }

                m_historyPopulated = true;
            }
            // Runs after the history arrays exist, because hint selection reads and writes them.
            ProcessHints(loadingProperties);

            bool isSpecialEvent = lobbytype == ELobbyType.Event;
            if (isSpecialEvent)
            {
                // Only event lobbies read the current event. Each localisation string is
                // translated only when it is not null, so a missing title or description keeps the
                // previous text.
                OnlineServices.Contracts.Event currentEvent = ProgressionSystem.Instance().ConfigurationData.CurrentEvent.CurrentEvent;
                if (m_textEventTitle != null && m_textEventDescription != null)
                {
                    if (currentEvent.DescriptionLocString != null)
                    {
                        m_textEventDescription.text = Localisation.GetTranslation(currentEvent.DescriptionLocString);
                    }
                    if (currentEvent.TitleLocString != null)
                    {
                        m_textEventTitle.text = Localisation.GetTranslation(currentEvent.TitleLocString);
                    }
                }
            }

            // Event lobbies show the event panel and hide the three mode description texts and
            // their backgrounds; other lobbies do the reverse. All of this runs only when the
            // event panel object exists.
            if (m_eventPanel != null)
            {
                if (m_eventPanel.activeSelf != isSpecialEvent)
                {
                    m_eventPanel.SetActive(isSpecialEvent);
                }

                m_textGameModeText1._SetActive(!isSpecialEvent);
                m_textGameModeText2._SetActive(!isSpecialEvent);
                m_textGameModeText3._SetActive(!isSpecialEvent);

                // activeSelf equal to isSpecialEvent means the background is in the wrong state,
                // so SetActive runs only when a change is needed.
                if (m_GameModeTextBackground1.activeSelf == isSpecialEvent)
                {
                    m_GameModeTextBackground1.SetActive(!isSpecialEvent);
                }
                if (m_GameModeTextBackground2.activeSelf == isSpecialEvent)
                {
                    m_GameModeTextBackground2.SetActive(!isSpecialEvent);
                }
                if (m_GameModeTextBackground3.activeSelf == isSpecialEvent)
                {
                    m_GameModeTextBackground3.SetActive(!isSpecialEvent);
                }
            }


            bool isRanked = lobbytype == ELobbyType.Ranked;
            // The season indicator is shown only for ranked lobbies.
            if (m_GameModeSeasonIndicator != null && m_GameModeSeasonIndicator.activeSelf != isRanked)
            {
                m_GameModeSeasonIndicator.SetActive(isRanked);
            }

            PersonaManager persona_manager = PersonaManager.Instance();

            // The cloud save is triggered only when both the persona manager and a local lead
            // persona exist.
            if (persona_manager != null)
            {
                Persona local_persona = persona_manager.LocalLeadPersona;

                if (local_persona != null)
                {
                    local_persona.TriggerCloudSave();
                }
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            if (m_textLoadingState != null)
            {
                // The loading state text is forced off on every update.
                m_textLoadingState.enabled = false;
            }

            //-----------------------------

            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
            ELobbyType lobbytype = loadingContext.LobbyType;

            // Show teams for ranked race, elimination, and team modes
            if (lobbytype == ELobbyType.Ranked)
            {
                // Repopulates the ranked tables on every update using the same mode mapping as
                // Open. It does not change which tables are visible; Open decides that.
                EGameMode gameMode = loadingContext.GameMode;
                switch (gameMode)
                {
                    case EGameMode.Race:            m_simpleTableHelper.PopulateSimpleSoloGame(m_tableRace);        break;
                    case EGameMode.Elimination:     m_simpleTableHelper.PopulateSimpleSoloGame(m_tableElimination);     break;
                    case EGameMode.TeamDeathmatch:
                    case EGameMode.CaptureTheFlag:
                    case EGameMode.BombDelivery:
                    case EGameMode.Territory:
                        m_simpleTableHelper.PopulateSimpleTeamGame(m_tableTeamA, m_tableTeamB);
                        break;
                    default:
                    {
                        break;
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------

        public static void TriggerTransitionOffAudio()
        {
            MenuSystem miss_sys = MenuSystem.Instance();
            // Finds the live loading page through MenuSystem. A missing menu system, a page of
            // another type, or a sound event that was never created all end without playing
            // anything.
            MP_Loading loading_page = miss_sys != null ? miss_sys.GetPageById(c_pageId) as MP_Loading : null;

            Engine.Audio.SoundEvent sound_event = loading_page != null ? loading_page.TransitionOffAudioEvent : null;
            if (sound_event != null)
            {
                sound_event.Play();
            }
        }

        //-----------------------------------------------------------------------------
        // HINTS

        private void ProcessHints(LoadingProperties loadingProperties)
        {
            // Both the to-game and from-game layouts get the same hint title.
            m_textHintTitleToGame.text = loadingProperties.HintTitle.ToString();
            m_textHintTitleFromGame.text = loadingProperties.HintTitle.ToString();

            // Debug game modes and debug lobbies skip hint selection and leave the hint texts
            // unchanged.
            if (LevelLoadingContext.Instance().GameMode != Gameplay.EGameMode.Debug &&
                LevelLoadingContext.Instance().LobbyType != ELobbyType.Debug)
            {
                // have a buffer to store all available hints based on game type & gamemode type
                List<HintArray> availableHints = new List<HintArray>();
                for (int i = 0; i < loadingProperties.HintEArray.Length; ++i)
                {
                    // check to see whether the hint can be shown in the current game mode / lobbytype combination
                    bool hintCanBeShown = false;
                    // This is the first filter, by loading context. Frontend loads need the Fe
                    // flag. Level loads need the flag that matches the lobby type: QuickPlay for
                    // Quick, RankedPlay for Ranked, SpecialEvent for Event, Skirmish for Local.
                    // Any other lobby type accepts no hint set.
                    if (!LevelLoadingContext.Instance().LoadingToLevel)
                    {
                        if (loadingProperties.HintEArray[i].Fe)
                        {
                            hintCanBeShown = true;
                        }
                    }
                    else
                    {
                        if (loadingProperties.HintEArray[i].QuickPlay 
                            && LevelLoadingContext.Instance().LobbyType == ELobbyType.Quick)
                        {
                            hintCanBeShown = true;
                        }
                        else if (loadingProperties.HintEArray[i].RankedPlay 
                            && LevelLoadingContext.Instance().LobbyType == ELobbyType.Ranked)
                        {
                            hintCanBeShown = true;
                        }
                        else if (loadingProperties.HintEArray[i].SpecialEvent 
                            && LevelLoadingContext.Instance().LobbyType == ELobbyType.Event)
                        {
                            hintCanBeShown = true;
                        }
                        else if (loadingProperties.HintEArray[i].Skirmish
                            && LevelLoadingContext.Instance().LobbyType == ELobbyType.Local)
                        {
                            hintCanBeShown = true;
                        }
                    }
                    
                    // if the hint can be shown, look at the game mode
                    if (hintCanBeShown)
                    {
                        // This is the second filter. A set is added if one of its mode flags
                        // matches the current mode, or if it is marked General. The else-if chain
                        // adds each set at most once; for example, a set with both Race and
                        // General set is added once during a race.
                        if (loadingProperties.HintEArray[i].Ctf 
                            && LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.CaptureTheFlag)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                        else if (loadingProperties.HintEArray[i].Bomb 
                            && LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.BombDelivery)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                        else if (loadingProperties.HintEArray[i].Territory 
                            && LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.Territory)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                        else if (loadingProperties.HintEArray[i].Race 
                            && LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.Race)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                        else if (loadingProperties.HintEArray[i].Elimination 
                            && LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.Elimination)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                        else if (loadingProperties.HintEArray[i].Deathmatch 
                            && LevelLoadingContext.Instance().GameMode == Gameplay.EGameMode.LocalDeathmatch)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                        else if (loadingProperties.HintEArray[i].General)
                        {
                            availableHints.Add(loadingProperties.HintEArray[i]);
                        }
                    }
                }

                if (availableHints.Count > 0)
                {
                    // Integer Random.Range excludes its upper bound, so both indexes stay inside
                    // the list and the array. A random set is drawn first, then a random hint
                    // inside it.
                    int selectedHint = UnityEngine.Random.Range(0, availableHints.Count);
                    int randomHintType = UnityEngine.Random.Range(0, availableHints[selectedHint].Hints.Length);
                    int loop = 0;
                    bool breakingLoop = false;
                    // Redraws while the drawn hint has already been shown. Once loop exceeds 10
                    // (the twelfth redraw), the histories of all candidate sets are cleared before
                    // drawing, so that final draw is accepted and the loop ends.
                    while (availableHints[selectedHint].History[randomHintType] == true && !breakingLoop)
                    {
                        if (loop > 10)
                        {
                            for (int j = 0; j < availableHints.Count; ++j)
                            {
                                ResetHistory(availableHints[j].History);
                            }
                            breakingLoop = true;
                        }
                        selectedHint = UnityEngine.Random.Range(0, availableHints.Count);
                        randomHintType = UnityEngine.Random.Range(0, availableHints[selectedHint].Hints.Length);
                        loop++;
                    }

                    // The chosen hint is marked as shown so later loads avoid it until the
                    // histories are cleared. Both layouts get the same hint text.
                    availableHints[selectedHint].History[randomHintType] = true;
                    m_textHintToGame.text = availableHints[selectedHint].Hints[randomHintType].ToString();
                    m_textHintFromGame.text = availableHints[selectedHint].Hints[randomHintType].ToString();
                }
            }
        }

        private void ResetHistory(bool[] history)
        {
            // Clears every shown mark in the history array so its hints can be drawn again.
            for (int i = 0; i < history.Length; ++i)
            {
                history[i] = false;
            }
        }
 
        private void SetBackground()
        {
            UiStreamLoader.Item loadingScreenItem = LevelLoadingContext.Instance().GetLevelImageItem();

            // The streamed level image is used only when its item exists and is in the On state.
            // In every other case the default background sprite is used.
            if (loadingScreenItem != null
             && loadingScreenItem.m_state == UiStreamLoader.Item.EState.On)
            {
                m_imageLevel.sprite = loadingScreenItem.m_image;
            }
            else
            {
                m_imageLevel.sprite = m_defaultBackground;
            }
        }
        //-----------------------------------------------------------------------------
        //-----------------------------------------------------------------------------
    }
}
