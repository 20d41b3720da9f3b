/*
 * Builds the end-of-match results screen by filling one of several player tables: a local table,
 * race or elimination solo tables, or a pair of team tables. PopulateResults is the entry point.
 * It reads entrants and ranks from the entrant system and level flow, sorts them with
 * CompareEntrants and binds personas to table widgets. It then sets position texts, scores or
 * shields and fires an animator trigger to bring the chosen table on screen. The sorted entrant
 * lists are kept in fields so RefreshResultsPersonaBindings can rebind widgets later without
 * re-sorting. The animator's current state also decides when actions are offered and when the
 * local "players appear" sound plays.
 */
using Engine;
using Engine.Audio;
using Engine.UiCommon;
using Engine.UI;
using Gameplay;
using Player;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Relies on LeadPersona, GameModeID and InDebugMode from TableHelper; each populate path
    /// branches on these.
    /// </summary>
    public class ResultsTableHelper : TableHelper
    {
        /// <summary>
        /// Animator trigger parameter names fired by SetGameModeScreen; they are distinct from the
        /// state names hashed below, so renaming one set does not affect the other.
        /// </summary>
        const string c_toLocalTableTrigger = "To Local Table";
        const string c_toEliminationTableTrigger = "To Elimination Table";
        const string c_toTeamTableTrigger = "To Team Table";
        const string c_toRaceTableTrigger = "To Race Table";

        /// <summary>
        /// Short-name hashes of animator states on layer 0, compared against
        /// GetCurrentAnimatorStateInfo(0).shortNameHash to tell whether the table is still
        /// transitioning in or idle.
        /// </summary>
        int m_toLocalTableHash = Animator.StringToHash("To Local Results Table");
        int m_toEliminationTableHash = Animator.StringToHash("To Elimination Results Table");
        int m_toTeamTableHash = Animator.StringToHash("To Team Results Table");
        int m_toRaceTableHash = Animator.StringToHash("To Race Results Table");
        int m_idleHash = Animator.StringToHash("Idle");

        /// <summary>
        /// One serialized table per layout; SetGameModeScreen activates exactly one of the solo
        /// tables, or both team tables, and deactivates the rest.
        /// </summary>
        [SerializeField]
        private TableOfPlayersResultsSolo m_TableResultsElimination;
        [SerializeField]
        private TableOfPlayersResultsSolo m_TableResultsRace;
        [SerializeField]
        private TableOfPlayersResultsTeam m_TableResultsTeamA;
        [SerializeField]
        private TableOfPlayersResultsTeam m_TableResultsTeamB;
        [SerializeField]
        private TableOfPlayersResultsSolo m_TableResultsLocal;
        [SerializeField]
        private AudioProperties m_audioProperties = new AudioProperties();
        /// <summary>
        /// Position tab sprites: gold, silver and bronze for places one to three, blue for every
        /// other place.
        /// </summary>
        [SerializeField]
        private Sprite m_spriteGold;
        [SerializeField]
        private Sprite m_spriteSilver;
        [SerializeField]
        private Sprite m_spriteBronze;
        [SerializeField]
        private Sprite m_spriteBlue;
        /// <summary>
        /// Local-only layout objects: the pills parent is moved onto the layout transform matching
        /// the player count, and the third and fourth parents are toggled to match.
        /// </summary>
        [SerializeField]
        private GameObject m_localThirdParent;
        [SerializeField]
        private GameObject m_localfourthParent;
        [SerializeField]
        private GameObject m_localLayoutTwoPlayers;
        [SerializeField]
        private GameObject m_localLayoutThreePlayers;
        [SerializeField]
        private GameObject m_localLayoutFourPlayers;
        [SerializeField]
        private GameObject m_localPillsParent;
        /// <summary>
        /// Swapped between victory and defeat by CheckForTeamDraw; table A always holds the winning
        /// or tied team, so only its panels change.
        /// </summary>
        [SerializeField]
        private GameObject m_teamAVictoryPanel;
        [SerializeField]
        private GameObject m_teamADefeatPanel;
        /// <summary>
        /// Also read by ShouldActionsBeDisplayed and CheckToPlayLocalSoundEvent, so it must be
        /// assigned before either is polled.
        /// </summary>
        [ShowInUiEditor]
        public Animator m_tableAnimator;
        /// <summary>
        /// Created only by the Local branch of SetGameModeScreen, which first resets it to null; it
        /// stays null when the entrant count is not 2, 3 or 4 or the description is invalid.
        /// </summary>
        private SoundEvent m_playersAppearSoundEvent;
    
        /// <summary>
        /// Display cap for a winning team's score, applied only when the winner is above it and the
        /// loser is below it.
        /// </summary>
        private int m_territoryMaxScore = 1000;
        /// <summary>
        /// Set by PopulateResults before any table is filled; PopulateSoloGame and
        /// PopulateTimeScore branch on it.
        /// </summary>
        private bool m_isLocal = false;
        /// <summary>
        /// Written by the non-debug path of PopulateTeamGame and read by CheckForTeamDraw, so that
        /// check must run after the team populate.
        /// </summary>
        private bool m_teamDraw = false;
        private ELobbyType m_currentLobbyType;
        private bool m_teamsEnabled;
        /// <summary>
        /// Latch so the appear sound plays once per arrival; PopulateResults clears it and
        /// CheckToPlayLocalSoundEvent clears it whenever the animator leaves the listed states.
        /// </summary>
        private bool m_localSoundTriggered = false;
        /// <summary>
        /// Sorted results from the last populate, reused by the refresh methods; the initial
        /// capacities of 12 and 6 only size the lists, and the lists still grow if there are more
        /// entrants.
        /// </summary>
        private List<EntrantResultsData> m_standardEntrantData = new List<EntrantResultsData>(12);
        private List<EntrantResultsData> m_teamAEntrantData = new List<EntrantResultsData>(6);
        private List<EntrantResultsData> m_teamBEntrantData = new List<EntrantResultsData>(6);

        public ELobbyType CurrentLobbyType
        {
            get { return m_currentLobbyType; }
            set { m_currentLobbyType = value; }
        }
        public bool TeamsEnabled
        {
            get { return m_teamsEnabled; }
            set { m_teamsEnabled = value; }
        }

        /// <summary>
        /// Entry point. It fills the table for the current lobby and mode, then shows it with
        /// SetGameModeScreen, then sets level and division visibility. CurrentLobbyType and
        /// TeamsEnabled must be set before calling.
        /// </summary>
        public void PopulateResults(UiPage parentPage)
        {
            // Clears the latch so the appear sound can play again for this results screen.
            m_localSoundTriggered = false;

            // LeadPersona must be set before populating, because team sorting into blue/red and
            // debug tables both read it.
            LeadPersona = PersonaManager.Instance().LocalLeadPersona;
                
            // Local lobbies always use the local solo table, whatever TeamsEnabled says.
            if(m_currentLobbyType == ELobbyType.Local)
            {
                m_isLocal = true;
                PopulateSoloGame(m_TableResultsLocal);
                    
            }
            else
            {
                m_isLocal = false;
                if(m_teamsEnabled)
                {
                    PopulateTeamGame(m_TableResultsTeamA, m_TableResultsTeamB);

                    // Must follow PopulateTeamGame, which sets m_teamDraw; table A is the winning
                    // side, so its heading becomes victory or draw.
                    CheckForTeamDraw(m_teamAVictoryPanel, m_teamADefeatPanel, m_TableResultsTeamA.HeadingText, m_TableResultsTeamB.HeadingText);
                }
                else
                {   
                    // Online solo results exist only for Race and Elimination; any other mode with
                    // teams disabled populates no table here.
                    if(GameModeID == EGameMode.Race)
                    {
                        PopulateSoloGame(m_TableResultsRace);
                    }
                    else if(GameModeID == EGameMode.Elimination)
                    {
                        PopulateSoloGame(m_TableResultsElimination);
                    }
                }
            }

            // Activates the right table and fires its animator trigger after the data is in place.
            SetGameModeScreen(parentPage);
            
            // Runs for every lobby; in Local it still toggles levels on whichever online table
            // matches the game mode.
            CheckLevelDivisions();
        }

        /// <summary>
        /// Rebinds personas to widgets using the lists sorted by the last PopulateResults, choosing
        /// the same table by the same lobby and mode rules. It re-sorts nothing and leaves position
        /// texts, scores and tab sprites as they are.
        /// </summary>
        public void RefreshResultsPersonaBindings()
        {
            if (m_currentLobbyType == ELobbyType.Local)
            {
                RefreshResultsPersonaBindingsSoloGame(m_TableResultsLocal);
            }
            else
            {
                if (m_teamsEnabled)
                {
                    RefreshResultsPersonaBindingsTeamGame(m_TableResultsTeamA, m_TableResultsTeamB);
                }
                else
                {
                    if (GameModeID == EGameMode.Race)
                    {
                        RefreshResultsPersonaBindingsSoloGame(m_TableResultsRace);
                    }
                    else if (GameModeID == EGameMode.Elimination)
                    {
                        RefreshResultsPersonaBindingsSoloGame(m_TableResultsElimination);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a solo table. Debug mode shows the lead persona in every slot. Otherwise it
        /// collects every entrant with its rank from the level flow, sorts the list and then binds
        /// widgets, scores and positions in that order. Positions must come last because tie
        /// detection reads the score texts just written.
        /// </summary>
        public void PopulateSoloGame(TableOfPlayersResultsSolo pTable)
        {
            if (InDebugMode)
            {
                DebugPopulateTable(pTable);
                DebugPopulateTimeScore(pTable.PlayerTimeScoreTexts);

                // Local tables show positions with shields rather than position texts, so debug
                // positions are skipped for them.
                if(!m_isLocal)
                {
                    DebugPopulatePositions(pTable.PlayerPosTexts, pTable.PlayerPosTabs, pTable.PlayerTimeScoreTexts);
                }
            }
            else
            {
                LevelFlow levelFlow = LevelFlow.Instance();
                EntrantSystem entrantSystem = EntrantSystem.Instance();

                // Cleared first so entrants from a previous match do not carry over into this
                // sort.
                m_standardEntrantData.Clear();
                for (int i = 0, endI = entrantSystem.GetEntrantCount(); i < endI; ++i)
                {
                    GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                    int entrantRank = levelFlow.GetEntrantRank(entrant);
                    m_standardEntrantData.Add(new EntrantResultsData(entrant, entrantRank));
                }
                // Best rank first; ties are broken by division and trophies, or by level and XP
                // (see CompareEntrants).
                m_standardEntrantData.Sort(CompareEntrants);

                PopulateTable(pTable, m_standardEntrantData);
                PopulateTimeScore(pTable.PlayerTimeScoreTexts, m_standardEntrantData);

                // Local layouts tint tabs and set shields; online layouts write ordinal texts and
                // medal sprites.
                if (m_isLocal)
                {
                    PopulateLocalPositions(pTable.PlayerPosTabs, pTable.PlayerTimeScoreTexts, m_standardEntrantData, pTable);
                }
                else
                {
                    PopulatePositions(pTable.PlayerPosTexts, pTable.PlayerPosTabs, pTable.PlayerTimeScoreTexts);
                }
            }
        }

        /// <summary>
        /// Rebinds the solo table from the cached sorted list; an empty list leaves nothing active
        /// in the avatar and info slots.
        /// </summary>
        void RefreshResultsPersonaBindingsSoloGame(TableOfPlayersResultsSolo pTable)
        {
            PopulateTable(pTable, m_standardEntrantData);
        }

        /// <summary>
        /// Fills both team tables with table A always holding the higher-scoring team, or Team A on
        /// a tie. It also sets m_teamDraw and colours the table that contains LeadPersona blue and
        /// the other red. Debug mode only fills placeholder rows and leaves m_teamDraw and the
        /// colours unchanged.
        /// </summary>
        public void PopulateTeamGame(TableOfPlayersResultsTeam pTableA, TableOfPlayersResultsTeam pTableB)
        {
            // Debug
            if (InDebugMode)
            {
                DebugPopulateTable(pTableA);
                DebugPopulateTable(pTableB);
            }
            else // Final
            {
                LevelFlow levelFlow = LevelFlow.Instance();
                EntrantSystem entrantSystem = EntrantSystem.Instance();

                //Cluster the entrants into teams to start with
                m_teamAEntrantData.Clear();
                m_teamBEntrantData.Clear();
                // Records which team list holds LeadPersona: 1 for Team A, 2 for Team B, 0 if
                // neither. It is later remapped to the table index after any swap.
                int winningTeamIndex = 0;
                for (int i = 0, endI = entrantSystem.GetEntrantCount(); i < endI; ++i)
                {
                    GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(i);
                    int entrantRank = levelFlow.GetEntrantRank(entrant);

                    if (entrant.Team.ID == TeamManager.TeamID.TeamA)
                    {
                        if (entrant.Persona == LeadPersona)
                        {
                            winningTeamIndex = 1;
                        }
                        m_teamAEntrantData.Add(new EntrantResultsData(entrant, entrantRank));
                    }
                    else
                    {
                        if (entrant.Persona == LeadPersona)
                        {
                            winningTeamIndex = 2;
                        }
                        m_teamBEntrantData.Add(new EntrantResultsData(entrant, entrantRank));
                    }
                }
                // Each team is sorted on its own, so row order within a table follows rank and
                // tie-breaks only among teammates.
                m_teamAEntrantData.Sort(CompareEntrants);
                m_teamBEntrantData.Sort(CompareEntrants);

                // Determine which is the winning team.
                int teamAScore = levelFlow.GetTeamScore(TeamManager.TeamID.TeamA);
                // Team B is placed in table A only when it strictly outscores A; on equal scores A
                // stays first.
                int teamBScore = levelFlow.GetTeamScore(TeamManager.TeamID.TeamB);

                // has the other team won, if so, swap the teams over
                if (teamBScore > teamAScore)
                {
                    // Swapped branch: Team B's entrants and score go into table A.
                    PopulateTable(pTableA, m_teamBEntrantData);
                    PopulateTable(pTableB, m_teamAEntrantData);

                    // Example: B = 1350 and A = 600 gives a displayed 1000 for B. With B = 1350
                    // and A = 1100 there is no cap, because the loser is not below the maximum.
                    // The capped value also feeds the draw check below.
                    if(teamBScore > m_territoryMaxScore && teamAScore < m_territoryMaxScore)
                    {
                        teamBScore = m_territoryMaxScore;
                    }
                    pTableA.TeamScore.text = teamBScore.ToString();
                    pTableB.TeamScore.text = teamAScore.ToString();

                    // After the swap, the lead persona's team sits in the other table, so 1 and 2
                    // are exchanged. Example: lead on Team B, B wins, and the index becomes 1
                    // because Team B is now in table A.
                    if(winningTeamIndex == 1)
                    {
                        winningTeamIndex = 2;
                    }
                    else if(winningTeamIndex == 2)
                    {
                        winningTeamIndex = 1;
                    }
                }
                else
                {
                    PopulateTable(pTableA, m_teamAEntrantData);
                    PopulateTable(pTableB, m_teamBEntrantData);

                    if(teamAScore > m_territoryMaxScore && teamBScore < m_territoryMaxScore)
                    {
                        teamAScore = m_territoryMaxScore;
                    }
                    pTableA.TeamScore.text = teamAScore.ToString();
                    pTableB.TeamScore.text = teamBScore.ToString();
                }

                // A draw needs exactly equal scores; the cap never creates one, because it applies
                // only when one score is above the maximum and the other below it.
                if (teamBScore == teamAScore)
                {
                    m_teamDraw = true;
                }
                else
                {
                    m_teamDraw = false;
                }


                // Assumes BlueTabs and RedTabs each have at least six entries. With index 0 (lead
                // persona on no team) no tabs or panels change, so they keep their previous state.
                if (winningTeamIndex == 1)
                {
                    for (int col = 0, endCol = 6; col < endCol; col++)
                    {
                        pTableA.BlueTabs[col]._SetActive(true);
                        pTableA.RedTabs[col]._SetActive(false);
                        pTableB.BlueTabs[col]._SetActive(false);
                        pTableB.RedTabs[col]._SetActive(true);
                    }

                    // activeSelf is checked first so SetActive is called only when the state
                    // actually changes.
                    if (!pTableA.BluePanel.activeSelf)
                    {
                        pTableA.BluePanel.SetActive(true);
                    }
                    if (pTableA.RedPanel.activeSelf)
                    {
                        pTableA.RedPanel.SetActive(false);
                    }

                    if (pTableB.BluePanel.activeSelf)
                    {
                        pTableB.BluePanel.SetActive(false);
                    }
                    if (!pTableB.RedPanel.activeSelf)
                    {
                        pTableB.RedPanel.SetActive(true);
                    }
                }
                else if (winningTeamIndex == 2)
                {
                    for (int col = 0, endCol = 6; col < endCol; col++)
                    {
                        pTableA.BlueTabs[col]._SetActive(false);
                        pTableA.RedTabs[col]._SetActive(true);
                        pTableB.BlueTabs[col]._SetActive(true);
                        pTableB.RedTabs[col]._SetActive(false);
                    }

                    if (!pTableB.BluePanel.activeSelf)
                    {
                        pTableB.BluePanel.SetActive(true);
                    }
                    if (pTableB.RedPanel.activeSelf)
                    {
                        pTableB.RedPanel.SetActive(false);
                    }

                    if (pTableA.BluePanel.activeSelf)
                    {
                        pTableA.BluePanel.SetActive(false);
                    }
                    if (!pTableA.RedPanel.activeSelf)
                    {
                        pTableA.RedPanel.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads team scores so each cached list goes into the same table as during the last
        /// populate. The score texts, tabs and panels are not touched.
        /// </summary>
        void RefreshResultsPersonaBindingsTeamGame(TableOfPlayersResultsTeam pTableA, TableOfPlayersResultsTeam pTableB)
        {
            LevelFlow levelFlow = LevelFlow.Instance();
            
            int teamAScore = levelFlow.GetTeamScore(TeamManager.TeamID.TeamA);
            int teamBScore = levelFlow.GetTeamScore(TeamManager.TeamID.TeamB);
            // This must match the swap rule in PopulateTeamGame (strictly greater); otherwise
            // rebinding would put teams in the opposite tables from their scores.
            if (teamBScore > teamAScore)
            {
                PopulateTable(pTableA, m_teamBEntrantData);
                PopulateTable(pTableB, m_teamAEntrantData);
            }
            else
            {
                PopulateTable(pTableA, m_teamAEntrantData);
                PopulateTable(pTableB, m_teamBEntrantData);
            }          
        }    

        /// <summary>
        /// The parameters shadow fields of the same names and are what is used. On a draw, table
        /// A's victory panel is replaced with its defeat panel and both headings get the draw key.
        /// Otherwise table A is the victor and table B the loser.
        /// </summary>
        public void CheckForTeamDraw(GameObject m_teamAVictoryPanel, GameObject m_teamADefeatPanel, UiText m_teamAHeadingText, UiText m_teamBHeadingText)
        {
            if (m_teamDraw)
            {
                if (m_teamAVictoryPanel.activeSelf)
                {
                    m_teamAVictoryPanel.SetActive(false);
                }
                if (!m_teamADefeatPanel.activeSelf)
                {
                    m_teamADefeatPanel.SetActive(true);
                }

                // Headings receive localisation keys, not translated text, unlike the score texts,
                // which are translated here with Localisation.GetTranslation.
                m_teamBHeadingText.text = "lng_results_draw";
                m_teamAHeadingText.text = "lng_results_draw";
            }
            else
            {
                if (!m_teamAVictoryPanel.activeSelf)
                {
                    m_teamAVictoryPanel.SetActive(true);
                }
                if (m_teamADefeatPanel.activeSelf)
                {
                    m_teamADefeatPanel.SetActive(false);
                }

                m_teamBHeadingText.text = "lng_results_defeat";
                m_teamAHeadingText.text = "lng_results_victory";
            }
        }

        /// <summary>
        /// Writes the per-row time or score text in sorted order, based on the game mode. Race
        /// needs the level flow to be a LevelFlowRace, Elimination a LevelFlowElimination and
        /// LocalDeathmatch a LevelFlowLocalDeathmatch, because the results of the `as` casts are
        /// used without a null check. Other modes write nothing.
        /// </summary>
        void PopulateTimeScore(UITextArray timeScoreText, List<EntrantResultsData> orderedEntrants)
        {
            LevelFlow levelFlow = LevelFlow.Instance();
            TimeFormatter timeFormatter = new TimeFormatter();
            int entrantCount = orderedEntrants.Count;
        
            switch (GameModeID)
            {
                case EGameMode.Race:
                {
                    // Assumes timeScoreText has at least as many entries as there are entrants.
                    LevelFlowRace levelFlowRace = levelFlow as LevelFlowRace;
             
                    for (int index = 0; index < entrantCount; ++index)
                    {
                        LevelFlowRace.FinishEntry finishEntry;
                        if ( levelFlowRace.GetEntrantFinishEntry(orderedEntrants[index].GetEntrant(), out finishEntry) )
                        {
                            // A finish entry with a FinishTime of zero means the entrant has not
                            // finished yet, so the waiting text is shown instead of a formatted
                            // time.
                            if (finishEntry.FinishTime != 0)
                            {
                                const TimeFormatter.TimeFormatterFlags c_TFFlags =  TimeFormatter.TimeFormatterFlags.ForceTwoDigitMinutes |
                                                                                    TimeFormatter.TimeFormatterFlags.ForceTwoDigitSeconds |
                                                                                    TimeFormatter.TimeFormatterFlags.ForceTwoDigitMilliseconds |
                                                                                    TimeFormatter.TimeFormatterFlags.DividerSymbolStandard;
                                string hhmm = timeFormatter.SecondsToHHMM(finishEntry.FinishTime, c_TFFlags);
                                timeScoreText[index].text = hhmm;
                            }
                            else
                            {
                                timeScoreText[index].text = Localisation.GetTranslation("lng_waiting_for_finish");
                            }

                            timeScoreText[index]._SetActive(true);
                        }
                        else // DNF
                        {
                            // No finish entry for this entrant, so the no-time text is shown in
                            // its row.
                            timeScoreText[index].text = Localisation.GetTranslation("lng_no_time_available");
                            timeScoreText[index]._SetActive(true);
                        }
                    }
                }
                break;

                case EGameMode.Elimination:
                {
                    // Online Elimination writes no score text at all.
                    if (m_isLocal)
                    {
                        LevelFlowElimination levelFlowElimination = levelFlow as LevelFlowElimination;
                        
                        for (int index = 0; index < entrantCount; ++index)
                        {
                            timeScoreText[index].text = levelFlowElimination.GetEntrantPoints(orderedEntrants[index].GetEntrant()).ToString();
                            // Local Elimination points are written but kept hidden, so
                            // PopulateLocalPositions can still compare them to detect tied
                            // shields.
                            timeScoreText[index]._SetActive(false);
                        }
                    }
                }
                break;

                case EGameMode.LocalDeathmatch:
                {
                    LevelFlowLocalDeathmatch levelFlowLocalDeathmatch = levelFlow as LevelFlowLocalDeathmatch;

                    for (int index = 0; index < entrantCount; ++index)
                    {
                        timeScoreText[index].text = levelFlowLocalDeathmatch.GetEntrantPoints(orderedEntrants[index].GetEntrant()).ToString();
                        timeScoreText[index]._SetActive(true);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Binds each sorted entrant's persona to the row with the same index. Rows beyond the
        /// avatar or info arrays are skipped with a warning. Level and division widgets are
        /// optional and are bound only where present. Rows left over past the entrant count are
        /// hidden.
        /// </summary>
        void PopulateTable(TableOfPlayersResults pTable, List<EntrantResultsData> orderedEntrants)
        {
            int avatarCount = pTable.PlayerAvatars.Length;
            int infoCount = pTable.PlayerInfos.Length;
            int entrantCount = orderedEntrants.Count;
            //Player names, avatar, info
            for (int index = 0; index < entrantCount; ++index)
            {
                Persona orderedPersona = orderedEntrants[index].GetEntrant().Persona;

                // Avatars and infos are bounds-checked separately, so a table with fewer avatars
                // than infos still binds every info that fits.
                if (index < avatarCount)
                {
                    pTable.PlayerAvatars[index].SetPlatformId(orderedPersona.PlatformID);
                    pTable.PlayerAvatars[index]._SetActive(true);
                }
                else
                {
                    Debug.LogWarning("Trying to input more players into table than the table allows! RB!");
                }

                if (index < infoCount)
                {
                    pTable.PlayerInfos[index].SetPlatformId(orderedPersona.PlatformID);
                    pTable.PlayerInfos[index]._SetActive(true);
                }
                else
                {
                    Debug.LogWarning("Trying to input more players into table than the table allows! RB!");
                }



                // The level and division arrays may contain null slots or be absent, so each entry
                // is checked before use.
                if (index < pTable.PlayerLevels.Length && pTable.PlayerLevels[index] != null)
                {
                    pTable.PlayerLevels[index].SetPlatformId(orderedPersona.PlatformID);
                }

                if (pTable.PlayerDivisions != null && pTable.PlayerDivisions.Length > 0 && index < pTable.PlayerDivisions.Length && pTable.PlayerDivisions[index] != null)
                {
                    pTable.PlayerDivisions[index].SetPlatformId(orderedPersona.PlatformID);
                }
            }

            // Hides leftover rows from a previous, larger match. Example: 4 entrants and 6 infos
            // hide rows 4 and 5. This loop assumes PlayerAvatars has at least as many entries as
            // PlayerInfos.
            int totalUiInfoCount = pTable.PlayerInfos.Length;
            if (entrantCount < totalUiInfoCount)
            {
                for (int index = entrantCount; index < totalUiInfoCount; ++index)
                {
                    pTable.PlayerAvatars[index]._SetActive(false);
                    pTable.PlayerInfos[index]._SetActive(false);
                }
            }
        }

        public bool ShouldActionsBeDisplayed()
        {
            int tableLocation = m_tableAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;

            // Returns true only once layer 0 has left all the transition states and Idle, meaning
            // the table has finished arriving.
            if ( tableLocation != m_toLocalTableHash &&
                 tableLocation != m_toEliminationTableHash &&
                 tableLocation != m_toRaceTableHash &&
                 tableLocation != m_toTeamTableHash &&
                 tableLocation != m_idleHash ) // player has arrived on the table
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays the appear sound once while the animator is in a transition state or Idle. The
        /// latch resets when it leaves those states, so it can play again on the next arrival.
        /// Meant to be polled repeatedly.
        /// </summary>
        public void CheckToPlayLocalSoundEvent()
        {
            int tableLocation = m_tableAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;

            if (tableLocation == m_toLocalTableHash ||
                 tableLocation == m_toEliminationTableHash ||
                 tableLocation == m_toRaceTableHash ||
                 tableLocation == m_toTeamTableHash || 
                 tableLocation == m_idleHash)
            {
                // The event is null outside Local lobbies and for unsupported player counts, in
                // which case nothing plays.
                if (m_playersAppearSoundEvent != null && !m_localSoundTriggered)
                {
                    m_playersAppearSoundEvent.Play();
                    m_localSoundTriggered = true;
                }
            }
            else
            {
                // Re-arms the sound for the next time the animator returns to one of the listed
                // states.
                m_localSoundTriggered = false;
            }
        }

        /// <summary>
        /// Writes ordinal position texts and medal sprites for the online solo tables, one row per
        /// position text rather than per entrant. Rows whose score text equals the row above share
        /// that row's position, giving 1, 1, 3 style ranking.
        /// </summary>
        void PopulatePositions(UITextArray posTexts, UiImageArray tabs, UITextArray scores)
        {
            Sprite sprite = m_spriteBlue;
            string waitingForFinish = Localisation.GetTranslation("lng_waiting_for_finish");

            // Iterates over all position text slots, so rows without entrants still receive an
            // ordinal.
            int entrantCount = posTexts.Length;
            for (int index = 0; index < entrantCount; ++index)
            {
                StringBuilder posText = new StringBuilder();
                posText.Append((index + 1).ToString());
                // Positions beyond 12 get no suffix and keep the last sprite chosen, which is blue
                // by then.
                switch (index + 1)
                {
                    case 1: posText.Append(Localisation.GetTranslation("lng_hud_pos1_suffix")); sprite = m_spriteGold; break;
                    case 2: posText.Append(Localisation.GetTranslation("lng_hud_pos2_suffix")); sprite = m_spriteSilver; break;
                    case 3: posText.Append(Localisation.GetTranslation("lng_hud_pos3_suffix")); sprite = m_spriteBronze; break;
                    case 4: posText.Append(Localisation.GetTranslation("lng_hud_pos4_suffix")); sprite = m_spriteBlue; break;
                    case 5: posText.Append(Localisation.GetTranslation("lng_hud_pos5_suffix")); sprite = m_spriteBlue; break;
                    case 6: posText.Append(Localisation.GetTranslation("lng_hud_pos6_suffix")); sprite = m_spriteBlue; break;
                    case 7: posText.Append(Localisation.GetTranslation("lng_hud_pos7_suffix")); sprite = m_spriteBlue; break;
                    case 8: posText.Append(Localisation.GetTranslation("lng_hud_pos8_suffix")); sprite = m_spriteBlue; break;
                    case 9: posText.Append(Localisation.GetTranslation("lng_hud_pos9_suffix")); sprite = m_spriteBlue; break;
                    case 10: posText.Append(Localisation.GetTranslation("lng_hud_pos10_suffix")); sprite = m_spriteBlue; break;
                    case 11: posText.Append(Localisation.GetTranslation("lng_hud_pos11_suffix")); sprite = m_spriteBlue; break;
                    case 12: posText.Append(Localisation.GetTranslation("lng_hud_pos12_suffix")); sprite = m_spriteBlue; break;
                }
                // Tie: for example scores "01:05:20", "01:05:20" and "01:07:00" give rows 1, 1 and
                // 3. Row two copies row one's text and gold sprite, and row three gets its own
                // bronze. A run of ties copies down the chain. Assumes scores has at least as many
                // entries as posTexts.
                if (index != 0 && scores != null && scores.Length > 0 && scores[index].text == scores[index - 1].text)
                {
                    // Entrants still racing all show the same waiting text, but they are not
                    // treated as tied; each keeps its own ordinal.
                    if (scores[index].text == waitingForFinish)
                    {
                        if(tabs!= null)
                        {
                            tabs[index].sprite = sprite;
                        }
                        posTexts[index].text = posText.ToString();
                    }
                    else
                    {
                        if (tabs != null)
                        {
                            tabs[index].sprite = tabs[index - 1].sprite;
                        }
                        posTexts[index].text = posTexts[index - 1].text;
                    }
                }
                else
                { 
                    if (tabs != null)
                    {
                        tabs[index].sprite = sprite;
                    }
                    posTexts[index].text = posText.ToString();
                }
            }
        }    

        /// <summary>
        /// Local table positions: each tab is tinted with the entrant persona's game-mode colour,
        /// then up to four shields are set from the row index. A row whose score text equals the
        /// row above copies that shield's rank. Rows past the fourth get a tint but no shield.
        /// </summary>
        void PopulateLocalPositions(UiImageArray tabs, UITextArray scores,  List<EntrantResultsData> orderedEntrants, TableOfPlayersResultsSolo pTable)
        {
            int entrantCount = orderedEntrants.Count;
            for (int index = 0; index < entrantCount; ++index)
            {
                // Assumes tabs has at least as many entries as there are entrants.
                tabs[index].color = orderedEntrants[index].GetEntrant().Persona.GetColorFromGameModeProperties();
            }

            for (int index = 0; index < entrantCount; ++index)
            {
                // Example: scores 5, 5 and 3 set shield one to rank 0, shield two copies rank 0
                // and shield three gets rank 2. The comparison uses the texts written by
                // PopulateTimeScore, including hidden Elimination points.
                if (index != 0 && scores != null && scores.Length > 0 && scores[index].text == scores[index - 1].text)
                {
                    switch (index)
                    {
                        case 1: pTable.LocalShieldTwo.Set(pTable.LocalShieldOne.CurrentlySetRank); break;
                        case 2: pTable.LocalShieldThree.Set(pTable.LocalShieldTwo.CurrentlySetRank); break;
                        case 3: pTable.LocalShieldFour.Set(pTable.LocalShieldThree.CurrentlySetRank); break;
                    }
                }
                else
                {
                    // A row that is not tied uses its own index as its rank, so ranks are
                    // zero-based.
                    switch (index)
                    {
                        case 0: pTable.LocalShieldOne.Set(index); break;
                        case 1: pTable.LocalShieldTwo.Set(index); break;
                        case 2: pTable.LocalShieldThree.Set(index); break;
                        case 3: pTable.LocalShieldFour.Set(index); break;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which table's level and division widgets to toggle based on the game mode alone;
        /// the lobby type is applied inside ActivateLevelDivisions.
        /// </summary>
        public void CheckLevelDivisions()
        {
            switch (GameModeID)
            {
                case EGameMode.Race:
                    {
                        ActivateLevelDivisions(m_TableResultsRace);
                        break;
                    }
                case EGameMode.Elimination:
                    {
                        ActivateLevelDivisions(m_TableResultsElimination);
                        break;
                    }
                // Every team mode toggles both team tables.
                case EGameMode.TeamDeathmatch:
                case EGameMode.CaptureTheFlag:
                case EGameMode.BombDelivery:
                case EGameMode.Territory:
                    {
                        ActivateLevelDivisions(m_TableResultsTeamA);
                        ActivateLevelDivisions(m_TableResultsTeamB);
                        break;
                    }
            }
        }


        /// <summary>
        /// Level widgets are shown only in Quick, Local and Event lobbies, and division widgets
        /// only in Ranked. Any other lobby type hides both. Null entries are skipped, and a missing
        /// division array counts as zero entries.
        /// </summary>
        void ActivateLevelDivisions(TableOfPlayersResults tableResults)
        {
            int playerAmount = 0;
            // The level and division flags are exclusive, so no lobby type shows both.
            bool isActive = m_currentLobbyType == ELobbyType.Quick || m_currentLobbyType == ELobbyType.Local || m_currentLobbyType == ELobbyType.Event;
            playerAmount = tableResults.PlayerLevels.Length;

            for(int levelI = 0; levelI < playerAmount; levelI++)
            {
                if (tableResults.PlayerLevels[levelI] != null)
                {
                    tableResults.PlayerLevels[levelI]._SetActive(isActive);
                }
            }

            // The same variable is reused for the division visibility rule.
            isActive = m_currentLobbyType == ELobbyType.Ranked;
            playerAmount = tableResults.PlayerDivisions != null ? tableResults.PlayerDivisions.Length : 0;

            for(int divI = 0; divI < playerAmount; divI++)
            {
                if (tableResults.PlayerDivisions[divI] != null)
                {
                    tableResults.PlayerDivisions[divI]._SetActive(isActive);
                }
            }
        }


        /// <summary>
        /// Returns the button and info arrays that navigation should use. All four outputs start as
        /// the race table. Only Quick, Ranked and Event lobbies replace them by mode, and only the
        /// team modes set the second pair. Local lobbies, and modes not listed, return the race
        /// table.
        /// </summary>
        public void GetSelectedButtons(out UiButtonArray selectedButtons,out PlayerInfoWidgetArray selectedInfos, out UiButtonArray secondSelectedButtons, out PlayerInfoWidgetArray secondSelectedInfos)
        {
            selectedButtons = m_TableResultsRace.Buttons;
            secondSelectedButtons = m_TableResultsRace.Buttons;
            selectedInfos = m_TableResultsRace.PlayerInfos;
            secondSelectedInfos = m_TableResultsRace.PlayerInfos;
            // Solo modes leave the second pair pointing at the race table rather than null.
            switch(m_currentLobbyType)
            {
                case ELobbyType.Quick:
                case ELobbyType.Ranked:
                case ELobbyType.Event:
                    switch(GameModeID) 
                    {
                        case EGameMode.Race:
                        selectedButtons = m_TableResultsRace.Buttons;
                        selectedInfos = m_TableResultsRace.PlayerInfos;
                        break;

                        case EGameMode.Elimination:
                        selectedButtons = m_TableResultsElimination.Buttons;
                        selectedInfos = m_TableResultsElimination.PlayerInfos;
                        break;

                        case EGameMode.CaptureTheFlag:
                        case EGameMode.BombDelivery:
                        case EGameMode.Territory:
                        selectedButtons = m_TableResultsTeamA.Buttons;
                        secondSelectedButtons = m_TableResultsTeamB.Buttons;
                        selectedInfos = m_TableResultsTeamA.PlayerInfos;
                        secondSelectedInfos = m_TableResultsTeamB.PlayerInfos;
                        break;
                    }
                    break;
            }            
        }

        /// <summary>
        /// Activates the table for the current lobby and mode, fires its animator trigger, and
        /// reassigns the page's input actions. In Local it also arranges the layout for the entrant
        /// count and prepares the appear sound. Online it also selects the table's first button.
        /// </summary>
        public void SetGameModeScreen(UiPage parentPage)
        {
                  
            if(m_currentLobbyType == ELobbyType.Local)
            {
                m_TableResultsLocal._SetActive(true);

                int entrantCount = EntrantSystem.Instance().GetEntrantCount();

                // Only 2, 3 or 4 entrants are laid out. Any other count leaves the layout
                // unchanged and fires no local trigger.
                switch(entrantCount)
                {
                    case 2:
                    {
                        m_localPillsParent.transform.position = m_localLayoutTwoPlayers.transform.position;
                        m_localPillsParent.transform.rotation = m_localLayoutTwoPlayers.transform.rotation;

                        m_tableAnimator.SetTrigger(c_toLocalTableTrigger);
                    
                        if(m_localThirdParent.activeSelf)
                        {
                            m_localThirdParent.SetActive(false);
                        }
                        if(m_localfourthParent.activeSelf)
                        {
                            m_localfourthParent.SetActive(false);
                        }
                    }
                    break;
                
                    case 3:
                    {
                        m_localPillsParent.transform.position = m_localLayoutThreePlayers.transform.position;
                        m_localPillsParent.transform.rotation = m_localLayoutThreePlayers.transform.rotation;

                        m_tableAnimator.SetTrigger(c_toLocalTableTrigger);

                        if(!m_localThirdParent.activeSelf)
                        {
                            m_localThirdParent.SetActive(true);
                        }
                        if(m_localfourthParent.activeSelf)
                        {
                            m_localfourthParent.SetActive(false);
                        }
                    
                    }
                    break;

                    case 4:
                    {
                        m_localPillsParent.transform.position = m_localLayoutFourPlayers.transform.position;
                        m_localPillsParent.transform.rotation = m_localLayoutFourPlayers.transform.rotation;

                        m_tableAnimator.SetTrigger(c_toLocalTableTrigger);

                        if(!m_localThirdParent.activeSelf)
                        {
                            m_localThirdParent.SetActive(true);
                        }
                        if(!m_localfourthParent.activeSelf)
                        {
                            m_localfourthParent.SetActive(true);
                        }                    
                    }
                    break;
                
                    default:
                    break;
                }
                
                // The appear sound is chosen by entrant count and uses the same 2, 3 or 4 rule as
                // the layout.
                SoundEventDescription playersAppearSoundEvent = null;
                switch(entrantCount)
                {
                    case 2:
                    {
                        playersAppearSoundEvent = m_audioProperties.TwoPlayerAppearEvent;
                    
                    }
                    break;

                    case 3:
                    {
                        playersAppearSoundEvent = m_audioProperties.ThreePlayerAppearEvent;
                    }
                    break;
                
                    case 4:
                    {
                        playersAppearSoundEvent = m_audioProperties.FourPlayerAppearEvent;
                    }
                    break;
                
                    default:
                    break;
                }
                // Cleared before reassigning so an event from an earlier screen is not replayed
                // after an unsupported count or an invalid description.
                m_playersAppearSoundEvent = null;
                if(playersAppearSoundEvent != null && playersAppearSoundEvent.IsValid())
                {
                    m_playersAppearSoundEvent = UiAudio.CreateUISoundEvent(playersAppearSoundEvent);
                }

                // Every online table is hidden so only the local table shows.
                m_TableResultsTeamA._SetActive(false);
                m_TableResultsTeamB._SetActive(false);
                m_TableResultsElimination._SetActive(false);
                m_TableResultsRace._SetActive(false);

                parentPage.SetActions("SkirmishInput");    // Reassigning actions because they are removed when switching pages - Hideous way of fixing.
            }
            else
            {
                // Only these three modes count as team-based here; a mode outside this list and
                // outside Race and Elimination gets no table and no trigger.
                bool bModeIsTeamBased = (GameModeID == EGameMode.CaptureTheFlag || GameModeID == EGameMode.BombDelivery || GameModeID == EGameMode.Territory);
                m_TableResultsTeamA._SetActive(bModeIsTeamBased);
                m_TableResultsTeamB._SetActive(bModeIsTeamBased);
                if (bModeIsTeamBased)
                {
                    m_tableAnimator.SetTrigger(c_toTeamTableTrigger);
                    // Gives the page an initial selection on the table that has just been
                    // activated.
                    parentPage.SetSelected(m_TableResultsTeamA.FirstButton, false);
                }

                m_TableResultsElimination._SetActive(GameModeID == EGameMode.Elimination);
                m_TableResultsRace._SetActive(GameModeID == EGameMode.Race);
                if (GameModeID == EGameMode.Elimination)
                {
                    m_tableAnimator.SetTrigger(c_toEliminationTableTrigger);
                    parentPage.SetSelected(m_TableResultsElimination.FirstButton, false);
                }
                else if (GameModeID == EGameMode.Race)
                {
                    m_tableAnimator.SetTrigger(c_toRaceTableTrigger);
                    parentPage.SetSelected(m_TableResultsRace.FirstButton, false);
                }
        
                m_TableResultsLocal._SetActive(false);

                parentPage.SetActions("OnlineInput");    // Reassigning actions because they are removed when switching pages - Hideous way of fixing.
            }          
        }

        /// <summary>
        /// Comparison for List.Sort: lower rank first. Equal ranks in Ranked lobbies are ordered by
        /// higher division, then more trophies. In other lobbies they are ordered by higher level,
        /// then more XP. In both, a human persona comes before an NPC, because false compares below
        /// true. List.Sort is not stable, so fully tied entrants may appear in either order.
        /// </summary>
        int CompareEntrants(EntrantResultsData entrant1, EntrantResultsData entrant2)
        {
            int entrant1Rank = entrant1.GetRank();
            int entrant2Rank = entrant2.GetRank();
            Persona entrant1Persona = entrant1.GetEntrant().Persona;
            Persona entrant2Persona = entrant2.GetEntrant().Persona;

            // Rank is compared ascending, so rank 1 comes before rank 2.
            int result = entrant1Rank.CompareTo(entrant2Rank);
            if (result == 0)
            {
                // Assumes both personas have a DAOPlayerSeason in Ranked lobbies and a
                // DAOPlayerProgression in other lobbies, because the results are used without null
                // checks.
                if(m_currentLobbyType == ELobbyType.Ranked)
                {
                    DAOPlayerSeason daoPlayerSeason1 = entrant1Persona.GetDAO<DAOPlayerSeason>();
                    DAOPlayerSeason daoPlayerSeason2 = entrant2Persona.GetDAO<DAOPlayerSeason>();
                                    
                    int entrantOneDivision = daoPlayerSeason1.Division;
                    int entrantTwoDivision = daoPlayerSeason2.Division;
                    // The operands are reversed to get descending order. Example: divisions 3 and
                    // 5 give 5.CompareTo(3) = 1, so entrant1 with division 3 sorts after entrant2.
                    int divisionComp = entrantTwoDivision.CompareTo(entrantOneDivision);
                    
                    if(divisionComp == 0)
                    {
                        int entrantOneTrophies = daoPlayerSeason1.Trophies;
                        int entrantTwoTrophies = daoPlayerSeason2.Trophies;
                        int entrantTrophiesComp = entrantTwoTrophies.CompareTo(entrantOneTrophies);
                        
                        if(entrantTrophiesComp == 0)
                        {
                            bool entrant1PersonaIsNPC = entrant1Persona.IsNPC;
                            bool entrant2PersonaIsNPC = entrant2Persona.IsNPC;

                            // false.CompareTo(true) is -1, so a human persona sorts ahead of an
                            // NPC with the same stats.
                            return entrant1PersonaIsNPC.CompareTo(entrant2PersonaIsNPC);
                        }
                        return entrantTrophiesComp;
                    }
                    return divisionComp;
                }
                else
                {    
                    // Continue to compare entrant XP
                    DAOPlayerProgression daoPlayerProgression1 = entrant1Persona.GetDAO<DAOPlayerProgression>();
                    // Level and XP are cast to int before comparing, so they are compared as whole
                    // numbers.
                    DAOPlayerProgression daoPlayerProgression2 = entrant2Persona.GetDAO<DAOPlayerProgression>();

                    int entrantOneLevel = (int)daoPlayerProgression1.Level;
                    int entrantTwoLevel = (int)daoPlayerProgression2.Level;
                    // Reversed operands again, so the higher level comes first; XP below follows
                    // the same pattern.
                    int levelComp = entrantTwoLevel.CompareTo(entrantOneLevel);

                    if (levelComp == 0)
                    {
                        int entrantOneXP = (int)daoPlayerProgression1.XP;
                        int entrantTwoXP = (int)daoPlayerProgression2.XP;
                        int xpComp = entrantTwoXP.CompareTo(entrantOneXP);

                        if (xpComp == 0)
                        {
                            bool entrant1PersonaIsNPC = entrant1Persona.IsNPC;
                            bool entrant2PersonaIsNPC = entrant2Persona.IsNPC;

                            // The same final tie-break as in Ranked lobbies: a human comes before
                            // an NPC.
                            return entrant1PersonaIsNPC.CompareTo(entrant2PersonaIsNPC);
                        }
                        return xpComp;
                    }
                    return levelComp;
                }
            }
            return result;
        }

        /// <summary>
        /// Drops the appear sound reference so a shut-down helper no longer holds an event that
        /// could be played.
        /// </summary>
        public override void _Shutdown()
        {
            base._Shutdown();
            m_playersAppearSoundEvent = null;
        }

        /// <summary>
        /// Designer-assigned sound descriptions for the local appear sound, one per supported
        /// player count; SetGameModeScreen reads the one matching the entrant count.
        /// </summary>
        [System.Serializable]
        private class AudioProperties
        {
            [SerializeField]
            private SoundEventDescription m_twoPlayerAppearEvent;
            [SerializeField]
            private SoundEventDescription m_threePlayerAppearEvent;
            [SerializeField]
            private SoundEventDescription m_fourPlayerAppearEvent;

            public SoundEventDescription TwoPlayerAppearEvent { get { return m_twoPlayerAppearEvent; } }
            public SoundEventDescription ThreePlayerAppearEvent { get { return m_threePlayerAppearEvent; } }
            public SoundEventDescription FourPlayerAppearEvent { get { return m_fourPlayerAppearEvent; } }
        }

        /// <summary>
        /// Debug mode shows every time or score text in Race and Elimination without writing any
        /// text, so they keep whatever text the prefab or an earlier populate left.
        /// </summary>
        void DebugPopulateTimeScore(UITextArray timeScoreText)
        {
            switch (GameModeID)
            {
                case EGameMode.Race:
                {
                    int length = timeScoreText.Length;
                    for (int index = 0; index < length; ++index)
                    {
                        timeScoreText[index]._SetActive(true);
                    }
                }
                break;

                case EGameMode.Elimination:
                {
                    int length = timeScoreText.Length;
                    for (int index = 0; index < length; ++index)
                    {
                        timeScoreText[index]._SetActive(true);
                    }
                }
                break;         
            }
        }       

        /// <summary>
        /// Fills every position slot with an ordinal and sprite and has no tie handling. Assumes
        /// tabs has at least as many entries as posTexts.
        /// </summary>
        void DebugPopulatePositions(UITextArray posTexts, UiImageArray tabs, UITextArray scores)
        {
            Sprite sprite = m_spriteBlue;

            int entrantCount = posTexts.Length;
            for (int index = 0; index < entrantCount; ++index)
            {
                StringBuilder posText = new StringBuilder();
                posText.Append((index + 1).ToString());
                switch (index + 1)
                {
                    case 1: posText.Append(Localisation.GetTranslation("lng_hud_pos1_suffix")); sprite = m_spriteGold; break;
                    case 2: posText.Append(Localisation.GetTranslation("lng_hud_pos2_suffix")); sprite = m_spriteSilver; break;
                    case 3: posText.Append(Localisation.GetTranslation("lng_hud_pos3_suffix")); sprite = m_spriteBronze; break;
                    // Every place from 4 onward uses the fourth suffix and the blue sprite.
                    default: posText.Append(Localisation.GetTranslation("lng_hud_pos4_suffix")); sprite = m_spriteBlue; break;
                }
                tabs[index].sprite = sprite;
                posTexts[index].text = posText.ToString();                            
            }
        }       

        /// <summary>
        /// Writes debug ordinal texts for every slot, with the same suffix rule as
        /// DebugPopulatePositions but no sprites.
        /// </summary>
        void DebugPopulateLocalPositions(UITextArray posTexts, UITextArray scores)
        {
            int entrantCount = posTexts.Length;
            for (int index = 0; index < entrantCount; ++index)
            {
                StringBuilder posText = new StringBuilder();
                posText.Append((index + 1).ToString());
                switch (index + 1)
                {
                    case 1: posText.Append(Localisation.GetTranslation("lng_hud_pos1_suffix")); break;
                    case 2: posText.Append(Localisation.GetTranslation("lng_hud_pos2_suffix")); break;
                    case 3: posText.Append(Localisation.GetTranslation("lng_hud_pos3_suffix")); break;
                    default: posText.Append(Localisation.GetTranslation("lng_hud_pos4_suffix")); break;
                }
                posTexts[index].text = posText.ToString();
            }
        }

        /// <summary>
        /// Binds the lead persona to every avatar slot with the debug flag set. Assumes
        /// PlayerInfos, PlayerLevels and PlayerDivisions each have at least as many entries as
        /// PlayerAvatars, because they are indexed with the avatar index without bounds checks.
        /// </summary>
        void DebugPopulateTable(TableOfPlayersResults pDataset)
        {
            int avatarCount = pDataset.PlayerAvatars.Length;
            for (int index = 0; index < avatarCount; ++index)
            {
                pDataset.PlayerAvatars[index].SetPlatformId(LeadPersona.PlatformID);
                pDataset.PlayerAvatars[index]._SetActive(true);
                pDataset.PlayerAvatars[index].SetDebug(true);
                pDataset.PlayerInfos[index].SetPlatformId(LeadPersona.PlatformID);
                pDataset.PlayerInfos[index]._SetActive(true);
                pDataset.PlayerInfos[index].SetDebug(true);

                // Null level and division slots are skipped, but the arrays themselves are assumed
                // to exist.
                if (pDataset.PlayerLevels[index] != null)
                {
                    pDataset.PlayerLevels[index].SetPlatformId(LeadPersona.PlatformID);
                    pDataset.PlayerLevels[index].SetDebug(true);
                }
                if (pDataset.PlayerDivisions[index] != null)
                {
                    pDataset.PlayerDivisions[index].SetPlatformId(LeadPersona.PlatformID);
                    pDataset.PlayerDivisions[index].SetDebug(true);
                }
            }
        }
    }
}
