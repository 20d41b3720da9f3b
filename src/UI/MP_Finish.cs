/*
 * Shows the end-of-match result screen and keeps it current while the page is open. Open hides
 * every result element, then picks one layout: a flag-driven debug layout, a team
 * victory/defeat/draw layout, a local-lobby winner or draw layout, or a solo finishing position.
 * In the solo case, if the level flow is not in Outro, the page subscribes to the race's roster
 * updates and redraws the position whenever the local lead entrant's rank changes. GameUpdate
 * drops that subscription and takes one final rank once the flow reaches Outro or later. It also
 * runs the minimum display countdown polled through IsReady and, outside local lobbies, a results
 * countdown timer with an optional sound parameter.
 */
using UnityEngine;
using Engine.UI;
using System;
using UnityEngine.UI;
using Engine;
using Engine.Audio;
using GameDesign;
using Gameplay;
using Player;
using Tutorials;

namespace UI
{
    /// <summary>
    /// Every GameObject below is switched only when its activeSelf differs from the wanted state,
    /// and all result elements are hidden again by ResetScreen at the start of each Open.
    /// </summary>
    public class MP_Finish : MenuPage
    {
        /// <summary>
        /// Page identifier returned by GetPageId, computed once from the page name through
        /// HashUtils.HashString.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("MP_Finish");
        

        /// <summary>
        /// Seconds the page must stay up before IsReady reports true; copied into m_countdown on
        /// each Open.
        /// </summary>
        [ShowInUiEditor] public int m_minDisplayTime = 3;

        /// <summary>
        /// The victory background is used for first place, a team win or a single local winner; the
        /// neutral background for positions 2 and lower and for any draw; the defeat background for
        /// a team loss.
        /// </summary>
        [ShowInUiEditor] public GameObject m_victoryBackground;
        [ShowInUiEditor] public GameObject m_neutralBackground;
        [ShowInUiEditor] public GameObject m_defeatBackground;

        /// <summary>
        /// After a solo position is drawn exactly one shield is active: first, second, third, or
        /// the other shield for positions 4 and above.
        /// </summary>
        [ShowInUiEditor] public GameObject m_firstShield;
        [ShowInUiEditor] public GameObject m_secondShield;
        [ShowInUiEditor] public GameObject m_thirdShield;
        [ShowInUiEditor] public GameObject m_otherShield;
        [ShowInUiEditor] public GameObject m_soloFinishText;
        /// <summary>
        /// Filled only for positions above 3, with the number and its localised suffix.
        /// </summary>
        [ShowInUiEditor] public UiText m_otherPosValueText;
        [ShowInUiEditor] public UiText m_otherPosSuffixText;

        [ShowInUiEditor] public GameObject m_victoryText;
        [ShowInUiEditor] public GameObject m_defeatText;
        [ShowInUiEditor] public GameObject m_drawText;

        /// <summary>
        /// Local-lobby winner display: the pill widgets are bound to the winner's platform ID and
        /// the tab is tinted with that persona's colour.
        /// </summary>
        [ShowInUiEditor] public GameObject m_localWinText;
        [ShowInUiEditor] public GameObject m_localPlayerPillParent;
        [ShowInUiEditor] public PlayerInfoWidget m_localPlayerInfo;
        [ShowInUiEditor] public PlayerAvatarWithPrestige m_localPlayerAvatar;
        [ShowInUiEditor] public LevelIndicator m_localPlayerLevel;
        [ShowInUiEditor] public UiImage m_localPlayerTab;

        /// <summary>
        /// Hidden by ResetScreen on every Open; nothing in this class turns it on.
        /// </summary>
        [ShowInUiEditor] public GameObject m_readyObject;
        /// <summary>
        /// Results countdown pill: hidden on Open, and shown by GameUpdate once the check delay has
        /// passed and time remains.
        /// </summary>
        [ShowInUiEditor] public GameObject m_timerPillObject;
        [ShowInUiEditor] public UiText m_timerCountdownText;

        /// <summary>
        /// Last whole-second value written to the countdown label, so the label is rebuilt only
        /// when the second changes. Because it starts at 0, a remaining time of 0 is never written.
        /// </summary>
        private int m_previousTime = 0;

