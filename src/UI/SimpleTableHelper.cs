/*
 * Fills player tables from the current game lobby, listing members in rank order.
 * PopulateSimpleSoloGame puts every member into one table. PopulateSimpleTeamGame splits members
 * by lobby team choice and puts the local lead persona's team in the first table. Both first
 * record the lead persona and game mode on the base class, and in debug mode they fill every slot
 * with the lead persona instead. PersonaComparer ranks highest first: by season division and
 * trophies in ranked lobbies, by level and XP otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Gameplay;
using Player;

namespace UI
{
    public class SimpleTableHelper : TableHelper
    {
        /// <summary>
        /// Working lists kept as fields and cleared on each call; their contents are valid only
        /// until the next populate call.
        /// </summary>
        private List<Persona> m_standardPersonae = new List<Persona>(12);
        private List<Persona> m_teamAPersonae = new List<Persona>(6);
        private List<Persona> m_teamBPersonae = new List<Persona>(6);

        private class PersonaComparer : IComparer<Persona>
        {
            /// <summary>
            /// Returns a negative value when persona1 should be listed first. Later keys break ties
            /// only when earlier ones are equal.
            /// </summary>
            public int Compare(Persona persona1, Persona persona2)
            {
                if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Ranked)
                {
                    DAOPlayerSeason seasonData1 = persona1.GetDAO<DAOPlayerSeason>();
                    DAOPlayerSeason seasonData2 = persona2.GetDAO<DAOPlayerSeason>();

                    int division1 = seasonData1.Division;
                    int division2 = seasonData2.Division;

                    // Reversed operands give descending order: persona1 in division 5 and persona2
                    // in division 3 gives 3.CompareTo(5), which is negative, so persona1 comes
                    // first.
                    int divisionComparison = division2.CompareTo(division1);
                    if (divisionComparison == 0)
                    {
                        int trophies1 = seasonData1.Trophies;
                        int trophies2 = seasonData2.Trophies;

                        int trophiesComparison = trophies2.CompareTo(trophies1);
                        if (trophiesComparison == 0)
                        {
                            // Final tie-break: false sorts before true, so a human player is
                            // listed above an NPC with equal standing.
                            return persona1.IsNPC.CompareTo(persona2.IsNPC);
                        }
                        else
                        {
                            return trophiesComparison;
                        }
                    }
                    else
                    {
                        return divisionComparison;
                    }
                }
                else
                {
                    // Non-ranked lobbies use the same descending scheme on progression level and
                    // then XP, both cast to int.
                    DAOPlayerProgression progressionData1 = persona1.GetDAO<DAOPlayerProgression>();
                    DAOPlayerProgression progressionData2 = persona2.GetDAO<DAOPlayerProgression>();

                    int level1 = (int)progressionData1.Level;
                    int level2 = (int)progressionData2.Level;

                    int levelComparison = level2.CompareTo(level1);
                    if (levelComparison == 0)
                    {
                        int xp1 = (int)progressionData1.XP;
                        int xp2 = (int)progressionData2.XP;

                        int xpComparison = xp2.CompareTo(xp1);
                        if (xpComparison == 0)
                        {
                            return persona1.IsNPC.CompareTo(persona2.IsNPC);
                        }
                        else
                        {
                            return xpComparison;
                        }
                    }
                    else
                    {
                        return levelComparison;
                    }
                }
            }
        }

        /// <summary>
        /// The comparer has no fields, so one shared instance serves every sort.
        /// </summary>
        private static PersonaComparer s_personaComparer = new PersonaComparer();

        public void PopulateSimpleSoloGame(TableOfPlayers pTable)
        {
            PersonaManager pManager = PersonaManager.Instance();
            LeadPersona = pManager.LocalLeadPersona;
            GameModeID = LevelLoadingContext.Instance().GameMode;

             if (InDebugMode == true)
             {
                 DebugPopulateSimpleTable(pTable);
             }
             else
             {
                GameLobbyGroup gameLobby = pManager.GameLobby;
                int playerCount = gameLobby.MemberCount;

                // With an empty lobby the table is left exactly as it was, not cleared.
                if (playerCount > 0)
                {
                    m_standardPersonae.Clear();
                    for (int counter = 0; counter < playerCount; ++counter)
                    {
                        Persona curPersona = gameLobby.GetMemberByArrayIndex(counter);
                        m_standardPersonae.Add(curPersona);
                    }

                    // Sort personae into rank order
                    m_standardPersonae.Sort(s_personaComparer);

                    // The lobby's own member order is dropped; only the sorted order reaches the
                    // table.
                    PopulateSimpleTable(pTable, m_standardPersonae);
                }
            }
        }

        public void PopulateSimpleTeamGame(TableOfPlayers tADataset, TableOfPlayers tBDataset)
        {
            PersonaManager pManager = PersonaManager.Instance();
            LeadPersona = pManager.LocalLeadPersona;
            GameModeID = LevelLoadingContext.Instance().GameMode;

            if (InDebugMode == true)
            {
                DebugPopulateSimpleTable(tADataset);
                DebugPopulateSimpleTable(tBDataset);
            }
            else
            {
                GameLobbyGroup gameLobby = pManager.GameLobby;
                int playerCount = gameLobby.MemberCount;

                // Find out which team Lead Persona is on and then order each team into rank order and also figure out which table should be primary (populated by A)
                int primaryTable = 0;

                m_teamAPersonae.Clear();
                m_teamBPersonae.Clear();

                for (int counter = 0; counter < playerCount; ++counter)
                {
                    Persona curPersona = gameLobby.GetMemberByArrayIndex(counter);
                    DAOLobby DAOLobby = curPersona.GetDAO<DAOLobby>();
                    // Members without a lobby DAO, or with a team choice other than A or B, appear
                    // in neither table.
                    if (DAOLobby !=null)
                    { 
                        if (DAOLobby.TeamChoice == TeamManager.TeamID.TeamA)
                        {
                            if (curPersona == LeadPersona)
                            {
                                primaryTable = 1;
                            }

                            m_teamAPersonae.Add(curPersona);
                        }
                        else if (DAOLobby.TeamChoice == TeamManager.TeamID.TeamB)
                        {
                            if (curPersona == LeadPersona)
                            {
                                primaryTable = 2;
                            }

                            m_teamBPersonae.Add(curPersona);
                        }
                    }
                }

                m_teamAPersonae.Sort(s_personaComparer);
                m_teamBPersonae.Sort(s_personaComparer);

                // The lead's team always goes into tADataset. If primaryTable stayed 0, neither
                // table is touched.
                if (primaryTable == 1)
                {
                    PopulateSimpleTable(tADataset, m_teamAPersonae);
                    PopulateSimpleTable(tBDataset, m_teamBPersonae);
                }
                else if (primaryTable == 2)
                {
                    PopulateSimpleTable(tADataset, m_teamBPersonae);
                    PopulateSimpleTable(tBDataset, m_teamAPersonae);
                }
            }
        }

        /// <summary>
        /// Shows the entrants in list order in the first slots and hides every remaining slot.
        /// Example: 4 entrants and 6 info slots fill slots 0 to 3 and hide 4 and 5. PlayerAvatars
        /// must be at least as long as PlayerInfos, and the list must fit in it.
        /// </summary>
        private void PopulateSimpleTable(TableOfPlayers pTable, List<Persona> orderedEntrants)
        {
            int pNum = 0;

            for (int count = orderedEntrants.Count; pNum < count; ++pNum)
            {
                Persona curPersona = orderedEntrants[pNum];

                pTable.PlayerAvatars[pNum].SetPlatformId(curPersona.PlatformID);
                pTable.PlayerInfos[pNum].SetPlatformId(curPersona.PlatformID);

                pTable.PlayerAvatars[pNum]._SetActive(true);
                pTable.PlayerInfos[pNum]._SetActive(true);
            }

            // pNum carries on from the first loop, so hiding starts at the first unused slot.
            for(int totalCount = pTable.PlayerInfos.Length; pNum < totalCount; ++pNum)
            {
                pTable.PlayerAvatars[pNum]._SetActive(false);
                pTable.PlayerInfos[pNum]._SetActive(false);
            }
        }

        private void DebugPopulateSimpleTable(TableOfPlayers pTable)
        {
            // Every slot, counted by PlayerAvatars, shows the lead persona flagged as debug,
            // whatever the lobby holds.
            for (int totalCount = pTable.PlayerAvatars.Length, pNum = 0; pNum < totalCount; ++pNum)
            {
                pTable.PlayerAvatars[pNum].SetPlatformId(LeadPersona.PlatformID);
                pTable.PlayerAvatars[pNum]._SetActive(true);
                pTable.PlayerAvatars[pNum].SetDebug(true);

                pTable.PlayerInfos[pNum].SetPlatformId(LeadPersona.PlatformID);
                pTable.PlayerInfos[pNum]._SetActive(true);
                pTable.PlayerInfos[pNum].SetDebug(true);
            }
        }
    }
}
