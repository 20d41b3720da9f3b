using System;
using System.Collections.Generic;
using Gameplay;
using GameDesign;
using Tutorials;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Points at the first active tutorial zone once the battle zone stage is reached, always in
	/// the friendly colour.
	/// </summary>
	internal class ObjectiveIndicatorLogicTutorialBattle : ObjectiveIndicatorLogic
	{
		// Implementation is largely just reusing territory implementation and the same event redundancy is present
		// This variant we only ever process the ownership of, the currently selected battle zone
		
		protected enum EState
		{
			eInactive,
			eShowingTerritory
		}
		
		public ObjectiveIndicatorLogicTutorialBattle()
		{
		}

		public override void RegisterGDOsdComponent(GDOsdComponent osdComponent)
		{
			base.RegisterGDOsdComponent(osdComponent);
			
			if(osdComponent != null && osdComponent is GDObjectiveIndicatorSimple)
			{
				if(osdComponent.Object is GDContraptionTutorialZone)
				{
					m_zoneIndicators.Add(osdComponent as GDObjectiveIndicatorSimple);
				}
			}
		}
		
		public override void UnregisterGDOsdComponent(GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);
			if(component != null && component is GDObjectiveIndicatorSimple)
			{
				if(component.Object is GDContraptionTutorialZone)
				{
					int index = 0;
					int count = m_zoneIndicators.Count;
					for(; index < count; ++index)
					{
						if(m_zoneIndicators[index] == component)
						{
							break;
						}
					}
					if(index < count)
					{
						m_zoneIndicators.RemoveAt(index);
					}
				}
			}
		}
		
		public override void Update()
		{
			// Cleared every frame, so the pointer disappears as soon as the stage check fails or
			// no zone is active.
			m_currentTarget = null;
			
			// Make sure we're at the point where we should be pointing to something (must be beyond training stage, no indicator on spray bomb training stage!)
			bool pastTrainingStage = false;
			TutorialStage tutorialStage = TutorialModule.Instance().GetCurrentTutorialStage();
			if(tutorialStage != null)
			{
				// Relies on tutorial stage enum ordering: every stage at or after BattleZones
				// qualifies.
				if(tutorialStage.Stage >= TutorialModule.ETutorialStage.BattleZones)
				{
					// We want the zone indicator to start showing once the info message has been dismissed
					pastTrainingStage = true;
				
					TutorialStageBattleZones battleZoneStage = tutorialStage as TutorialStageBattleZones;
					if( battleZoneStage != null)
					{
						// On the battle zones stage itself the pointer waits for the message to be
						// dismissed; later stages of other types pass straight through.
						pastTrainingStage &= battleZoneStage.MessageDismissed;
					}
				}
			}
			
			if(pastTrainingStage == true)
			{
				if(m_zoneIndicators != null)
				{
					int zoneCount = m_zoneIndicators.Count;
					for(int index = 0; index < zoneCount; ++index)
					{
						GDObjectiveIndicatorSimple zoneIndicator = m_zoneIndicators[index];
						// The first zone whose object is Active in list order is chosen.
						if(zoneIndicator.Object.Status == GDObjectStatus.Active)
						{
							SetObjectiveTeamAffiliation(m_friendlyTeamId);
							m_currentTarget = zoneIndicator.Object.gameObject;
							break;
						}
					}
				}
			}
			
			base.Update();
		}
		
		protected List<GDObjectiveIndicatorSimple> m_zoneIndicators = new List<GDObjectiveIndicatorSimple>();
	}
}
