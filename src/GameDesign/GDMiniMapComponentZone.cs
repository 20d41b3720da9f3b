/*
 * Drives a zone's minimap marker: each update shows it only while the object is active, hides
 * territory contraptions that are idle, and colours active territories by their scoring state.
 * Drop zones instead take a fixed team from their TeamId once, when they become valid.
 */
using Engine;
using UnityEngine;


namespace	GameDesign
{
	public class GDMiniMapComponentZone : GDMiniMapComponent
	{
		public enum EMiniMapStateExtension
		{
			Inactive,
			Active
		}

		EMiniMapStateExtension m_miniMapState;
		ETeamAffiliation m_teamAffiliation;
		GDContraptionTerritory m_territoryContraption;
		
		public override bool ShouldBeActive()
		{
			bool shouldBeActive = false;
			// Both the base check and a non-Inactive state are required for the marker to show.
			if(base.ShouldBeActive())
			{
				shouldBeActive = m_miniMapState != EMiniMapStateExtension.Inactive;
			}

			return shouldBeActive;
		}

		public override ETeamAffiliation GetTeamAffiliation()
		{
			return m_teamAffiliation;
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			self.OnUpdateComponent += UpdateComponent;
		}

		public override void OnBecomeValid()
		{
			base.OnBecomeValid();

			// Either cast may be null; a zone that is neither keeps its affiliation unchanged and
			// only follows object status.
			m_territoryContraption = m_self as GDContraptionTerritory;

			GDContraptionDropZone ctrl = m_self as GDContraptionDropZone;
			if(ctrl != null)
			{
				switch(ctrl.TeamId)
				{
					case Gameplay.TeamManager.TeamID.TeamA: m_teamAffiliation = ETeamAffiliation.TeamA; break;
					case Gameplay.TeamManager.TeamID.TeamB: m_teamAffiliation = ETeamAffiliation.TeamB; break;
				}
			}
		}
		public void UpdateComponent()
		{
			// Before the component is valid nothing changes, so the state keeps its starting value
			// of Inactive.
			if (IsValid)
			{
				if (m_self.Status == GDObjectStatus.Active)
				{
					m_miniMapState = EMiniMapStateExtension.Active;

					if(m_territoryContraption != null)
					{
						if(m_territoryContraption.CurrentState == GDContraptionTerritory.EState.eIdle)
						{
							m_miniMapState = EMiniMapStateExtension.Inactive;
						}
						else
						{
							// Reset on each update so a scoring state other than TeamA or TeamB
							// shows as Neutral.
							m_teamAffiliation = ETeamAffiliation.Neutral;

							GDContraptionTerritory.EScoringState teamTerritory = m_territoryContraption.ScoringState;
							switch(teamTerritory)
							{
								case GDContraptionTerritory.EScoringState.eTeamA: m_teamAffiliation = ETeamAffiliation.TeamA; break;
								case GDContraptionTerritory.EScoringState.eTeamB: m_teamAffiliation = ETeamAffiliation.TeamB; break;
							}
						}
					}
				}
				else
				{
					m_miniMapState = EMiniMapStateExtension.Inactive;
				}
			}
		}
	}
}
