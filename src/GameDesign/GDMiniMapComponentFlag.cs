/*
 * Drives a flag objective's minimap marker. The flag's team is read once when the marker prefab is
 * created. On each object update the flag's state is mapped to an Active or Inactive marker, but
 * only when that state differs from the last one seen.
 */
namespace GameDesign
{
	using Engine.UI;
	using UI;
	using UnityEngine;
	using Gameplay;

	public class GDMiniMapComponentFlag : GDMiniMapComponent
	{
		public enum EFlagStates
		{
			Invisible = 0,
			Inactive,
			Active
		}

		ETeamAffiliation m_teamAffiliation;
		private GDContraptionObjectiveObject.EState m_cachedState;
		/// <summary>
		/// m_cachedState starts at its enum's default value, so a flag whose first state equals
		/// that value keeps this initial Active.
		/// </summary>
		private EFlagStates m_currentState = EFlagStates.Active;

		public override MiniMapComponent InstantiatePrefab()
		{
			GDContraptionObjectiveFlag objFlag = m_self as GDContraptionObjectiveFlag;
			// Update cached variable (won't change over a match) to prevent us polling this value every frame for every flag
			if (objFlag != null)
			{
				// A team ID other than TeamA or TeamB leaves the affiliation at its default,
				// Neutral.
				switch (objFlag.TeamId)
				{
					case TeamManager.TeamID.TeamA:
						m_teamAffiliation = ETeamAffiliation.TeamA;
						break;
					case TeamManager.TeamID.TeamB:
						m_teamAffiliation = ETeamAffiliation.TeamB;
						break;
				}
			}
			return base.InstantiatePrefab();
		}
		public override int GetMiniMapState()
		{
			return (int)m_currentState;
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
		public void UpdateComponent()
		{
			if (IsValid)
			{
				GDContraptionObjectiveFlag objFlag = m_self as GDContraptionObjectiveFlag;
				// Only update this variable when we know it's changed
				if (objFlag != null && objFlag.CurrentState != m_cachedState)
				{
					m_cachedState = objFlag.CurrentState;
					switch (m_cachedState)
					{
						case GDContraptionObjectiveObject.EState.eUninitialised:
						case GDContraptionObjectiveObject.EState.eRespawning:
							m_currentState = EFlagStates.Inactive;
							break;
						// Every state except uninitialised and respawning shows the marker Active;
						// Invisible is never chosen here.
						default:
							m_currentState = EFlagStates.Active;
							break;
					}
				}
			}
		}
	};
}
