/*
 * Keeps a bomb objective's minimap marker in step with the bomb on every object update, using a
 * handler hooked up during initialisation. The getters return the values cached by that handler.
 * The state comes from a separate extension enum cast to int, not from the base EMiniMapState
 * values.
 */
namespace GameDesign
{
	using Engine.UI;
	using UI;
	using UnityEngine;
	using Gameplay;

	public class GDMiniMapComponentBomb : GDMiniMapComponent
	{
		public enum EMiniMapStateExtension
		{
			Respawning,
			InBase,
			Dropped,
			MovingLeft,
			MovingRight,
			CountingDown
		};

		/// <summary>
		/// Both start at their enum's zero member, Respawning and Neutral, and keep it until the
		/// first valid update on a bomb object.
		/// </summary>
		EMiniMapStateExtension	m_miniMapState;
		ETeamAffiliation m_teamAffiliation;

		//Exposed to editor
		[SerializeField]
		protected Color m_defaultBombColor;

		public override int GetMiniMapState()
		{
			return (int)m_miniMapState;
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
			// While the component is not valid nothing is recomputed, so the getters keep
			// returning the last cached values.
			if (IsValid)
			{
				GDContraptionObjectiveBomb objBomb = m_self as GDContraptionObjectiveBomb;
				if (objBomb != null)
				{
					// Any non-idle scoring state takes priority, so a bomb counting down shows
					// CountingDown whatever its CurrentState is.
					if (objBomb.ScoringState != GDContraptionObjectiveBomb.EScoringState.eIdle)
					{
						m_miniMapState = EMiniMapStateExtension.CountingDown;
					}
					else
					{
						// States not listed here leave the previously cached marker state
						// unchanged.
						switch (objBomb.CurrentState)
						{
							case GDContraptionObjectiveObject.EState.eUninitialised:
							case GDContraptionObjectiveObject.EState.eRespawning:
							case GDContraptionObjectiveObject.EState.eExploding:
								m_miniMapState = EMiniMapStateExtension.Respawning;
								break;
							case GDContraptionObjectiveObject.EState.eInBase:
								m_miniMapState = EMiniMapStateExtension.InBase;
								break;
							case GDContraptionObjectiveObject.EState.eAbandoned:
								m_miniMapState = EMiniMapStateExtension.Dropped;
								break;
							case GDContraptionObjectiveObject.EState.eInTransit:

								TeamManager.TeamID enemyTeamId = TeamManager.TeamID.TeamB;

								GDEntrantObject localEntrant = EntrantSystem.Instance().LocalLeadEntrant;
								if(localEntrant != null)
								{
									if(localEntrant.Team.ID != enemyTeamId)
									{
										enemyTeamId = localEntrant.Team.ID;
									}
								}

								// Direction depends only on the courier's team: a TeamA courier
								// gives MovingRight, while a courier of any other team, or no
								// courier, gives MovingLeft.
								if (objBomb.Courrier != null && objBomb.Courrier.Team.ID == TeamManager.TeamID.TeamA)
								{
									m_miniMapState = EMiniMapStateExtension.MovingRight;
								}
								else
								{
									m_miniMapState = EMiniMapStateExtension.MovingLeft;
								}
								break;
						}
					}
				}

				//Determine team affiliation
				GDContraptionObjectiveBomb bomb = m_self as GDContraptionObjectiveBomb;
				if(bomb != null)
				{
					TeamManager.TeamID enemyTeamId = TeamManager.TeamID.TeamB;
					GDEntrantObject localEntrant = EntrantSystem.Instance().LocalLeadEntrant;
					if (localEntrant != null)
					{
						if (localEntrant.Team.ID != enemyTeamId)
						{
							enemyTeamId = localEntrant.Team.ID;
						}
					}
					// Team follows the current courier: a TeamA courier gives TeamA, a courier of
					// any other team gives TeamB, and no courier gives Neutral.
					if(bomb.Courrier != null)
					{
						if (bomb.Courrier.Team.ID == TeamManager.TeamID.TeamA)
						{
							m_teamAffiliation = ETeamAffiliation.TeamA;
						}
						else
						{
							m_teamAffiliation = ETeamAffiliation.TeamB;

						}
					}
					else
					{
						m_teamAffiliation = ETeamAffiliation.Neutral;
					}
				}
			}
		}
	};
}
