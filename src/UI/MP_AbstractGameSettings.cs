/*
 * A base menu page for multiplayer game setup. It builds the option lists (game mode, level,
 * vehicle, laps, time limit and points limit) as toggle data sources, and it remembers the last
 * mode and level picked for each level type in static arrays. It also copies the current picks
 * into the LevelLoadingContext singleton. Open activates and opens the game lobby, resets the
 * shared lobby values when hosting, then fills the lists before base.Open runs. Each GameUpdate,
 * the host assigns teams, publishes the countdown and settings, and steps through AI spawning
 * before the level load. Clients read the countdown and mode back and lock the mode toggle.
 */
using System.Collections.Generic;

using Engine;
using Gameplay;
using Multiplayer;
using Player;
using OnlineServices;
using Engine.UI;
using Engine.Collections;

using System.Text;

namespace UI
{
    public abstract class MP_AbstractGameSettings : MenuPage
    {
        /// <summary>
        /// Length of the countdown in seconds; CountdownRemaining is derived by subtracting the
        /// elapsed timer from it.
        /// </summary>
        protected const float c_countdownDuration = 30.0f;

        // UI
        [ShowInUiEditor] public UiText m_raceButtonText;
        [ShowInUiEditor] public UiText m_networkMessageText;

        [ShowInUiEditor] public UiToggle m_levelToggle;
        [ShowInUiEditor] public UiToggle m_vehicleToggle;
        [ShowInUiEditor] public UiToggle m_lapCountToggle;
        [ShowInUiEditor] public UiToggle m_gameModeToggle;
        [ShowInUiEditor] public UiToggle m_timeLimitToggle;
        [ShowInUiEditor] public UiToggle m_fragLimitToggle;

        /// <summary>
        /// Data sources handed to the toggles through SetDataSource. Game mode entries are
        /// UiToggleDataInt holding an EGameMode cast to int, level entries are UiToggleDataString
        /// holding the level name, and lap, time and frag entries are plain display strings.
        /// </summary>
        protected ObservableList<object> m_gameModeNames;
        protected ObservableList<object> m_levelNames;
        protected ObservableList<object> m_vehicleNames;
        protected ObservableList<object> m_lapCountEntries;
        protected ObservableList<object> m_timeLimitEntries;
        protected ObservableList<object> m_fragLimitEntries;

        /// <summary>
        /// These run parallel to the display lists, one entry per toggle position. m_vehicleIndices
        /// maps a position to a VehicleLoaderModule index, because filtered vehicles leave gaps.
        /// The other two hold the numeric value behind each label.
        /// </summary>
        protected List<int> m_vehicleIndices;
        protected List<int> m_timeLimitValues;
        protected List<int> m_fragLimitValues;

        /// <summary>
        /// Set only when the static default arrays are first created, so it stays zero on later
        /// instances that find the arrays already built.
        /// </summary>
        protected int m_numDefaults;
        /// <summary>
        /// Static, so the remembered choices survive reopening and are shared by every subclass.
        /// Both arrays are indexed by (int)ELevelType and hold toggle positions, not level or mode
        /// ids.
        /// </summary>
        protected static int[] m_trackDefaultId = null;
        protected static int[] m_gameModeDefaultId = null;

        // gameplay
        protected bool m_inControl; 
        protected int m_aiVehicleIndex;               // the vehicle for the ai to use

        protected bool m_countdownStarted;
        protected float m_countdownTimer;
        protected bool CountdownStarted
        {
            get { return m_countdownStarted; }
            set { m_countdownStarted = value; }
        }
        /// <summary>
        /// Stored internally as elapsed time. For example, setting 12 makes the timer 18, and
        /// reading then gives 30 - 18 = 12. Nothing clamps it, so a timer past 30 reads as
        /// negative.
        /// </summary>
        protected float CountdownRemaining
        {
            get { return c_countdownDuration - m_countdownTimer;  }
            set { m_countdownTimer = c_countdownDuration - value; }
        }
        
