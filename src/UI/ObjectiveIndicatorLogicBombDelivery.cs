/*
 * Points the lead entrant's objective indicator either at the bomb or at the enemy drop zone in
 * bomb delivery, depending on the bomb's state and who carries it. Registration captures one bomb
 * with its indicator and the drop zone not owned by the friendly team, caching their GameObjects.
 * Update re-evaluates the target only when the bomb's state changes, then lets the base push
 * target and colour.
 */
using System;
using Gameplay;
using GameDesign;
using UnityEngine;

namespace UI
{
	internal class ObjectiveIndicatorLogicBombDelivery : ObjectiveIndicatorLogic
	{
		protected enum EState
		{
			eInactive,
			eShowingBomb,
			eShowingScoreZone,
			eUninitialised
		}
		
		public ObjectiveIndicatorLogicBombDelivery()
		{
		}
		
		public GameDesign.GDContraptionObjectiveBomb BombContraption
		{
			get{ return m_bombContraption;}
			set{ m_bombContraption = value;}
		}
		
		public override void RegisterGDOsdComponent(GDOsdComponent osdComponent)
		{
			base.RegisterGDOsdComponent(osdComponent);
			
			GDObject obj = osdComponent.Object;
			// Both the indicator type and the object type must match, and a later matching bomb or
			// drop zone overwrites the earlier one.
			if(osdComponent is GDObjectiveIndicatorStandardObject && obj is GDContraptionObjectiveBomb)
			{
				m_bombContraption = obj as GDContraptionObjectiveBomb;
				m_cachedBombObject = m_bombContraption.GameObject;
				m_bombIndicatorComponent = osdComponent as GDObjectiveIndicatorStandardObject;
			}
			else if(osdComponent is GDObjectiveIndicatorSimple && obj is GDContraptionDropZone)
			{
				GDContraptionDropZone dropZone = obj as GDContraptionDropZone;
				// Compared against m_friendlyTeamId as it stands at registration time, so the
				// result depends on whether Initialise has already run.
				if(dropZone.TeamId != m_friendlyTeamId)
				{
					// This is the drop zone we need to know about
					m_targetDropZone = dropZone;
					m_cachedDropZoneObject = m_targetDropZone.GameObject;
					m_dropZoneIndicatorComponent = osdComponent as GDObjectiveIndicatorSimple;
				}
			}
		}
		
		public override void UnregisterGDOsdComponent(GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);
			if(component != null)
			{
				GDObject obj = component.Object;
				if(component == m_bombIndicatorComponent)
				{
					m_bombIndicatorComponent = null;
					// The contraption is cleared only when it is the object of the removed
					// indicator.
					if(m_bombContraption == obj)
					{
						// Same contraption, remove it
						m_bombContraption = null;
					}
				}
				else if(component == m_dropZoneIndicatorComponent)
				{
					m_dropZoneIndicatorComponent = null;
					if(obj == m_targetDropZone)
					{
						m_targetDropZone = null;
					}
				}
			}
		}
		
		public override void Update()
		{
			EState state = EState.eInactive;
			
			// Update the components...
			if(m_bombContraption != null && m_dropZoneIndicatorComponent != null)
			{
				// Needs both a bomb and a drop zone indicator; without them the previous target
				// stays and base.Update keeps sending it.
				GDContraptionObjectiveObject.EState bombContraptionState = m_bombContraption.CurrentState;
				// Skipping eRespawning keeps the pre-respawn state cached, so eInBase to
				// eRespawning to eInBase causes no change. m_currentTarget is only rewritten
				// inside this block, so it persists between state changes.
				if(bombContraptionState != GDContraptionObjectiveObject.EState.eRespawning && bombContraptionState != m_cachedBombState)
				{
					m_cachedBombState = bombContraptionState;
					switch(m_bombContraption.CurrentState)
					{
						case GDContraptionObjectiveObject.EState.eInTransit:
							// A local carrier is sent to the enemy drop zone in enemy colour.
							// Anyone else carrying shows the bomb, in enemy colour only when the
							// courier's team is known and not friendly, otherwise in friendly
							// colour, including a courier with no team.
							if(m_bombContraption.Courrier == EntrantSystem.Instance().LocalLeadEntrant)
							{
								state = EState.eShowingScoreZone;
								SetObjectiveTeamAffiliation(m_enemyTeamId);
							}
							else
							{
								state = EState.eShowingBomb;
								if(m_bombContraption.Courrier != null && m_bombContraption.Courrier.Team != null && m_bombContraption.Courrier.Team.ID != m_friendlyTeamId)
								{
									SetObjectiveTeamAffiliation(m_enemyTeamId);
								}
								else
								{
									SetObjectiveTeamAffiliation(m_friendlyTeamId);
								}
							}
							break;
							
						case GDContraptionObjectiveObject.EState.eInBase:
						case GDContraptionObjectiveObject.EState.eAbandoned:
							state = EState.eShowingBomb;
							// A bomb lying in base or abandoned has no owner, so it is shown in
							// neutral colour.
							SetObjectiveTeamAffiliation();
							break;
					}
					
					// Any bomb state not handled above leaves state at eInactive and clears the
					// target.
					switch(state)
					{
						case EState.eInactive:
							m_currentTarget = null;
							break;
							
						case EState.eShowingBomb:
							m_currentTarget = m_cachedBombObject;
							break;
							
						case EState.eShowingScoreZone:
							m_currentTarget = m_cachedDropZoneObject;
							break;
					}
				}
			}
			base.Update();
		}
		
		protected EState m_cachedState = EState.eUninitialised;
		/// <summary>
		/// Starts at the enum default, so Update only acts once the bomb reports a different state.
		/// </summary>
		protected GameDesign.GDContraptionObjectiveObject.EState m_cachedBombState;
		protected GDObjectiveIndicatorStandardObject m_bombIndicatorComponent;
		protected GDObjectiveIndicatorSimple m_dropZoneIndicatorComponent;
		protected GDContraptionObjectiveBomb m_bombContraption;
		protected GDContraptionDropZone m_targetDropZone;
		
		protected GameObject m_cachedBombObject;
		protected GameObject m_cachedDropZoneObject;
	}
}
