/*
 * Holds the state behind the debug menu: override flags for online, season, event, force-quit and
 * group-lock behaviour, forced matchmaking settings, and cursors over lists of modes, tracks and
 * arenas used to pick a debug match. The constructor publishes the newest object as the static
 * instance that Instance() returns. Update has to be called repeatedly until the level manager
 * reports that it is initialised; it then fills the mode, track and arena lists once. The getters
 * and step methods index into those lists, so the selection only means something after that fill.
 * The Debug_ methods take console-style string arguments, change flags, open pages or trigger game
 * events, and return a status message.
 */
using System.Collections.Generic;

namespace UI
{
    public class UiDebug
    {
        #region Constants
        #endregion

        #region Constructors
        /// <summary>
        /// Every construction overwrites the static instance, so Instance() returns the most
        /// recently built object.
        /// </summary>
        public UiDebug()
        {
            m_instance = this;
        }
        #endregion

        #region Enums
        /// <summary>
        /// IncrementForceClient and DecrementForceClient step through these values cyclically,
        /// which relies on them being contiguous from 0.
        /// </summary>
        public enum EDebugMatchmaking
        {
            Off = 0,
            SmallGroup,
            LargeGroup,
        }
        #endregion

        #region Member Functions
        #endregion

        #region Accessors
        /// <summary>
        /// Each Use* flag is set by its Set command and cleared by its Unset command, and it pairs
        /// with the value beside it. After Unset, that paired value keeps whatever it was last set
        /// to.
        /// </summary>
        public bool UseDebugOnline
        {
            get { return m_useDebugOnline; }
        }

        public bool DebugOnline
        {
            get { return m_debugOnline; }
        }

        public bool UseForceQuitOption
        {
            get { return m_useForceQuitOption; }
        }

        public bool ForceQuitOption
        {
            get { return m_forceQuitOption; }
        }

        public bool ForceFailMatchmaking
        {
            get { return m_forceFailMatchmaking; }
            set { m_forceFailMatchmaking = value; }
        }

        public bool UseDebugSeason
        {
            get { return m_useDebugSeason; }
        }

        public bool DebugSeason
        {
            get { return m_debugSeason; }
        }

        public bool UseDebugEvent
        {
            get { return m_useDebugEvent; }
        }

        public bool DebugEvent
        {
            get { return m_debugEvent; }
        }

        public bool DebugGroupLock
        {
            get { return m_debugGroupLock; }
        }

        public bool DebugMatchmakingForceHost
        {
            get { return m_debugMatchmakingForceHost; }
            set { m_debugMatchmakingForceHost = value; }
        }

        public EDebugMatchmaking DebugMatchmakingForceClient
        {
            get { return m_debugMatchmakingForceClient; }
            set { m_debugMatchmakingForceClient = value; }
        }

        /// <summary>
        /// The cursor indexes stored mode strings, which are converted back to an enum. While the
        /// list is still empty, index 0 is not below Count 0, so the result is Race.
        /// </summary>
        public Gameplay.EGameMode GetDebugMode()
        {
            Gameplay.EGameMode gameMode = Gameplay.EGameMode.Race;

            if(m_debugMatchmakingMode < m_debugModeList.Count)
            {
                gameMode = Gameplay.GameMode.GetGameMode(m_debugModeList[m_debugMatchmakingMode]);
            }

            return gameMode;
        }

        /// <summary>
        /// Picks the list from the archetype of the current mode: Racing gets the track list, and
        /// any other archetype gets the arena list.
        /// </summary>
        public List<string> GetDebugTrackList()
        {
            Gameplay.EGameMode mode = GetDebugMode();

            if(Gameplay.GameMode.GetGameArchetype(mode) == Gameplay.EGameArchetype.Racing)
            {
                return m_debugTrackList;
            }
            else
            {
                return m_debugArenaList;
            }
        }