        private bool m_proceedingToGame;              // true when the UI is closing because we're going into a game
        private bool m_spawningAi;                    // true if we're in the process of spawning in an AI or AIs
        private bool m_waitingForAiConfirmation;      // true if we're waiting for all AI players to die
        private StringBuilder m_stringBuilder = new StringBuilder(64);

        /// <summary>
        /// The returned value indexes the static default arrays, so it must lie within the
        /// ELevelType range.
        /// </summary>
        protected abstract ELevelType GetActiveLevelType();
        protected abstract bool GetTeamsEnabled();
        public abstract bool HasAi();

        //=============================================================================
        // OVERRIDDEN METHODS
        //=============================================================================
         
        protected override void Awake()
        {
            base.Awake();
        }

        //For disconnections on the Back on the InRoom Screen
        public override void Deactivate()
        {
            // Open sets m_proceedingToGame to true. Only OnBack and CheckForDisconnect clear it,
            // so the lobby is shut down only on those exits.
            if (!m_proceedingToGame)
            {
                PersonaManager.Instance().GameLobby.ShutdownLobby(null);
            }
            base.Deactivate();
        }

        public override void Open(UiPage originatorPage)
        {
            // Computed before InitialiseLists, which reads it to set each toggle's interactable
            // state.
            m_inControl = !UnityEngine.Networking.NetworkManager.singleton.isNetworkActive || MMNetworkManager.IsHost;
            m_countdownStarted = false;
            m_proceedingToGame = true;
            m_spawningAi = false;
            m_waitingForAiConfirmation = false;
            m_countdownTimer = 0.0f;

            // Created once and left all zero, so the first visit to any level type selects the
            // first entry in each list.
            if ( m_trackDefaultId == null || m_gameModeDefaultId == null )
            {
                m_numDefaults = EnumUtils.Count<ELevelType>();
                m_trackDefaultId = new int[ m_numDefaults ];
                m_gameModeDefaultId = new int[ m_numDefaults ];
                for ( int index = 0; index < m_numDefaults; index++ )
                {
                    m_trackDefaultId[ index ] = 0;
                    m_gameModeDefaultId[ index ] = 0;
                }
            }

            GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;

            // The lobby is activated before it is opened, and each step runs only if that state is
            // not already set, so reopening the page does not repeat them.
            if (!gameLobby.IsActive)
            {
                gameLobby.ActivateLobby(null, 0, false);
            }
            if (!gameLobby.IsOpen)
            {
                gameLobby.OpenLobby();
            }

            // Sync up the host on startup for lobby variables that gets reset.
            if (UnityEngine.Networking.NetworkManager.singleton.isNetworkActive && MMNetworkManager.IsHost)
            {
                // The host clears the shared countdown and AI values so that values from an
                // earlier session do not reach clients.
                DAOGameLobby mpLobbyDAO = LevelLoadingContext.Instance().DataManager.GetDAO<DAOGameLobby>();
                mpLobbyDAO.AiVehicleIndex = 0;
                mpLobbyDAO.CountdownStarted = false;
                mpLobbyDAO.CountdownTimer = 0.0f;
            }

            // Must run before the SetToggleDefault calls below, because it creates the entry lists
            // those calls search.
            InitialiseLists();

            string value;
            LevelLoadingContext ctx = LevelLoadingContext.Instance();
            if (m_timeLimitToggle != null)
            {
                // The text must match the entry format exactly, including the "s" suffix. For
                // example, TimeLimit 90 gives "90s", which is entry 3. A value not in the list
                // falls back to entry 0.
                value = string.Format("{0}s", ctx.TimeLimit);
                SetToggleDefault(m_timeLimitToggle, m_timeLimitEntries, value);
            }
            if (m_lapCountToggle != null)
            {
                value = string.Format("{0}", ctx.LapLimit);
                SetToggleDefault(m_lapCountToggle, m_lapCountEntries, value);
            }
            if (m_fragLimitToggle != null)
            {
                // Frag entries step by 10, so a PointsLimit such as 35 finds no match and selects
                // entry 0.
                value = string.Format("{0}", ctx.PointsLimit);
                SetToggleDefault(m_fragLimitToggle, m_fragLimitEntries, value);
            }

            if (m_raceButtonText != null)
            {
                string startText = "Go!";
                // Clients on a network session see "Ready!" instead of "Go!".
                if (LevelLoadingContext.IsNetworkActive && !LevelLoadingContext.IsHost)
                {
                    startText = "Ready!";
                }
                m_raceButtonText.text = startText;
            }

            base.Open(originatorPage);
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            // Closing the lobby, then stopping advertising and searching only when a matchmaking
            // provider exists.
            PersonaManager.Instance().GameLobby.CloseLobby();
            if (MMNetworkManager.MatchmakingProvider != null)
            {
                MMNetworkManager.MatchmakingProvider.StopAdvertisingGame();
                MMNetworkManager.MatchmakingProvider.StopGameSearch();
            }
            base.Close(causativePage, force);
        }