        /// <summary>
        /// Seconds left of the minimum display time; decremented only outside debug mode.
        /// </summary>
        private float m_countdown;
        private Player.Persona m_leadPersona;
        private LevelFlowRace m_levelFlowRace;
        private GameModeProperties m_gameModeProperties;
        /// <summary>
        /// Audio parameter given the remaining seconds each frame. It is resolved on Open only when
        /// the UI audio cache exists and the game mode names a parameter.
        /// </summary>
        private SoundParameter m_timeRemainingParameter;

        /// <summary>
        /// When set before Open, the layout comes from m_dFF through OpenDebug instead of live game
        /// state.
        /// </summary>
        bool m_inDebug;
        debugFinishFlags m_dFF;

        /// <summary>
        /// True while subscribed to LevelFlowRace.OnRosterUpdate. Every path that clears it while
        /// subscribed also removes the handler, so the flag keeps the handler from being removed
        /// twice.
        /// </summary>
        bool m_listenForRosterUpdates;

        /// <summary>
        /// Last 1-based position drawn, or -1 when none is known. Fresh ranks are compared against
        /// it so the solo layout is redrawn only on a change.
        /// </summary>
        int m_cachedRank = -1;
        /// <summary>
        /// The timer pill may appear only after this many seconds of GameUpdate.
        /// m_endOfRaceCheckDelay counts down from it and is assigned only here.
        /// </summary>
        const float c_endOfRaceCheckDelay = 0.1f;
        float m_endOfRaceCheckDelay = c_endOfRaceCheckDelay;

        /// <summary>
        /// Reused buffer for building the countdown label; emptied by setting Length to 0 before
        /// each rebuild.
        /// </summary>
        System.Text.StringBuilder m_sb = new System.Text.StringBuilder(64);

        public bool inDebug
        {
            get { return m_inDebug; }
            set { m_inDebug = value; }
        }

        public debugFinishFlags dFinishFlags
        {
            get { return m_dFF; }
            set { m_dFF = value; }
        }

        public override int GetPageId()
        {
            return c_pageId;
        }

        /// <summary>
        /// The screen is reset before a layout is chosen so nothing from an earlier showing remains
        /// visible. base.Open runs last, after every element has been set.
        /// </summary>
        public override void  Open (UiPage originatorPage)
        {
            m_cachedRank = -1;
            m_listenForRosterUpdates = false;

            m_countdown = m_minDisplayTime;
            m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();

            ResetScreen();

            // With no local lead persona no live layout is chosen and the screen stays reset; only
            // the timer setup below still runs.
            m_leadPersona = PersonaManager.Instance().LocalLeadPersona;

            if ( m_inDebug == true )
            {
                OpenDebug();
            }
            else
            {
                if (m_leadPersona != null)
                {
                    // Teams take priority over the lobby type. A local lobby in Race mode falls
                    // through to the solo layout.
                    if (LevelLoadingContext.Instance().TeamsEnabled == true)
                    {
                        OpenTeam();
                    }
                    else if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Local && LevelLoadingContext.Instance().GameMode != EGameMode.Race)
                    {
                        OpenLocal();
                    }
                    else
                    {
                        OpenSolo();
                    }
                }

                // The timer is set up only when both the pill and its text are assigned and the
                // level flow is a race flow. TimerStartedActions runs here with a fresh context
                // and is matched by TimerStoppedActions in Close.
                if (m_timerPillObject != null && m_timerCountdownText != null)
                {
                    m_levelFlowRace = LevelFlow.Instance() as LevelFlowRace;
                    if (m_levelFlowRace != null)
                    {
                        UiAudioEventCache uiCache = GameAssetSystem.GetAsset<UiAudioEventCache>();
                        if (uiCache != null && m_gameModeProperties != null && m_gameModeProperties.TimeRemainingParameter.Length > 0)
                        {
                            m_timeRemainingParameter = uiCache.GetSoundParameter(m_gameModeProperties.TimeRemainingParameter);
                        }

                        if (m_gameModeProperties != null && m_gameModeProperties.TimerStartedActions != null)
                        {
                            GDContext gdContext = new GDContext();
                            m_gameModeProperties.TimerStartedActions.Execute(ref gdContext);
                        }
                    }

                    // The pill starts hidden; GameUpdate reveals it after the check delay.
                    if (m_timerPillObject.activeSelf == true)
                    {
                        m_timerPillObject.SetActive(false);
                    }
                }
            }

            base.Open(originatorPage);
        }