        /// <summary>
        /// Tracks and arenas keep separate cursors, so switching modes does not lose either
        /// position. The chosen list must be non-empty, which means Update must already have filled
        /// it; the indexer throws otherwise.
        /// </summary>
        public string GetDebugTrack()
        {
            Gameplay.EGameMode mode = GetDebugMode();
            string track = System.String.Empty;

            if (Gameplay.GameMode.GetGameArchetype(mode) == Gameplay.EGameArchetype.Racing)
            {
                track = m_debugTrackList[m_debugMatchmakingTrack];
            }
            else
            {
                track = m_debugArenaList[m_debugMatchmakingArena];
            }

            return track;
        }

        /// <summary>
        /// Builds a localisation key by putting "lng_" in front of the level name, so a level named
        /// Canyon looks up "lng_Canyon". The shared static builder is cleared by setting Length to
        /// 0 before it is reused.
        /// </summary>
        public string GetDebugTrackName()
        {
            s_stringBuilder.Length = 0;
            s_stringBuilder.Append("lng_");
            s_stringBuilder.Append(GetDebugTrack());

            return Engine.Localisation.GetTranslation(s_stringBuilder.ToString());
        }

        /// <summary>
        /// Clamps rather than wraps: with the five modes Update adds, the cursor stops at 4.
        /// Changing mode does not reset the track or arena cursor.
        /// </summary>
        public void IncrementMode()
        {
            if(m_debugMatchmakingMode < m_debugModeList.Count - 1)
            {
                m_debugMatchmakingMode++;
            }
        }

        public void DecrementMode()
        {
            if(m_debugMatchmakingMode > 0)
            {
                m_debugMatchmakingMode--;
            }
        }

        /// <summary>
        /// The upper bound comes from the list that matches the current archetype. With three
        /// arenas, for example, the arena cursor stops at 2.
        /// </summary>
        public void IncrementTrack()
        {
            Gameplay.EGameMode mode = GetDebugMode();
            List<string> trackList = GetDebugTrackList();

            if (Gameplay.GameMode.GetGameArchetype(mode) == Gameplay.EGameArchetype.Racing)
            {
                if (m_debugMatchmakingTrack < trackList.Count - 1)
                {
                    m_debugMatchmakingTrack++;
                }
            }
            else
            {
                if(m_debugMatchmakingArena < trackList.Count - 1)
                {
                    m_debugMatchmakingArena++;
                }
            }
        }

        /// <summary>
        /// Clamps at 0 for whichever cursor the current archetype selects.
        /// </summary>
        public void DecrementTrack()
        {
            Gameplay.EGameMode mode = GetDebugMode();

            if (Gameplay.GameMode.GetGameArchetype(mode) == Gameplay.EGameArchetype.Racing)
            {
                if (m_debugMatchmakingTrack > 0)
                {
                    m_debugMatchmakingTrack--;
                }
            }
            else
            {
                if(m_debugMatchmakingArena > 0)
                {
                    m_debugMatchmakingArena--;
                }
            }
        }

        /// <summary>
        /// Wraps forward. If max is 3, stepping goes Off, SmallGroup, LargeGroup and then back to
        /// Off, because the value 3 is at or above max.
        /// </summary>
        public void IncrementForceClient()
        {
            int max = Engine.EnumUtils.Count<EDebugMatchmaking>();

            m_debugMatchmakingForceClient++;

            if (m_debugMatchmakingForceClient >= (EDebugMatchmaking)max)
            {
                m_debugMatchmakingForceClient = EDebugMatchmaking.Off;
            }
        }

        /// <summary>
        /// Wraps backward. Decrementing Off gives -1, which is below Off, so the value becomes max
        /// - 1 (LargeGroup when max is 3).
        /// </summary>
        public void DecrementForceClient()
        {
            int max = Engine.EnumUtils.Count<EDebugMatchmaking>();

            m_debugMatchmakingForceClient--;

            if (m_debugMatchmakingForceClient < EDebugMatchmaking.Off)
            {
                m_debugMatchmakingForceClient = (EDebugMatchmaking)(max - 1);
            }
        }