        //=============================================================================
        // UPDATE
        //=============================================================================

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            // No work is done while the page is off; base.GameUpdate still runs.
            if (State != UiPage.EState.eState_Off)
            {
                LevelLoadingContext ctx = LevelLoadingContext.Instance();
                GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;
                int numMembers = gameLobby.MemberCount;

                for (int persIndex = 0; persIndex < numMembers; persIndex++)
                {
                    Persona pers = gameLobby.GetMemberByArrayIndex(persIndex);
                    DAOLobby mpLobby = pers.GetDAO<DAOLobby>();
                    if (LevelLoadingContext.IsHost)
                    {
                        // The host sets teams from lobby index parity every frame: even indices go
                        // to team 0 and odd ones to team 1, so index 3 gets TeamID 1.
                        mpLobby.TeamChoice = (TeamManager.TeamID)(mpLobby.LobbyIndex % 2);
                    }
                }

                if (LevelLoadingContext.IsHost)
                {
                    // First stage of AI spawning, entered after OnReadyButtonPressed sets
                    // m_spawningAi. The page waits until every lobby member has a valid
                    // NetworkInstanceId. The LoadingToLevel check stops these stages once a load
                    // is under way.
                    if (m_spawningAi && !m_waitingForAiConfirmation && !ctx.LoadingToLevel)
                    {
                        // we're spawning in, have all the players confirmed that they've spawned in yet
                        bool allPlayersSpawnedIn = true;
                        for (int persIndex = 0; persIndex < numMembers; persIndex++)
                        {
                            Persona pers = gameLobby.GetMemberByArrayIndex(persIndex);
                            if (pers.NetworkInstanceId == UnityEngine.Networking.NetworkInstanceId.Invalid)
                            {
                                allPlayersSpawnedIn = false;
                                break;
                            }
                        }

                        if (allPlayersSpawnedIn)
                        {
                            m_waitingForAiConfirmation = true;
                        }
                    }

                    // Second stage: while no load is in progress, the page stores the lobby type
                    // and level name in the context and asks the network manager to load that
                    // level.
                    if (m_waitingForAiConfirmation && !ctx.LoadingToLevel)
                    {
                        bool allAiDied = true;

                        if (allAiDied)
                        {
                            ctx.LobbyType = ELobbyType.Debug;
                            ctx.LevelName = GetLevelName();

                            MMNetworkManager.SendLoadLevelRequest(ctx.LevelName);
                        }
                    }
                }

                if (LevelLoadingContext.IsNetworkActive)
                {
                    DAOGameLobby daoGameLobby = LevelLoadingContext.Instance().DataManager.GetDAO<DAOGameLobby>();
                    
                    // The host republishes the countdown and all settings every frame, so clients
                    // pick up changes without separate events.
                    if (LevelLoadingContext.IsHost)
                    {
                        // let the clients know when the countdown is going, and how much is left on it
                        daoGameLobby.CountdownStarted = this.CountdownStarted;
                        daoGameLobby.CountdownTimer = this.CountdownRemaining;
                        
                        ctx.LobbyType = ELobbyType.Debug;
                        ctx.TeamsEnabled = GetTeamsEnabled();
                        ctx.GameMode = GetActiveGameMode();
                        ctx.TimeLimit = GetTimeLimit();
                        ctx.PointsLimit = GetPointsLimit();
                        ctx.LapLimit = GetLapCount();
                        ctx.LevelName = GetLevelName();
                    }
                    else
                    {
                        // The client mirrors the host's values; the CountdownRemaining setter
                        // converts the remaining time back into elapsed time.
                        CountdownStarted = daoGameLobby.CountdownStarted;
                        CountdownRemaining = daoGameLobby.CountdownTimer;

                        if (m_gameModeToggle != null)
                        {
                            // The page finds the position whose stored int equals ctx.GameMode and
                            // defaults to position 0 when there is no match. It writes the toggle
                            // only when the position differs.
                            int desiredIndex = 0;
                            for (int i = 0; i < m_gameModeNames.Count; i++)
                            {
                                if ( ((UiToggleDataInt)m_gameModeNames[ i ]).m_value == (int)ctx.GameMode )
                                {
                                    desiredIndex = i;
                                    break;
                                }
                            }
                            
                            if (m_gameModeToggle.CurrentIndex != desiredIndex)
                            {
                                m_gameModeToggle.CurrentIndex = desiredIndex;
                            }
                            if (m_gameModeToggle.interactable)
                            {
                                m_gameModeToggle.interactable = false;
                            }
                        }
                    }
                }
            }

