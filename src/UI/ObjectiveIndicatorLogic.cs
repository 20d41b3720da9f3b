/*
 * Picks the game-mode-specific logic that tells the local lead entrant's health indicator which
 * objective to point at and in which team colour. GetObjectiveLogic builds one subclass for the
 * current game mode. OSD components are then fed in through RegisterGDOsdComponent and
 * UnregisterGDOsdComponent, and Initialise reads the local team. On each Update the subclass sets
 * m_currentTarget and m_objectiveTeamId, and the health indicator then receives both.
 */
using Gameplay;
using GameDesign;
using UnityEngine;

namespace UI
{
	public abstract class ObjectiveIndicatorLogic
	{
		public ObjectiveIndicatorLogic()
		{
			
		}
		
		/// <summary>
		/// Returns null for any game mode without a case below, so callers get no objective logic
		/// outside these four modes.
		/// </summary>
		public static ObjectiveIndicatorLogic GetObjectiveLogic()
		{
			ObjectiveIndicatorLogic objectiveLogic = null;
			
			EGameMode gameMode = LevelLoadingContext.Instance().GameMode;
			switch(gameMode)
			{
				case EGameMode.BombDelivery:
					objectiveLogic = new ObjectiveIndicatorLogicBombDelivery();
					break;
					
				case EGameMode.Territory:
					objectiveLogic = new ObjectiveIndicatorLogicTerritory();
					break;
					
				case EGameMode.CaptureTheFlag:
					objectiveLogic = new ObjectiveIndicatorLogicCaptureTheFlag();
					break;
					
				case EGameMode.TutorialBattle:
					objectiveLogic = new ObjectiveIndicatorLogicTutorialBattle();
					break;
			}
			return objectiveLogic;
		}
		
		public virtual void RegisterGDOsdComponent(GDOsdComponent osdComponent)
		{
			GDOsdWorldComponentHealthIndicator healthComponent = osdComponent as GDOsdWorldComponentHealthIndicator;
			// Only a health indicator that asks to show the objective is kept, and a later
			// qualifying one replaces the earlier.
			if(healthComponent != null && healthComponent.ShouldShowObjectiveIndicator() == true)
			{
				m_leadEntrantHealthComponent = healthComponent;
			}
		}
		
		public virtual void UnregisterGDOsdComponent(GDOsdComponent osdComponent)
		{
			if(osdComponent == m_leadEntrantHealthComponent)
			{
				m_leadEntrantHealthComponent = null;
			}
		}

		public virtual void Initialise()
		{
			m_currentTarget = null;
			m_objectiveTeamId = GDContraptionObjectiveObject.ETeamAffiliation.eNone;

			m_friendlyTeamId = TeamManager.Instance().GetLocalTeamId();
			// The enemy team is chosen only when it equals the local team, and any local team
			// other than TeamA gets TeamA as enemy. For example, local TeamB with enemy still
			// TeamB yields TeamA; otherwise the enemy keeps its previous value.
			if(m_enemyTeamId == m_friendlyTeamId)
			{
				m_enemyTeamId = m_friendlyTeamId == TeamManager.TeamID.TeamA ? TeamManager.TeamID.TeamB : TeamManager.TeamID.TeamA;
			}
		}
		
		public virtual void Shutdown()
		{
			m_objectiveTeamId = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
			m_currentTarget = null;
		}
		
		/// <summary>
		/// Sends target and colour on every call, even when unchanged, so subclasses that call this
		/// last get their latest choice shown.
		/// </summary>
		public virtual void Update()
		{
			if(m_leadEntrantHealthComponent != null)
			{
				m_leadEntrantHealthComponent.SetTargetObjective(m_currentTarget, m_objectiveTeamId);
			}
		}

		/// <summary>
		/// Resets the colour to neutral eNone, for an objective no team owns.
		/// </summary>
		protected void SetObjectiveTeamAffiliation()
		{
			m_objectiveTeamId = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
		}

		/// <summary>
		/// Colour goes by absolute team, not by the local team: TeamA always maps to eTeamA and
		/// any other team to eTeamB.
		/// </summary>
		protected void SetObjectiveTeamAffiliation(TeamManager.TeamID teamId)
		{
			m_objectiveTeamId = teamId == TeamManager.TeamID.TeamA ? GDContraptionObjectiveObject.ETeamAffiliation.eTeamA : GDContraptionObjectiveObject.ETeamAffiliation.eTeamB;
		}
		
		protected GDOsdWorldComponentHealthIndicator m_leadEntrantHealthComponent;
		
		protected GameObject					m_currentTarget;
		protected Vector3						m_customOffset = Vector3.zero;
		protected GDContraptionObjectiveObject.ETeamAffiliation	m_objectiveTeamId = GDContraptionObjectiveObject.ETeamAffiliation.eNone;
		/// <summary>
		/// Anything that reads this before Initialise sees TeamB.
		/// </summary>
		protected TeamManager.TeamID			m_friendlyTeamId = TeamManager.TeamID.TeamB;
		protected TeamManager.TeamID			m_enemyTeamId;
	}
}