        /// <summary>
        /// Returns null until a UiDebug has been constructed.
        /// </summary>
        public static UiDebug Instance()
        {
            return m_instance;
        }
        #endregion

        #region Public Functions

        public void Initialise()
        {
        }

        /// <summary>
        /// Meant to be polled. The lists are filled only once the level manager exists and reports
        /// that it is initialised, and the flag stops later calls from adding duplicates. The five
        /// modes go in a fixed order, and that order defines what each value of the mode cursor
        /// means.
        /// </summary>
        public void Update()
        {
            if(m_debugListsIntialised == false)
            {
                Engine.LevelManager lMan = Engine.LevelManager.Instance();

                if(lMan != null && lMan.Initalised == true)
                {
                    m_debugModeList.Add(Gameplay.GameMode.GetGameModeString(Gameplay.EGameMode.Race));
                    m_debugModeList.Add(Gameplay.GameMode.GetGameModeString(Gameplay.EGameMode.Elimination));
                    m_debugModeList.Add(Gameplay.GameMode.GetGameModeString(Gameplay.EGameMode.CaptureTheFlag));
                    m_debugModeList.Add(Gameplay.GameMode.GetGameModeString(Gameplay.EGameMode.BombDelivery));
                    m_debugModeList.Add(Gameplay.GameMode.GetGameModeString(Gameplay.EGameMode.Territory));

                    int levelCount = lMan.GetLevelCount();

                    // Scans every level index. A level is added only if its properties are
                    // LevelProperties with type Track and AvailableInMaster set. Null properties
                    // or other property types are skipped, and kept levels stay in level-index
                    // order.
                    for(int Track = 0; Track < levelCount; Track++)
                    {
                        bool add = false;

                        Engine.LevelPropertiesBase levelProps = lMan.GetLevelPropertiesAt(Track);

                        if (levelProps != null)
                        {
                            if (levelProps is LevelProperties)
                            {
                                LevelProperties props = levelProps as LevelProperties;
                                if (props != null && props.LevelType == Gameplay.ELevelType.Track)
                                {
                                    add = props.AvailableInMaster;
                                }
                            }
                        }

                        if (add)
                        {
                            // Stores the level's name, which GetDebugTrack returns and
                            // GetDebugTrackName prefixes for localisation.
                            m_debugTrackList.Add(lMan.GetLevelAt(Track).name);
                        }
                    }
                    
                    // A second pass over the same levels with the same filter, but for the Arena
                    // type.
                    for(int Arena = 0; Arena < levelCount; Arena++)
                    {
                        bool add = false;

                        Engine.LevelPropertiesBase levelProps = lMan.GetLevelPropertiesAt(Arena);

                        if (levelProps != null)
                        {
                            if (levelProps is LevelProperties)
                            {
                                LevelProperties props = levelProps as LevelProperties;
                                if (props != null && props.LevelType == Gameplay.ELevelType.Arena)
                                {
                                    add = props.AvailableInMaster;
                                }
                            }
                        }

                        if (add)
                        {
                            m_debugArenaList.Add(lMan.GetLevelAt(Arena).name);
                        }
                    }

                    // This is set only inside the initialised branch, so a null or uninitialised
                    // manager leaves it false and the next Update tries again.
                    m_debugListsIntialised = true;
                }
            }
        }
        #endregion