            base.GameUpdate(timeDelta);
        }

        //=============================================================================
        // UI EVENTS
        //=============================================================================

        [UiActionable]
        public void OnTrackTypeChanged()
        {
            // A track type change is handled exactly as a mode change.
            OnGameModeChanged();
        }
        [UiActionable]
        public void OnGameModeChanged()
        {
            // The level list is rebuilt first because GetOverrideLevelType depends on the newly
            // selected mode.
            RefreshLevelSelectToggle();
            RefreshModeSpecificProperties();

            ELevelType activeLevelType = GetActiveLevelType();

            // The mode position is stored under the page's own level type, while OnTrackChanged
            // stores the level under the override type.
            m_gameModeDefaultId[ (int)activeLevelType ] = m_gameModeToggle.CurrentIndex;
        }
        [UiActionable]
        public void OnTrackChanged()
        {
            ELevelType overrideType = GetOverrideLevelType();

            // Keyed by override type, so a Debug page remembers separate levels for arena, track
            // and debug modes.
            m_trackDefaultId[ (int)overrideType ] = m_levelToggle.CurrentIndex;
        }

        [UiActionable]
        public virtual void OnRaceButtonPressed()
        {
            // The button is ignored while AI spawning is in progress, as are Ready and Back.
            if (m_spawningAi)
            {
                return;
            }

            // The current picks are copied into the context without starting a load; this method
            // is virtual, so subclasses can extend it.
            LevelLoadingContext ctx = LevelLoadingContext.Instance();
            ctx.LobbyType = ELobbyType.Debug;
            ctx.TeamsEnabled = GetTeamsEnabled();
            ctx.GameMode = GetActiveGameMode();
            ctx.LevelName = GetLevelName();
            ctx.PointsLimit = GetPointsLimit();
            ctx.TimeLimit = GetTimeLimit();
            ctx.LapLimit = GetLapCount();
        }

