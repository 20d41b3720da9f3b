/*
 * Groups entrants into teams and decides whether each team is friendly or enemy relative to the
 * local lead entrant's team. TeamManager builds one Team per TeamID value and registers itself as
 * the static instance, which Team uses to fetch colours. A Team's name and colour are recomputed
 * on each call from EntrantSystem's current local lead, so they follow that entrant switching
 * teams. Colours are read on each call from GameUiModule's UI properties. ClearTeams empties every
 * team's entrant list but keeps the Team objects, so references held elsewhere stay valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using GameDesign;
using UI;

namespace Gameplay
{
    public class Team
    {
        /// <summary>
        /// The list is created before Reset runs, because Reset clears through the Entrants
        /// property and needs a list to be present.
        /// </summary>
        public Team(TeamManager.TeamID teamID)
        {
            m_teamID = teamID;

            m_entrants = new List<GDEntrantObject>();
            Reset();
        }

        public void Reset()
        {
            Entrants.Clear();
        }

        public void Add(GDEntrantObject entrant)
        {
            Entrants.Add(entrant);
        }

        public TeamManager.TeamID ID
        {
            get { return m_teamID; }
        }

        public override string ToString()
        {
            return GetName();
        }

        /// <summary>
        /// Defaults to TeamB when there is no local lead, so TeamB reads as friendly with no local
        /// player. Like IsFriendly, this null-checks localPlayer.Team.
        /// </summary>
        public string GetName()
        {
            TeamManager.TeamID localPlayerTeamId = TeamManager.TeamID.TeamB;
            GDEntrantObject localPlayer = EntrantSystem.Instance().LocalLeadEntrant;
            if (localPlayer != null && localPlayer.Team != null)
            {
                if (localPlayer.Team.ID != localPlayerTeamId)
                    localPlayerTeamId = localPlayer.Team.ID;
            }

            // Any team that is not the resolved local team gets the enemy title. For example, with
            // the local lead on TeamA, TeamA reads as friendly and TeamB as enemy.
            if (localPlayerTeamId != m_teamID)
                return Localisation.GetTranslation("lng_enemy_team_title");

            return Localisation.GetTranslation("lng_friendly_team_title");
        }

        /// <summary>
        /// Follows IsFriendly, so the TeamB default applies here too. This needs
        /// TeamManager.Instance() to be non-null, which only holds between the manager's
        /// construction and its OnDestroy.
        /// </summary>
        public Color GetColor()
        {
            if (IsFriendly())
                return TeamManager.Instance().GetFriendlyTeamColor();
            return TeamManager.Instance().GetEnemyTeamColor();
        }

        /// <summary>
        /// Same TeamB default as GetName, and it likewise tolerates a lead with no team.
        /// </summary>
        public bool IsFriendly()
        {
            TeamManager.TeamID localPlayerTeamId = TeamManager.TeamID.TeamB;
            GDEntrantObject localPlayer = EntrantSystem.Instance().LocalLeadEntrant;
            if (localPlayer && localPlayer.Team != null)
            {
                if (localPlayer.Team.ID != localPlayerTeamId)
                    localPlayerTeamId = localPlayer.Team.ID;
            }

            return localPlayerTeamId == m_teamID;
        }

        public List<GDEntrantObject> Entrants
        {
            get { return m_entrants; }
        }

        #region Class Members (Private)

        private List<GDEntrantObject> m_entrants;
        private TeamManager.TeamID m_teamID;

        #endregion
    }

    public class TeamManager : GameSubsystem
    {
        public enum TeamID
        {
            TeamA = 0,
            TeamB = 1,
        }

        public TeamManager()
        {
            // Team i is built with ID (TeamID)i. With TeamA = 0 and TeamB = 1, each team's array
            // index equals its ID, which the lookup by ID in GetTeam depends on.
            int teamNum = EnumUtils.Count<TeamManager.TeamID>();
            m_teams = new Team[teamNum];
            for (int i = 0; i < teamNum; ++i)
                m_teams[i] = new Team((TeamManager.TeamID)i);
            // The instance is published last. Instance() returns null before any TeamManager is
            // built and after OnDestroy.
            s_instance = this;
        }

        private static TeamManager s_instance = null;

        public static TeamManager Instance()
        {
            return s_instance;
        }

        public static int GetNumTeams()
        {
            return EnumUtils.Count<TeamManager.TeamID>();
        }

        public override void OnDestroy()
        {
            s_instance = null;
        }

        public Team TeamA()
        {
            return GetTeam(TeamManager.TeamID.TeamA);
        }

        public Team TeamB()
        {
            return GetTeam(TeamManager.TeamID.TeamB);
        }

        /// <summary>
        /// Resolves the local team the same way Team.GetName and Team.IsFriendly do, including the
        /// TeamB default.
        /// </summary>
        public TeamID GetLocalTeamId()
        {
            TeamManager.TeamID localPlayerTeamId = TeamManager.TeamID.TeamB;
            GDEntrantObject localPlayer = EntrantSystem.Instance().LocalLeadEntrant;
            if (localPlayer != null && localPlayer.Team != null)
            {
                if (localPlayer.Team.ID != localPlayerTeamId)
                    localPlayerTeamId = localPlayer.Team.ID;
            }
            return localPlayerTeamId;
        }

        public Color GetFriendlyTeamColor()
        {
            UiProperties uiProperties = GameUiModule.Instance().UIProperties;
            return uiProperties.ColorProperties.FriendlyTeamColor;
        }

        public Color GetEnemyTeamColor()
        {
            UiProperties uiProperties = GameUiModule.Instance().UIProperties;
            return uiProperties.ColorProperties.EnemyTeamColor;
        }

        public Color GetNeutralColor()
        {
            UiProperties uiProperties = GameUiModule.Instance().UIProperties;
            return uiProperties.ColorProperties.NeutralColor;
        }

        /// <summary>
        /// Casts the enum to an array index, relying on the constructor's index-equals-ID layout.
        /// </summary>
        public Team GetTeam(TeamID teamID)
        {
            return m_teams[(int)teamID];
        }

        /// <summary>
        /// There is no range check, so an index outside 0 to GetTeamCount() - 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Team GetTeam(int i)
        {
            return m_teams[i];
        }

        public int GetTeamCount()
        {
            return m_teams.Length;
        }

        public void ClearTeams()
        {
            int teamNum = EnumUtils.Count<TeamManager.TeamID>();
            for (int i = 0; i < teamNum; ++i)
                m_teams[i].Reset();
        }

        /// <summary>
        /// The field is static, so each new TeamManager replaces the array that every instance
        /// reads.
        /// </summary>
        private static Team[] m_teams;
    }
}