        #region Data
        private bool m_useDebugOnline = false;
        private bool m_debugOnline = false;
        private bool m_useDebugSeason = false;
        private bool m_debugSeason = false;
        private bool m_useDebugEvent = false;
        private bool m_debugEvent = false;
        private bool m_debugGroupLock = false;
        private bool m_debugMatchmakingForceHost = false;
        private EDebugMatchmaking m_debugMatchmakingForceClient = EDebugMatchmaking.Off;
        /// <summary>
        /// The three cursors index into m_debugModeList, m_debugTrackList and m_debugArenaList
        /// respectively, and all start at the first entry.
        /// </summary>
        private int m_debugMatchmakingMode = 0;
        private int m_debugMatchmakingTrack = 0;
        private int m_debugMatchmakingArena = 0;
        private bool m_useForceQuitOption = false;
        /// <summary>
        /// Defaults to true, while its Use flag starts false.
        /// </summary>
        private bool m_forceQuitOption = true;
        private bool m_forceFailMatchmaking = false;

        /// <summary>
        /// Holds mode strings rather than enum values; GetDebugMode converts the selected string
        /// back through GetGameMode.
        /// </summary>
        private List<string> m_debugModeList = new List<string>();
        private List<string> m_debugTrackList = new List<string>();
        private List<string> m_debugArenaList = new List<string>();
        private bool m_debugListsIntialised = false;
        #endregion

        #region Commands
        /// <summary>
        /// Ignores args. The returned text reports that sign-in started, not whether it succeeded.
        /// </summary>
        private string ConsoleCommand_Login(string[] args)
        {
            UiServer.Instance().TriggerSignIn(null, true);
            return "Starting sign-in process";
        }

        /// <summary>
        /// Opens the overlay page if it is off or fading out, and closes it if it is on or fading
        /// in. Any other state leaves it unchanged, but the same message is still returned.
        /// </summary>
        public string Debug_ToggleUiOverlay(string[] args)
        {
            Engine.UI.UiPage page = Engine.UI.OverlaySystem.Instance().GetPageById(OP_UiDebug.c_pageId);

            if (page.State == Engine.UI.UiPage.EState.eState_Off || page.State == Engine.UI.UiPage.EState.eState_TransitionOff)
            {
                Engine.UI.OverlaySystem.Instance().Open(OP_UiDebug.c_pageId, null);
            }
            else if (page.State == Engine.UI.UiPage.EState.eState_On || page.State == Engine.UI.UiPage.EState.eState_TransitionOn)
            {
                Engine.UI.OverlaySystem.Instance().Close(OP_UiDebug.c_pageId, null, false);
            }

            return "Toggled Ui Overlay";
        }

        public string Debug_OpenEmptyResults(string[] args)
        {
            return OpenEmpty(args, true);
        }

        public string Debug_OpenEmpty(string[] args)
        {
            return OpenEmpty(args, false);
        }

        public string Debug_OpenEmptyFinish(string[] args)
        {
            return OpenEmpty(args, false, true);
        }

        /// <summary>
        /// The args and flags are written onto the MP_Empty page before Forward, so the page has
        /// them when it opens. If the lookup does not yield an MP_Empty, Forward still runs with
        /// nothing set. When results and finish are both true, the message reports results.
        /// </summary>
        private string OpenEmpty(string[] args, bool results, bool finish = false)
        {
            MP_Empty page = Engine.UI.MenuSystem.Instance().GetPageById(MP_Empty.c_pageId) as MP_Empty;

            if (page != null)
            {
                page.m_args = args;
                page.m_goToResults = results;
                page.m_goToFinish = finish;
            }

            Engine.UI.MenuSystem.Instance().Forward(MP_Empty.c_pageId, false);

            if (results)
            {
                return "Opened MP_Empty results";
            }
            else if (finish)
            {
                return "Opened MP_Empty finish";
            }
            else
            {
                return "Opened MP_Empty";
            }
        }

        /// <summary>
        /// Any first argument other than exactly "true" (case-sensitive), or no argument at all,
        /// selects offline. The override is enabled either way.
        /// </summary>
        public string Debug_SetDebugOnlineState(string[] args)
        {
            m_useDebugOnline = true;

            if (args.Length > 0 && args[0] == "true")
            {
                m_debugOnline = true;
                return "Enabled Debug Online State [Online]";
            }
            else
            {
                m_debugOnline = false;
                return "Enabled Debug Online State [Offline]";
            }
        }