        [UiActionable]
        public void OnReadyButtonPressed()
        {
            if (m_spawningAi)
            {
                return;
            }

            LevelLoadingContext ctx = LevelLoadingContext.Instance();
            // Only the host acts here; on a client this method does nothing.
            if (LevelLoadingContext.IsHost)
            {
                if (HasAi())
                {
                    // Set before spawning so that GameUpdate starts polling for spawned players
                    // and the other buttons are blocked.
                    m_spawningAi = true;

                    ctx.SetupAi();

                    List<UnityEngine.Networking.PlayerController> localPlayers = UnityEngine.Networking.ClientScene.localPlayers;
                    int numLocalPlayers = localPlayers.Count;

                    GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;
                    int personaCount = gameLobby.MemberCount;
                    for (int persIndex = 0; persIndex < personaCount; ++persIndex)
                    {
                        Persona pers = gameLobby.GetMemberByArrayIndex(persIndex);
                        if (pers.IsLocal && pers.IsNPC)
                        {
                            // Each local NPC takes the next free player controller id after the
                            // existing local players. With one local player, the NPCs get ids 1, 2
                            // and so on.
                            short playerControllerID = (short)numLocalPlayers;
                            MMNetworkProxy.CreationParams networkCreationParams = MMNetworkProxy.GetCreationMessageToSend(pers, playerControllerID);
                            UnityEngine.Networking.ClientScene.AddPlayer(UnityEngine.Networking.ClientScene.readyConnection, playerControllerID, networkCreationParams);
                            ++numLocalPlayers;
                        }

                    }
                }
                else
                {
                    // Without AI, the host requests the level load at once.
                    MMNetworkManager.SendLoadLevelRequest(GetLevelName());
                }
            }
        }

        [UiActionable]
        public void OnBack()
        {
            if (m_spawningAi)
            {
                return;
            }

            // Cleared so that Deactivate shuts down the lobby on the way out.
            m_proceedingToGame = false;

            MMNetworkManager.StopMMNetworkGameSession(true);
            MenuSystem.Instance().Back();
        }

        /// <summary>
        /// A Debug page selects levels by the type the current mode's archetype needs. Any other
        /// archetype keeps Debug, which lists every level.
        /// </summary>
        protected ELevelType GetOverrideLevelType()
        {
            ELevelType activeLevelType = GetActiveLevelType();
            if ( activeLevelType == ELevelType.Debug )
            {
                switch ( GameMode.GetGameArchetype(GetActiveGameMode()) )
                {
                    case EGameArchetype.Battle: activeLevelType = ELevelType.Arena; break;
                    case EGameArchetype.Racing: activeLevelType = ELevelType.Track; break;
                    case EGameArchetype.Debug: activeLevelType = ELevelType.Debug; break;

                    default: break;
                }
            }
            // Pages whose type is not Debug return their own type unchanged.
            return activeLevelType;
        }

