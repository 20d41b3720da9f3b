/*
 * Steers the objective indicator between the friendly and enemy flags in capture the flag. Flag
 * indicators are sorted into friendly and enemy by comparing each flag's team with the team of the
 * local lead entrant cached at construction. Update re-decides the target only on frames where
 * either flag's state changed. It then sends either a target object or a fixed position to the
 * health indicator itself instead of calling base.Update.
 */
using Gameplay;
using GameDesign;
using UnityEngine;

namespace UI
{
	internal class ObjectiveIndicatorLogicCaptureTheFlag : ObjectiveIndicatorLogic
	{
		// Changing flag state produces a corresponding indicator change
		private enum EState
		{
			eInactive,
			eShowingFriendlyFlag,
			eShowingEnemyFlag
		}
		
		public ObjectiveIndicatorLogicCaptureTheFlag()
		{
			// Read once here, and when it is null, Register treats TeamB as the local team.
			m_cachedLocalLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
		}

		public override void RegisterGDOsdComponent(GDOsdComponent osdComponent)
		{
			base.RegisterGDOsdComponent(osdComponent);
			GDObjectiveIndicatorStandardObject indicatorObject = osdComponent as GDObjectiveIndicatorStandardObject;
			if(indicatorObject)
			{
				GDContraptionObjectiveFlag flagObject = osdComponent.Object as GDContraptionObjectiveFlag;
				if(flagObject != null)
				{
					TeamManager.TeamID localLeadEntrantTeamId = m_cachedLocalLeadEntrant != null ? m_cachedLocalLeadEntrant.Team.ID : TeamManager.TeamID.TeamB;
					if(flagObject.TeamId == localLeadEntrantTeamId)
					{
						m_friendlyFlag = indicatorObject;
						// The contraptions are cached from the indicators so Update can poll their
						// states directly.
						m_cachedFriendlyFlagContraption = m_friendlyFlag.Object as GDContraptionObjectiveFlag;
					}
					else
					{
						m_enemyFlag = indicatorObject;
						m_cachedEnemyFlagContraption = m_enemyFlag.Object as GDContraptionObjectiveFlag;
					}
				}
			}
		}
		
		public override void UnregisterGDOsdComponent(GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);
			if(component != null)
			{
				if(m_friendlyFlag == component.Object)
				{
					m_friendlyFlag = null;
				}
				else if(m_enemyFlag == component.Object)
				{
					m_enemyFlag = null;
				}
			}
		}

		public override void Update()
		{
			// Both are reset on every call, so on frames with no flag state change nothing is sent
			// to the health indicator.
			m_currentTarget = null;
			m_useTargetPosition = false;

			if(m_cachedFriendlyFlagContraption != null && m_cachedEnemyFlagContraption != null)
			{
				// Cached states start at the enum default, so the first decision waits until a
				// flag's state differs from it.
				if(m_cachedFriendlyFlagState != m_cachedFriendlyFlagContraption.CurrentState || m_cachedEnemyFlagState != m_cachedEnemyFlagContraption.CurrentState)
				{
					m_cachedFriendlyFlagState = m_cachedFriendlyFlagContraption.CurrentState;
					m_cachedEnemyFlagState = m_cachedEnemyFlagContraption.CurrentState;
					
					GDObjectiveIndicatorStandardObject activeComponent = null;
					GDEntrantObject enemyFlagCourier = m_cachedEnemyFlagContraption.Courrier;
					// Points home when the friendly flag is away from base or the local player
					// carries the enemy flag. For example, friendly eInBase with the enemy flag
					// carried by a teammate falls to the else branch and points at the enemy flag
					// in enemy colour. A friendly flag in eAbandoned points at the friendly flag
					// in friendly colour.
					if((m_cachedFriendlyFlagState != GDContraptionObjectiveObject.EState.eInBase) ||
						(m_cachedEnemyFlagState == GDContraptionObjectiveObject.EState.eInTransit && enemyFlagCourier == m_cachedLocalLeadEntrant)
					   )
					{
						//either your team's flag missing or 
						//you are the ones with enemy flag (should point to your team's flag)
						if(m_cachedEnemyFlagState == GDContraptionObjectiveObject.EState.eInTransit && enemyFlagCourier == m_cachedLocalLeadEntrant)
						{
							// The local player carries the enemy flag, so point at the friendly flag's base position
							m_useTargetPosition = true;
							m_currentTargetPosition = m_friendlyFlag.BasePosition; 
						}
						activeComponent = m_friendlyFlag;
						SetObjectiveTeamAffiliation(m_friendlyTeamId);
					}
					else
					{
						activeComponent = m_enemyFlag;
						SetObjectiveTeamAffiliation(m_enemyTeamId);
					}
					
					// The target is the indicator component's own GameObject, skipped when a
					// position is used so that the position branch below is taken.
					if(activeComponent != null && m_useTargetPosition == false)
					{
						m_currentTarget = activeComponent.gameObject;
					}
				}
			}
			
			if(m_leadEntrantHealthComponent != null)
			{
				if(m_currentTarget != null)
				{
					m_leadEntrantHealthComponent.SetTargetObjective(m_currentTarget, m_objectiveTeamId);
				}
				else if(m_useTargetPosition == true)
				{
					m_leadEntrantHealthComponent.SetTargetPosition(m_currentTargetPosition, m_objectiveTeamId);
				}
			}
		}

		protected GDObjectiveIndicatorStandardObject m_friendlyFlag;
		protected GDObjectiveIndicatorStandardObject m_enemyFlag;
		protected GDContraptionObjectiveFlag m_cachedFriendlyFlagContraption;
		protected GDContraptionObjectiveFlag m_cachedEnemyFlagContraption;

		protected GDContraptionObjectiveObject.EState m_cachedFriendlyFlagState;
		protected GDContraptionObjectiveObject.EState m_cachedEnemyFlagState;

		protected bool m_useTargetPosition = false;
		protected Vector3 m_currentTargetPosition = new Vector3();
		
		private GameDesign.GDEntrantObject m_cachedLocalLeadEntrant;
	}
}
