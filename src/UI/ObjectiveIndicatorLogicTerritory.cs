/*
 * Points the objective indicator at the first territory that is not idle and colours it by the
 * team its scoring state names. Registration collects each territory reached through a simple
 * objective indicator into a list in registration order, and unregistration removes it again.
 * Update scans that list on each call, tracks the scoring state of the chosen territory and then
 * lets the base push target and colour.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using GameDesign;
using UnityEngine;

namespace UI
{
	internal class ObjectiveIndicatorLogicTerritory : ObjectiveIndicatorLogic
	{
		protected enum EState
		{
			eInactive,
			eShowingTerritory
		}
		
		public ObjectiveIndicatorLogicTerritory()
		{
			m_cachedActiveTerritory = null;
		}

		public override void RegisterGDOsdComponent(GDOsdComponent osdComponent)
		{
			base.RegisterGDOsdComponent(osdComponent);
			
			if(osdComponent != null && osdComponent is GDObjectiveIndicatorSimple)
			{
				GDContraptionTerritory objectTerritory = osdComponent.Object as GDContraptionTerritory;
				// There is no duplicate check, so a territory registered twice appears twice and
				// needs two unregistrations to leave the list.
				if(objectTerritory != null)
				{
					// This is a simple objective indicator component attached to a territory object, we want this
					m_territoryContraptions.Add(objectTerritory);
				}
			}
		}
		
		public override void UnregisterGDOsdComponent(GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);
			if(component != null && component is GDObjectiveIndicatorSimple)
			{
				GDContraptionTerritory componentTerritory = component.Object as GDContraptionTerritory;
				if(componentTerritory != null)
				{
					// Only the first matching entry is removed, and if none matches the loop ends
					// with index equal to count and nothing is removed.
					int index = 0;
					int count = m_territoryContraptions.Count;
					for(; index < count; ++index)
					{
						if(m_territoryContraptions[index] == componentTerritory)
						{
							break;
						}
					}
					if(index < count)
					{
						m_territoryContraptions.RemoveAt(index);
					}
				}
			}
		}
		
		public override void Update()
		{
			if(m_territoryContraptions != null)
			{
				// Firstly determine the current active territory
				bool targetChanged = false;
				int territoryCount = m_territoryContraptions.Count;
				// List order decides priority: with X idle, Y contested and Z contested, Y wins
				// and Z is ignored.
				for(int index = 0; index < territoryCount; ++index)
				{
					GDContraptionTerritory territoryObject = m_territoryContraptions[index];
					if(territoryObject.CurrentState != GDContraptionTerritory.EState.eIdle)
					{
						// An active territory node, this overrides
						targetChanged = true;
						// The target is reassigned only when the active territory differs from the
						// cached one.
						if(territoryObject != m_cachedActiveTerritory)
						{
							m_cachedActiveTerritory = territoryObject;
							m_currentTarget = territoryObject.gameObject;
						}
						break;
					}
				}
				// Having no active territory clears both the target and the cached territory, but
				// the colour keeps its last value.
				if(targetChanged == false)
				{
					m_cachedActiveTerritory = null;
					m_currentTarget = null;
				}
				
				// Process any evolution of the point territory scoring state
				if(m_cachedActiveTerritory != null)
				{
					GDContraptionTerritory.EScoringState pointsState = m_cachedActiveTerritory.ScoringState;
					// The colour changes only on a scoring state change, so a newly active
					// territory with the same scoring state as the previous one keeps the current
					// colour.
					if(pointsState != m_cachedScoringState)
					{
						m_cachedScoringState = pointsState;
						switch(pointsState)
						{
							case GDContraptionTerritory.EScoringState.eTeamA:
								TeamManager.TeamID teamA = TeamManager.TeamID.TeamA;
								SetObjectiveTeamAffiliation(teamA);
								break;
								
							case GDContraptionTerritory.EScoringState.eTeamB:
								TeamManager.TeamID teamB = TeamManager.TeamID.TeamB;
								SetObjectiveTeamAffiliation(teamB);
								break;
								
							// Any scoring state other than eTeamA or eTeamB gives the neutral
							// colour.
							default:
								SetObjectiveTeamAffiliation();
								break;
						}
					}
				}
			}
			
			base.Update();
		}

		protected List<GDContraptionTerritory> m_territoryContraptions = new List<GDContraptionTerritory>();
		protected GDContraptionTerritory m_cachedActiveTerritory;
		private GDContraptionTerritory.EScoringState m_cachedScoringState;
	}
}