        protected virtual EGameMode GetActiveGameMode()
        {
            // Requires m_gameModeToggle and m_gameModeNames to exist and the current position to
            // be within the list.
            EGameMode gameMode = (EGameMode)((UiToggleDataInt)m_gameModeNames[m_gameModeToggle.CurrentIndex]).m_value;
            return gameMode;
        }
        protected virtual string GetLevelName()
        {
            // Falls back to position 0 when there is no toggle or no selection, which requires a
            // non-empty level list.
            int index = 0;
            if (m_levelToggle != null && m_levelToggle.CurrentIndex >= 0)
            {
                index = m_levelToggle.CurrentIndex;
            }
            return ((UiToggleDataString)m_levelNames[index]).m_value;
        }
        protected virtual int GetPlayerVehicleIndex()
        {
            int index = 0;
            if (m_vehicleToggle != null && m_vehicleToggle.CurrentIndex >= 0)
            {
                index = m_vehicleToggle.CurrentIndex;
            }
            // Maps the toggle position back to the loader index. If loader vehicle 1 was filtered
            // out, position 1 returns index 2.
            return m_vehicleIndices[index];
        }
        protected virtual int GetLapCount()
        {
            // Lap entries are "0" to "99", so the parsed value equals the position. TryParse
            // writes 0 to lapCount on failure, so the default of 3 applies only when there is no
            // toggle or no selection.
            int lapCount = 3;
            if (m_lapCountToggle != null && m_lapCountToggle.CurrentIndex >= 0)
            {
                int index = m_lapCountToggle.CurrentIndex;
                string value = m_lapCountEntries[index] as string;
                if (!int.TryParse(value, out lapCount))
                {
                }
            }
            return lapCount;
        }
        protected virtual int GetTimeLimit()
        {
            // The default of 3 applies only when no value list exists; otherwise the limit is
            // position × 30 seconds, so position 4 gives 120.
            int timeLimit = 3;
            int index = 0;
            if (m_timeLimitToggle != null && m_timeLimitToggle.CurrentIndex >= 0)
            {
                index = m_timeLimitToggle.CurrentIndex;
            }
            if (m_timeLimitValues != null)
            {
                timeLimit = m_timeLimitValues[index];
            }
            return timeLimit;
        }
        protected virtual int GetPointsLimit()
        {
            int pointsLimit = 0;
            // Elimination always uses 10 whatever the toggle shows. Other modes use position × 10,
            // and the result is 0 when there is no toggle or value list.
            if ( GetActiveGameMode() == EGameMode.Elimination )
            {
                pointsLimit = 10;
            }
            else if ( m_fragLimitToggle != null && m_fragLimitValues != null && m_fragLimitToggle.CurrentIndex >= 0 )
            {
                int index = m_fragLimitToggle.CurrentIndex;
                pointsLimit = m_fragLimitValues[index];
            }
            return pointsLimit;
        }

        //=============================================================================
        // HELPERS
        //=============================================================================

        private void SetToggleDefault(UiToggle toggleButton, ObservableList<object> values, string value)
        {
            // Entries that are not strings compare as null and never match; with no match,
            // position 0 is selected.
            int index = 0;
            for (int i = 0; i < values.Count; ++i)
            {
                if (values[i] as string == value)
                {
                    index = i;
                    break;
                }
            }
            toggleButton.CurrentIndex = index;
        }


        protected virtual void InitialiseLists()
        {
            // Modes are filled first because the level list's override type depends on the
            // selected mode.
            RefreshGameModes();

            RefreshLevelSelectToggle();
            RefreshModeSpecificProperties();

            if (m_vehicleToggle != null)
            {
                VehicleLoaderModule vlm = VehicleLoaderModule.Instance();
                int maxVehicles = vlm.GetVehicleCount();

                m_vehicleNames = new ObservableList<object>(maxVehicles);
                m_vehicleIndices = new List<int>(maxVehicles);
                for (int i = 0; i < maxVehicles; ++i)
                {
                    VehicleLoaderEntry vleAt = vlm.GetVehicleLoaderEntry(i);
                    // A vehicle is listed only if it is available in master and not marked as DLC.
                    bool m_addtooptions = true;
                    m_addtooptions &= vleAt.AvailableInMaster;
                    m_addtooptions &= !vleAt.AvailableInDLC;
                    if (m_addtooptions)
                    {
                        string vehicleName = vleAt.LocalisationTag;
                        m_vehicleNames.Add(vehicleName);
                        m_vehicleIndices.Add(i);
                    }
                }

                m_vehicleToggle.SetDataSource(m_vehicleNames);
                m_vehicleToggle.interactable = m_inControl;
            }

            if (m_lapCountToggle != null)
            {
                // 100 entries, for lap counts 0 to 99.
                int maxLaps = 100;
                m_lapCountEntries = new ObservableList<object>(maxLaps);
                for (int i = 0; i < maxLaps; ++i)
                {
                    string lapCountText = string.Format("{0}", i);
                    m_lapCountEntries.Add(lapCountText);
                }

                m_lapCountToggle.SetDataSource(m_lapCountEntries);
                m_lapCountToggle.interactable = m_inControl;
            }

            if (m_timeLimitToggle != null)
            {
                // 25 entries from 0 to 720 seconds in 30-second steps.
                int maxValues = 25;
                m_timeLimitEntries = new ObservableList<object>(maxValues);
                m_timeLimitValues = new List<int>(maxValues);

                for (int i = 0; i < maxValues; ++i)
                {
                    int entryAt = i * 30;
                    m_timeLimitValues.Add(entryAt);
                    string timeLimitText = string.Format("{0}s", entryAt);
                    m_timeLimitEntries.Add(timeLimitText);
                }

                m_timeLimitToggle.SetDataSource(m_timeLimitEntries);
                m_timeLimitToggle.interactable = m_inControl;
            }

            if (m_fragLimitToggle != null)
            {
                // 201 entries from 0 to 2000 in steps of 10.
                int maxValues = 201;
                m_fragLimitEntries = new ObservableList<object>(maxValues);
                m_fragLimitValues = new List<int>(maxValues);

                for (int i = 0; i < maxValues; ++i)
                {
                    int entryAt = i * 10;
                    m_fragLimitValues.Add(entryAt);
                    string fragLimitText = string.Format("{0}", entryAt);
                    m_fragLimitEntries.Add(fragLimitText);
                }

                m_fragLimitToggle.SetDataSource(m_fragLimitEntries);
                m_fragLimitToggle.interactable = m_inControl;
            }
        }