        /// <summary>
        /// Removes the roster handler if still subscribed and runs the game mode's
        /// TimerStoppedActions whenever properties exist. Clearing m_levelFlowRace stops GameUpdate
        /// from driving the timer.
        /// </summary>
        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);

            if (m_listenForRosterUpdates == true)
            {
                m_listenForRosterUpdates = false;

                LevelFlowRace race = LevelFlow.Instance() as LevelFlowRace;
                if (race != null)
                {
                    race.OnRosterUpdate -= OnRosterUpdate;
                }
            }

            if (m_gameModeProperties != null && m_gameModeProperties.TimerStoppedActions != null)
            {
                GDContext gdContext = new GDContext();
                m_gameModeProperties.TimerStoppedActions.Execute(ref gdContext);
            }

            m_levelFlowRace = null;
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            if (m_state == EState.eState_Off)
                return; 

            // While subscribed, wait for the flow to reach Outro or any later state, then stop
            // listening and take one final rank so the shown position matches the settled result.
            // GetEntrantRank is 0-based: rank 0 becomes position 1.
            if ( m_listenForRosterUpdates == true )
            {
                LevelFlow flow = LevelFlow.Instance();
                if (flow != null && flow.CurrentState >= ELevelFlowState.Outro)
                {
                    m_listenForRosterUpdates = false;

                    LevelFlowRace race = flow as LevelFlowRace;
                    if (race != null)
                    {
                        race.OnRosterUpdate -= OnRosterUpdate;
                    }

                    EntrantSystem entrantSystem = EntrantSystem.Instance();
                    GDEntrantObject entrant = entrantSystem.LocalLeadEntrant;
                    if (entrant != null)
                    {
                        int rank = flow.GetEntrantRank(entrant) + 1;
                        if (rank != m_cachedRank)
                        {
                            m_cachedRank = rank;
                            PopulateSoloPosistion(rank);
                        }
                    }
                }
            }

            // Debug sessions neither count down the minimum display time nor drive the timer, so
            // IsReady stays false there unless m_minDisplayTime is 0 or less.
            if ( m_inDebug == false )
            {
                m_countdown -= timeDelta.m_deltaTime;

                // Local lobbies get no results timer.
                if (LevelLoadingContext.Instance().LobbyType != ELobbyType.Local && m_timerPillObject != null && m_timerCountdownText != null && m_levelFlowRace != null)
                {
                    m_endOfRaceCheckDelay -= timeDelta.m_deltaTime;

                    // The cast truncates toward zero, so 7.9 seconds shows as 7.
                    int timeRemaining = (int)m_levelFlowRace.GetRaceResultsTimeRemaining();

                    // Once shown, the pill is not hidden here again, even after time reaches 0.
                    if (m_endOfRaceCheckDelay <= 0f && timeRemaining > 0 && m_timerPillObject.activeSelf == false)
                    {
                        m_timerPillObject.SetActive(true);
                    }

                    if (m_previousTime != timeRemaining)
                    {
                        m_sb.Length = 0;
                        // The translated template is expected to hold the placeholder [0]. Every
                        // occurrence is replaced by the whole seconds, so with 12 seconds left
                        // each [0] becomes 12.
                        m_sb.Append(Localisation.GetTranslation(m_timerCountdownText.rawText));
                        m_sb.Replace("[0]" , timeRemaining.ToString());
                        m_timerCountdownText.SetTranslation(m_sb.ToString(), true);

                        m_previousTime = timeRemaining;
                    }

                    if (m_timeRemainingParameter != null)
                    {
                        m_timeRemainingParameter.Set(timeRemaining);
                    }
                }
            }
        }

        /// <summary>
        /// True once m_minDisplayTime seconds of non-debug GameUpdate have passed since Open.
        /// </summary>
        public bool IsReady()
        {
            return m_countdown <= 0;
        }

        //---

        public void OpenDebug()
        {
            // Flags are tested in a fixed priority: race, then team, then local. Within each mode
            // the first matching position flag wins. Race with no position flag falls back to
            // first place. Team with no position flag, or no mode flag at all, leaves the screen
            // reset.
            if ((m_dFF & debugFinishFlags.race) == debugFinishFlags.race)
            {
                if ((m_dFF & debugFinishFlags.one) == debugFinishFlags.one)
                {
                    DebugOpenSolo(1);
                }
                else if ((m_dFF & debugFinishFlags.two) == debugFinishFlags.two)
                {
                    DebugOpenSolo(2);
                }
                else if ((m_dFF & debugFinishFlags.three) == debugFinishFlags.three)
                {
                    DebugOpenSolo(3);
                }
                else if ((m_dFF & debugFinishFlags.four) == debugFinishFlags.four)
                {
                    DebugOpenSolo(4);
                }
                else if ((m_dFF & debugFinishFlags.twelve) == debugFinishFlags.twelve)
                {
                    DebugOpenSolo(12);
                }
                else
                {
                    DebugOpenSolo(1);
                }
            }
            else if ((m_dFF & debugFinishFlags.team) == debugFinishFlags.team)
            {
                if ((m_dFF & debugFinishFlags.one) == debugFinishFlags.one)
                {
                    DebugOpenTeam(1);
                }
                else if ((m_dFF & debugFinishFlags.two) == debugFinishFlags.two)
                {
                    DebugOpenTeam(2);
                }
                else if ((m_dFF & debugFinishFlags.three) == debugFinishFlags.three)
                {
                    DebugOpenTeam(3);
                }
            }
            else if ((m_dFF & debugFinishFlags.local) == debugFinishFlags.local)
            {
                DebugOpenLocal();
            }
        }

        //---

        void OpenSolo()
        {
            // Subscribes only when the flow is not exactly Outro. The rank is used only if the
            // local lead entrant belongs to the lead persona; otherwise m_cachedRank stays -1 and
            // PopulateSoloPosistion leaves the reset screen as it is.
            LevelFlow flow = LevelFlow.Instance();
            m_listenForRosterUpdates = flow.CurrentState != ELevelFlowState.Outro;
            if (m_listenForRosterUpdates == true)
            {
                LevelFlowRace race = flow as LevelFlowRace;
                if (race != null)
                {
                    race.OnRosterUpdate += OnRosterUpdate;
                }
            }

            m_cachedRank = -1;
            EntrantSystem entrantSystem = EntrantSystem.Instance();
            GDEntrantObject entrant = entrantSystem.LocalLeadEntrant;
            if (entrant.Persona == m_leadPersona)
            {
                // GetEntrantRank is 0-based; adding 1 gives the displayed position.
                m_cachedRank = flow.GetEntrantRank(entrant) + 1;
            }
            PopulateSoloPosistion(m_cachedRank);
        }

        void DebugOpenSolo(int pos)
        {
            PopulateSoloPosistion(pos);
        }

        void PopulateSoloPosistion(int pos)
        {
            // Draws a 1-based position, and -1 changes nothing. Example: position 2 turns on the
            // neutral background and second shield and turns off victory, first, third and other.
            // Position 7 turns on neutral and the other shield, then writes 7 with the pos7
            // suffix.
            if (pos != -1)
            { 
                if (m_victoryBackground.activeSelf != (pos == 1))
                {
                    m_victoryBackground.SetActive(pos == 1);
                }

                if (m_neutralBackground.activeSelf != (pos > 1))
                {
                    m_neutralBackground.SetActive(pos > 1);
                }

                if (m_firstShield.activeSelf != (pos == 1))
                {
                    m_firstShield.SetActive(pos == 1);
                }

                if (m_secondShield.activeSelf != (pos == 2))
                {
                    m_secondShield.SetActive(pos == 2);
                }

                if (m_thirdShield.activeSelf != (pos == 3))
                {
                    m_thirdShield.SetActive(pos == 3);
                }

                if (m_otherShield.activeSelf != (pos > 3))
                {
                    m_otherShield.SetActive(pos > 3);
                }

                // The finish text is turned on for any known position and is turned off only by
                // ResetScreen.
                if (m_soloFinishText.activeSelf == false)
                {
                    m_soloFinishText.SetActive(true);
                }

                // Positions above 12 still write the number but leave the suffix text as it was.
                if (pos > 3)
                {
                    m_otherPosValueText.text = pos.ToString();

                    switch (pos)
                    {
                        case 4:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos4_suffix");
                            break;
                        case 5:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos5_suffix");
                            break;
                        case 6:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos6_suffix");
                            break;
                        case 7:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos7_suffix");
                            break;
                        case 8:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos8_suffix");
                            break;
                        case 9:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos9_suffix");
                            break;
                        case 10:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos10_suffix");
                            break;
                        case 11:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos11_suffix");
                            break;
                        case 12:
                            m_otherPosSuffixText.text = Localisation.GetTranslation("lng_hud_pos12_suffix");
                            break;
                    }
                }
            }
        }

        //---

        void OpenLocal()
        {
            // Two passes over all entrants. The first keeps the first entrant with the strictly
            // lowest rank; the second checks whether any other entrant shares that rank. Example:
            // ranks 1, 0, 0 pick the second entrant, then the third is found tied, which gives a
            // draw.
            LevelFlow flow = LevelFlow.Instance();
            EntrantSystem entrantSystem = EntrantSystem.Instance();

            GDEntrantObject leadEntrant = null;
            int lowestRank = int.MaxValue;

            int numberOfEntrants = entrantSystem.GetEntrantCount();
            for (int i = 0; i < numberOfEntrants; ++i)
            {
                GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                int rank = flow.GetEntrantRank(entrant);

                if (rank < lowestRank)
                {
                    leadEntrant = entrant;
                    lowestRank = rank;
                }
            }

            bool isDraw = false;
            for (int i = 0; i < numberOfEntrants; ++i)
            {
                GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                int rank = flow.GetEntrantRank(entrant);
                if (rank == lowestRank)
                {
                    if (entrant != leadEntrant)
                    {
                        isDraw = true;
                        break;
                    }
                }
            }

            // A single winner gets the win text, the pill bound to their platform ID and persona
            // colour, and the victory background. A tie hides those and shows the neutral
            // background with the draw text.
            if (isDraw == false)
            {
                if (m_localWinText.activeSelf == false)
                {
                    m_localWinText.SetActive(true);
                }

                if (m_localPlayerPillParent.activeSelf == false)
                {
                    m_localPlayerPillParent.SetActive(true);
                }

                m_localPlayerInfo.SetPlatformId(leadEntrant.Persona.PlatformID);
                m_localPlayerAvatar.SetPlatformId(leadEntrant.Persona.PlatformID);
                m_localPlayerLevel.SetPlatformId(leadEntrant.Persona.PlatformID);
                m_localPlayerTab.color = leadEntrant.Persona.GetColorFromGameModeProperties();

                if (m_victoryBackground.activeSelf == false)
                {
                    m_victoryBackground.SetActive(true);
                }
            }
            else
            {
                if (m_localWinText.activeSelf == true)
                {
                    m_localWinText.SetActive(false);
                }

                if (m_localPlayerPillParent.activeSelf == true)
                {
                    m_localPlayerPillParent.SetActive(false);
                }

                if (m_neutralBackground.activeSelf == false)
                {
                    m_neutralBackground.SetActive(true);
                }

                if (m_drawText.activeSelf == false)
                {
                    m_drawText.SetActive(true);
                }
            }
        }

        void DebugOpenLocal()
        {
            // Shows the local winner layout for the local lead persona; the background is left as
            // ResetScreen set it.
            if (m_localWinText.activeSelf == false)
            {
                m_localWinText.SetActive(true);
            }

            if (m_localPlayerPillParent.activeSelf == false)
            {
                m_localPlayerPillParent.SetActive(true);
            }

            m_localPlayerInfo.SetPlatformId(m_leadPersona.PlatformID);
            m_localPlayerAvatar.SetPlatformId(m_leadPersona.PlatformID);
            m_localPlayerLevel.SetPlatformId(m_leadPersona.PlatformID);
            m_localPlayerTab.color = m_leadPersona.GetColorFromGameModeProperties();
        }

        //---

        void OpenTeam()
        {
            // myTeam is 1 for team A, 2 for team B, and stays 0 if the lead persona is not found.
            // Example: A 5, B 3 gives victory with myTeam 1 and defeat with myTeam 2, and equal
            // scores give a draw for any myTeam. With myTeam 0 and unequal scores none of the
            // branches matches, so the screen stays reset.
            int scoreA = LevelFlow.Instance().GetTeamScore(TeamManager.TeamID.TeamA);
            int scoreB = LevelFlow.Instance().GetTeamScore(TeamManager.TeamID.TeamB);

            int myTeam = 0;
            int numberOfEntrants = EntrantSystem.Instance().GetEntrantCount();
            for (int i = 0; i < numberOfEntrants; ++i)
            {
                GDEntrantObject entrant = EntrantSystem.Instance().GetEntrant(i);
                if (entrant.Persona == m_leadPersona)
                {
                    if (entrant.Team.ID == TeamManager.TeamID.TeamA)
                    {
                        myTeam = 1;
                    }
                    else if (entrant.Team.ID == TeamManager.TeamID.TeamB)
                    {
                        myTeam = 2;
                    }
                }
            }

            if ( ( scoreA > scoreB && myTeam == 1 ) || ( scoreA < scoreB && myTeam == 2 ) )
            {
                if (m_victoryBackground.activeSelf == false)
                {
                    m_victoryBackground.SetActive(true);
                }

                if (m_victoryText.activeSelf == false)
                {
                    m_victoryText.SetActive(true);
                }
            }
            else if ( ( scoreA < scoreB && myTeam == 1 ) || ( scoreA > scoreB && myTeam == 2 ) )
            {
                if (m_defeatBackground.activeSelf == false)
                {
                    m_defeatBackground.SetActive(true);
                }

                if (m_defeatText.activeSelf == false)
                {
                    m_defeatText.SetActive(true);
                }
            }
            else if (scoreA == scoreB)
            {
                if (m_neutralBackground.activeSelf == false)
                {
                    m_neutralBackground.SetActive(true);
                }

                if (m_drawText.activeSelf == false)
                {
                    m_drawText.SetActive(true);
                }
            }
        }

        void DebugOpenTeam(int state)
        {
            // state 1 is victory, 2 is draw, 3 is defeat; any other value leaves the screen reset.
            if (state == 1)
            {
                if (m_victoryBackground.activeSelf == false)
                {
                    m_victoryBackground.SetActive(true);
                }

                if (m_victoryText.activeSelf == false)
                {
                    m_victoryText.SetActive(true);
                }
            }
            else if (state == 2)
            {
                if (m_neutralBackground.activeSelf == false)
                {
                    m_neutralBackground.SetActive(true);
                }

                if (m_drawText.activeSelf == false)
                {
                    m_drawText.SetActive(true);
                }
            }
            else if (state == 3)
            {
                if (m_defeatBackground.activeSelf == false)
                {
                    m_defeatBackground.SetActive(true);
                }

                if (m_defeatText.activeSelf == false)
                {
                    m_defeatText.SetActive(true);
                }
            }
        }

        //---

        void ResetScreen()
        {
            // Hides every result element, including the ready object, but not the timer pill,
            // which Open handles separately.
            if (m_victoryBackground.activeSelf == true)
            {
                m_victoryBackground.SetActive(false);
            }

            if (m_neutralBackground.activeSelf == true)
            {
                m_neutralBackground.SetActive(false);
            }

            if (m_defeatBackground.activeSelf == true)
            {
                m_defeatBackground.SetActive(false);
            }

            if (m_firstShield.activeSelf == true)
            {
                m_firstShield.SetActive(false);
            }

            if (m_secondShield.activeSelf == true)
            {
                m_secondShield.SetActive(false);
            }

            if (m_thirdShield.activeSelf == true)
            {
                m_thirdShield.SetActive(false);
            }

            if (m_otherShield.activeSelf == true)
            {
                m_otherShield.SetActive(false);
            }

            if (m_victoryText.activeSelf == true)
            {
                m_victoryText.SetActive(false);
            }

            if (m_drawText.activeSelf == true)
            {
                m_drawText.SetActive(false);
            }

            if (m_defeatText.activeSelf == true)
            {
                m_defeatText.SetActive(false);
            }

            if (m_localWinText.activeSelf == true)
            {
                m_localWinText.SetActive(false);
            }

            if (m_localPlayerPillParent.activeSelf == true)
            {
                m_localPlayerPillParent.SetActive(false);
            }

            if (m_soloFinishText.activeSelf == true)
            {
                m_soloFinishText.SetActive(false);
            }

            if (m_readyObject.activeSelf == true)
            {
                m_readyObject.SetActive(false);
            }
        }

        //---

        void OnRosterUpdate()
        {
            // Roster event handler. It acts only while listening, and only once the race has
            // registered the local lead entrant's finish, so no position is drawn before that. It
            // redraws only when the 1-based rank differs from m_cachedRank. The final read in
            // GameUpdate does not make the finish check.
            if (m_listenForRosterUpdates == true)
            {
                LevelFlowRace race = LevelFlow.Instance() as LevelFlowRace;
                if (race != null)
                {
                    EntrantSystem entrantSystem = EntrantSystem.Instance();
                    GDEntrantObject entrant = entrantSystem.LocalLeadEntrant;
                    if (entrant != null && race.HasFinishBeenRegistered(entrant) == true)
                    {
                        int rank = race.GetEntrantRank(entrant) + 1;
                        if (rank != m_cachedRank)
                        {
                            m_cachedRank = rank;
                            PopulateSoloPosistion(m_cachedRank);
                        }
                    }
                }
            }
        }
    }
}