        /// <summary>
        /// Only the Use flag changes. The next Set call overwrites m_debugOnline anyway.
        /// </summary>
        public string Debug_UnsetDebugOnlineState(string[] args)
        {
            m_useDebugOnline = false;

            return "Disabled Debug Online State";
        }

        /// <summary>
        /// Same pattern as the online command: "true" gives an active season, anything else gives
        /// inactive, and the override is enabled in both cases.
        /// </summary>
        public string Debug_SetDebugSeasonState(string[] args)
        {
            m_useDebugSeason = true;

            if (args.Length > 0 && args[0] == "true")
            {
                m_debugSeason = true;
                return "Enabled Debug Season State [Active]";
            }
            else
            {
                m_debugSeason = false;
                return "Enabled Debug Season State [Inactive]";
            }
        }

        public string Debug_UnsetDebugSeasonState(string[] args)
        {
            m_useDebugSeason = false;

            return "Disabled Debug Season State";
        }

        /// <summary>
        /// Same pattern again: a first argument of exactly "true" keeps the option active, and
        /// anything else turns it inactive.
        /// </summary>
        public string Debug_SetForceQuitOption(string[] args)
        {
            m_useForceQuitOption = true;

            if (args.Length > 0 && args[0] == "true")
            {
                m_forceQuitOption = true;
                return "Enabled Force Quit Option [Active]";
            }
            else
            {
                m_forceQuitOption = false;
                return "Enabled Force Quit Option [Inactive]";
            }
        }

        public string Debug_UnsetForceQuitOption(string[] args)
        {
            m_useForceQuitOption = false;

            return "Disabled Force Quit Option";
        }

        /// <summary>
        /// Same pattern for the event override.
        /// </summary>
        public string Debug_SetDebugEventState(string[] args)
        {
            m_useDebugEvent = true;

            if (args.Length > 0 && args[0] == "true")
            {
                m_debugEvent = true;
                return "Enabled Debug Event State [Active]";
            }
            else
            {
                m_debugEvent = false;
                return "Enabled Debug Event State [Inactive]";
            }
        }

        public string Debug_UnsetDebugEventState(string[] args)
        {
            m_useDebugEvent = false;

            return "Disabled Debug Event State";
        }

        /// <summary>
        /// Ignores args and returns its message right after the call.
        /// </summary>
        public string Debug_TriggerError(string[] args)
        {
            Engine.GameStateManager.Instance().TriggerCritcalError();

            return "Triggered Error";
        }

        public string Debug_TriggerInvite(string[] args)
        {
            Engine.GameStateManager.Instance().TriggerInvite();

            return "Triggered Invite";
        }

        /// <summary>
        /// Ignores args and asks the level flow system to finish its current flow.
        /// </summary>
        public string Debug_TriggerEnd(string[] args)
        {
            Gameplay.LevelFlowSystem.Instance().FinishFlow();

            return "Triggered End";
        }

        /// <summary>
        /// Flips the lock on every call; the new value is read through DebugGroupLock. The returned
        /// text is the same whichever way the lock ends up.
        /// </summary>
        public string Debug_ToggleGroupLock(string[] args)
        {
            m_debugGroupLock = !m_debugGroupLock;

            return "Disabled Debug Event State";
        }
        #endregion



        /// <summary>
        /// Assigned only by the constructor and read by Instance().
        /// </summary>
        static UiDebug m_instance = null;
        /// <summary>
        /// Static and shared by all instances, starting with a capacity of 128 characters; only
        /// GetDebugTrackName uses it.
        /// </summary>
        private static System.Text.StringBuilder s_stringBuilder = new System.Text.StringBuilder(128);
    }
}
