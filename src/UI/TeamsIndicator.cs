/*
 * Keeps two UI lists, one per team, in step with the game lobby. Initialise gives each list a
 * content provider holding one TeamListEntryDescription per configured entry. GameUpdate then
 * walks the lobby members, puts each member in the next free slot of their chosen team and clears
 * the slots left over. ProcessPersona writes a slot only when its persona changed, then asks the
 * provider to refresh that index. GameUpdate does nothing until both providers exist, and Shutdown
 * drops the providers and detaches them from the lists.
 */
using UnityEngine;
using Engine.UI;
using Player;
using Gameplay;

namespace UI
{
    public class TeamsIndicator : UiControl
    {

        [ShowInUiEditor]
        public UiListDescription m_teamA;
        [ShowInUiEditor]
        public UiListDescription m_teamB;


        /// <summary>
        /// Null until Initialise finds a list instance for that team, and null again after
        /// Shutdown.
        /// </summary>
        protected StandardListContentProvider m_teamAProvider;
        protected StandardListContentProvider m_teamBProvider;


        public override void Awake()
        {
            base.Awake();
        }

        public void GameUpdate()
        {
            if (m_teamAProvider != null && m_teamBProvider != null)
            {
                // Next free slot per team, so slots fill in lobby order.
                int teamAIndex = 0;
                int teamBIndex = 0;

                // Loop through the players in the lobby, update the members of each team
                GameLobbyGroup lobbyGroup = PersonaManager.Instance().GameLobby;
                int numMembers = lobbyGroup.MemberCount;
                for (int lobbyIndex = 0; lobbyIndex < numMembers; ++lobbyIndex)
                {
                    Persona persona = lobbyGroup.GetMemberByArrayIndex(lobbyIndex);
                    TeamManager.TeamID teamID = persona.GetDAO<DAOLobby>().TeamChoice; // We want the team, not the boat type!

                    // Members whose team choice is neither TeamA nor TeamB get no slot. For
                    // example, lobby order A, B, A with three slots per team puts the A members in
                    // A slots 0 and 1 and the B member in B slot 0.
                    switch(teamID)
                    {
                        case TeamManager.TeamID.TeamA:
                            ProcessPersona(teamAIndex, m_teamAProvider, persona);
                            ++teamAIndex;
                            break;

                        case TeamManager.TeamID.TeamB:
                            ProcessPersona(teamBIndex, m_teamBProvider, persona);
                            ++teamBIndex;
                            break;
                    }
                }

                {
                    // Set all slots with missing personas to blank
                    int teamAEntryCount = m_teamAProvider.GetEntryCount();
                    // Continuing the example, A slot 2 and B slots 1 and 2 are set to null, which
                    // blanks members who left since the last call.
                    for (int i = teamAIndex; i < teamAEntryCount; ++i)
                    {
                        ProcessPersona(i, m_teamAProvider, null);
                    }
                }

                {
                    // Set all slots with missing personas to blank
                    int teamBEntryCount = m_teamBProvider.GetEntryCount();
                    for (int j = teamBIndex; j < teamBEntryCount; ++j)
                    {
                        ProcessPersona(j, m_teamBProvider, null);
                    }
                }
            }
        }


        public void Initialise()
        {
            // Create content providers for our lists

            UiList teamAList = m_teamA.GetListInstance();

            if (teamAList != null)
            {
                m_teamAProvider = new StandardListContentProvider();

                // The slot count comes from the list description's configured entries, and every
                // slot starts with no persona.
                for (int i = 0, count = m_teamA.ListEntries.Length; i < count; ++i)
                    m_teamAProvider.Add(new TeamListEntryDescription(i, null, TeamManager.TeamID.TeamA));

                teamAList.SetContentProvider(m_teamAProvider);
            }


            UiList teamBList = m_teamB.GetListInstance();

            if (teamBList != null)
            {
                m_teamBProvider = new StandardListContentProvider();

                for (int i = 0, count = m_teamB.ListEntries.Length; i < count; ++i)
                    m_teamBProvider.Add(new TeamListEntryDescription(i, null, TeamManager.TeamID.TeamB));

                teamBList.SetContentProvider(m_teamBProvider);
            }
        }


        public void Shutdown()
        {
            // After this, GameUpdate returns early until Initialise runs again.
            if (m_teamAProvider != null)
            {
                m_teamAProvider = null;
            }


            UiList teamAList = m_teamA.GetListInstance();
            if (teamAList != null)
            {
                teamAList.SetContentProvider(null);
            }


            if (m_teamBProvider != null)
            {
                m_teamBProvider = null;
            }


            UiList teamBList = m_teamB.GetListInstance();
            if (teamBList != null)
            {
                teamBList.SetContentProvider(null);
            }
        }


        protected void ProcessPersona(int listIndex, StandardListContentProvider provider, Persona persona)
        {
            // A null entry, or one of another type, is left untouched.
            ListEntryDescription entry = provider.GetEntry(listIndex);

            if (entry != null && entry is TeamListEntryDescription)
            {
                TeamListEntryDescription castEntry = (entry as TeamListEntryDescription);

                // Comparing first avoids calling UpdateAt on every call for slots whose persona
                // has not changed.
                if (castEntry.Persona != persona)
                {
                    castEntry.Persona = persona;
                    provider.UpdateAt(listIndex);
                }
            }
        }
    }
}
