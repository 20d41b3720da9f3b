/*
 * Shows kill scores for game modes other than bomb delivery, capture the flag and territory, and
 * deactivates itself in those three. With teams enabled and a positive points limit it shows the
 * team panel, with each team's name and its score out of the limit. Without teams it shows the
 * solo panel with the text "N/A". Two StringBuilders created in Awake are cleared and reused on
 * each update.
 */
using UnityEngine;
using System.Text;
using Gameplay;
using GameDesign;
using Engine;
using Engine.UI;

namespace UI
{
    public class KillsIndicator : UiControl
    {
        /// <summary>
        /// Initial capacity of each builder; longer text still fits because the builder grows.
        /// </summary>
        private const int c_textCapacity = 32;

        [ShowInUiEditor]
        public GameObject m_soloComponent;
        [ShowInUiEditor]
        public UiText m_soloKillsText;

        [ShowInUiEditor]
        public GameObject m_teamComponent;
        [ShowInUiEditor]
        public UiText m_friendlyTeamKillsText;
        [ShowInUiEditor]
        public UiText m_enemyTeamKillsText;

        private StringBuilder m_stringBuilderFriendly;
        private StringBuilder m_stringBuilderEnemy;

        public override void Awake()
        {
            base.Awake();

            m_stringBuilderFriendly = new StringBuilder(c_textCapacity);
            m_stringBuilderEnemy = new StringBuilder(c_textCapacity);
        }

        public override void _Update()
        {
            base._Update();

            EGameMode mode = LevelLoadingContext.Instance().GameMode;
            if(mode != EGameMode.BombDelivery && mode != EGameMode.CaptureTheFlag && mode != EGameMode.Territory)
            {
                bool teamsEnabled = LevelLoadingContext.Instance().TeamsEnabled;
                int pointsLimit = LevelLoadingContext.Instance().PointsLimit;

                // Teams enabled with a points limit of zero or less matches neither branch, so
                // both panels keep whatever state they had.
                if (teamsEnabled && m_teamComponent != null && pointsLimit > 0)
                {
                    if(!m_teamComponent.activeSelf)
                    {
                        m_teamComponent.SetActive(true);
                    }

                    if (m_soloComponent != null && m_soloComponent.activeSelf)
                    {
                        m_soloComponent.SetActive(false);
                    }

                    // Setting Length to zero clears the builders without allocating new ones,
                    // which is why they are held in fields.
                    m_stringBuilderFriendly.Length = 0;
                    m_stringBuilderEnemy.Length = 0;

                    
                    LevelFlow flow = LevelFlow.Instance();
                    Team enemyTeam = null;
                    Team friendlyTeam = null;

                    GDEntrantObject localLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
                    // With no local lead entrant, TeamA goes into friendlyTeam and TeamB into
                    // enemyTeam.
                    if (localLeadEntrant == null || localLeadEntrant.Team.ID == TeamManager.TeamID.TeamB)
                    {
                        friendlyTeam = TeamManager.Instance().GetTeam(TeamManager.TeamID.TeamA);
                        enemyTeam = TeamManager.Instance().GetTeam(TeamManager.TeamID.TeamB);
                    }
                    else
                    {
                        friendlyTeam = TeamManager.Instance().GetTeam(TeamManager.TeamID.TeamB);
                        enemyTeam = TeamManager.Instance().GetTeam(TeamManager.TeamID.TeamA);
                    }

                    // The two teams are crossed above (enemyTeam is the lead's own), and so are
                    // the builders, so each text field shows its own team.
                    m_stringBuilderFriendly.AppendFormat("Friendly Team ({0}): ", enemyTeam.GetName());
                    m_stringBuilderEnemy.AppendFormat("Enemy Team ({0}): ", friendlyTeam.GetName());

                    // Appends score over limit: a score of 7 with a limit of 20 gives "7/20", so
                    // the friendly text reads "Friendly Team (name): 7/20".
                    m_stringBuilderFriendly.AppendFormatNoAlloc("{0}/{1}", flow.GetTeamScore(enemyTeam.ID), pointsLimit);
                    m_stringBuilderEnemy.AppendFormatNoAlloc("{0}/{1}", flow.GetTeamScore(friendlyTeam.ID), pointsLimit);

                    m_friendlyTeamKillsText.text = m_stringBuilderFriendly.ToString();
                    m_enemyTeamKillsText.text = m_stringBuilderEnemy.ToString();
                }
                else if (!teamsEnabled && m_soloComponent)
                {
                    if(m_teamComponent != null && m_teamComponent.activeSelf)
                    {
                        m_teamComponent.SetActive(false);
                    }

                    if (!m_soloComponent.activeSelf)
                    {
                        m_soloComponent.SetActive(true);
                    }

                    m_soloKillsText.text = "N/A";
                }
            }
            else
            {
                // Any of the three excluded modes hides this control.
                _SetActive(false);
            }
        }
    }
}