        protected virtual void RefreshGameModes()
        {
            if ( m_gameModeToggle != null )
            {
                ELevelType activeLevelType = GetActiveLevelType();
                EGameMode[] compatibleGameModes = GameMode.GetCompatibleGameModes( activeLevelType );
                int compatibleGameModeSize = compatibleGameModes.Length;

                m_gameModeNames = new ObservableList<object>(compatibleGameModeSize);
                for (int i = 0; i < compatibleGameModeSize; ++i)
                {
                    bool addToList = true;
                    // The Debug mode is listed only when the boot config flag allows it.
                    if ( compatibleGameModes[i] == EGameMode.Debug && !BootConfig.Instance.ShowDebugModeInLists)
                    {
                        addToList = false;
                    }
                    
                    if ( addToList )
                    {
                        GameModeSpecificProperties specificProperties = GameAssetSystem.GetAsset<GameModeSpecificProperties>();
                        GameModeProperties properties = specificProperties.GetProperties( compatibleGameModes[ i ] );
                        UiToggleDataInt toggleData = new UiToggleDataInt( properties.LocalisationTag, (int)compatibleGameModes[i] );
                        m_gameModeNames.Add( toggleData );
                    }
                }

                m_gameModeToggle.SetDataSource( m_gameModeNames );
                m_gameModeToggle.interactable = m_inControl;

                ELevelType eType = GetActiveLevelType();
                // The remembered position is restored only if it is still within the rebuilt list,
                // which can be shorter; otherwise position 0 is used.
                if (m_gameModeDefaultId[ (int)eType ] < m_gameModeNames.Count)
                {
                    m_gameModeToggle.CurrentIndex = m_gameModeDefaultId[(int)eType];
                }
                else
                {
                    m_gameModeToggle.CurrentIndex = 0;
                }
            }
        }

        private void RefreshLevelSelectToggle()
        {
            ELevelType overrideType = GetOverrideLevelType();
            LevelManager levelManager = LevelManager.Instance();

            if ( m_levelToggle != null && levelManager != null )
            {
                int maxLevels = levelManager.GetLevelCount();
                m_levelNames = new ObservableList<object>(maxLevels);

                for (int i = 0; i < maxLevels; ++i)
                {
                    bool m_addtolevels = false;

                    // A Debug override lists every level. Otherwise only LevelProperties entries
                    // of the matching type that are available in master are listed.
                    if ( overrideType == ELevelType.Debug )
                    {
                        m_addtolevels = true;
                    }
                    else
                    {
                        LevelPropertiesBase levelPropertiesAt = levelManager.GetLevelPropertiesAt(i);
                        if (levelPropertiesAt != null && levelPropertiesAt is LevelProperties)
                        {
                            LevelProperties properties = levelPropertiesAt as LevelProperties;
                            if (properties != null && properties.LevelType == overrideType)
                            {
                                bool available = true;
                                available = properties.AvailableInMaster;
                                m_addtolevels = available;
                            }
                        }
                    }

                    if (m_addtolevels)
                    {
                        string levelName = (levelManager.GetLevelAt(i)).name;
                        m_stringBuilder.Length = 0;
                        // The label key is "lng_" plus the level object's name, while the raw name
                        // is kept as the value GetLevelName returns.
                        m_stringBuilder.AppendFormat("lng_{0}", levelName );
                        UiToggleDataString toggleData = new UiToggleDataString(m_stringBuilder.ToString(), levelName);
                        m_levelNames.Add(toggleData);
                    }
                }

                m_levelToggle.SetDataSource(m_levelNames);

                // The same range check as for modes, since the filtered level list may now be
                // shorter than the remembered position.
                if (m_trackDefaultId[ (int)overrideType ] < m_levelNames.Count)
                {
                    m_levelToggle.CurrentIndex = m_trackDefaultId[(int)overrideType];
                }
                else
                {
                    m_levelToggle.CurrentIndex = 0;
                }
            }
        }

        /// <summary>
        /// An empty hook for subclasses, called after the level list is rebuilt in InitialiseLists
        /// and OnGameModeChanged.
        /// </summary>
        protected virtual void RefreshModeSpecificProperties()
        {
        }

        //=============================================================================
        // NETWORK HELPERS
        //=============================================================================

        protected void CheckForDisconnect()
        {
            // The page leaves when the network is inactive or the local lead persona has lost its
            // connection. Clearing m_proceedingToGame makes Deactivate shut down the lobby.
            bool bailToLobby = false;
            if (!UnityEngine.Networking.NetworkManager.singleton.isNetworkActive)
            {
                bailToLobby = true;
            }
            PersonaManager module = GameManager.Instance().GetGameModule<PersonaManager>();
            if (module.LocalLeadPersona != null && module.LocalLeadPersona.LostConnection)
            {
                bailToLobby = true;
            }
            if (bailToLobby)
            {
                m_proceedingToGame = false;
                MenuSystem.Instance().Back();
            }
        }

        protected void SetNetworkMessage(string message)
        {
            if (m_networkMessageText != null)
            {
                m_networkMessageText.text = message;
            }
        }

        protected void UpdateNetworkMessage()
        {
            int readyCount = 0;
            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup gameLobby = personaManager.GameLobby;
            int memberCount = gameLobby.MemberCount;
            
            // Builds text such as "Ready: 1/4 (12.50s)"; the remaining time is clamped at 0 and
            // shown with two decimals.
            StringBuilder sb = new StringBuilder(256);
            sb.AppendFormat("Ready: {0}/{1}", readyCount, memberCount);
            if (m_countdownStarted)
            {
                float timeLeft = System.Math.Max(0.0f, c_countdownDuration - m_countdownTimer);
                sb.AppendFormat(" ({0:N2}s)", timeLeft);
            }
            SetNetworkMessage(sb.ToString());

            // The host loads once everyone is ready and starts the countdown once at least half
            // are ready, so 2 of 4 starts it. With zero members the first branch is taken, so the
            // division is never reached.
            if (LevelLoadingContext.IsNetworkActive && LevelLoadingContext.IsHost)
            {
                if (readyCount >= memberCount)
                {
                    MMNetworkManager.SendLoadLevelRequest(GetLevelName());
                }
                else if ((float)readyCount / (float)memberCount >= 0.5f)
                {
                    m_countdownStarted = true;
                }
            }
        }
    }
}
