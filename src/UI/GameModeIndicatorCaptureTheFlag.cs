/*
 * Drives the capture-the-flag overlay: each team's flag objective goes to its own flag state
 * indicator, and every other component goes to the local abilities group. Initilise colours both
 * flag indicators from the local player's team and shows the panel. CustomUpdate then hides the
 * panel while the respawn overlay is open and shows it again afterwards, using a cached flag so
 * the panel is only switched when visibility changes.
 */
using UnityEngine;

namespace UI
{
	public class GameModeIndicatorCaptureTheFlag : GameModeIndicator
	{
		[SerializeField,UnityEngine.Serialization.FormerlySerializedAs ("m_friendFlagStateIndicator")]
		private FlagStateIndicator m_teamAFlagStateIndicator;
		[SerializeField,UnityEngine.Serialization.FormerlySerializedAs ("m_enemyFlagStateIndicator")]
		private FlagStateIndicator m_teamBFlagStateIndicator;

		[SerializeField]
		private UiAbilityGroup m_localAbilitiesGroup;

		private bool m_cachedVisiblle;

		#region Base Overrides
		/// <summary>
		/// Routes flags only when both flag indicators are assigned; otherwise flag components fall
		/// through to the abilities group like any other component.
		/// </summary>
		public override void RegisterGDOsdComponent ( GameDesign.GDOsdComponent component )
		{
			base.RegisterGDOsdComponent ( component );

			if ( m_teamAFlagStateIndicator != null && m_teamBFlagStateIndicator != null
				&& component is GameDesign.GDGameModeIndicatorComponent
				&& component.Object is GameDesign.GDContraptionObjectiveFlag )
			{
				GameDesign.GDContraptionObjectiveFlag flag = component.Object as GameDesign.GDContraptionObjectiveFlag;
				// Any team id other than TeamA lands on the team B indicator.
				if ( flag.TeamId == Gameplay.TeamManager.TeamID.TeamA )
				{
					m_teamAFlagStateIndicator.SetObjectiveObject ( flag );
				}
				else
				{
					m_teamBFlagStateIndicator.SetObjectiveObject ( flag );
				}
			}
			else if (m_localAbilitiesGroup != null)
			{
				m_localAbilitiesGroup.RegisterOsdComponent (component);
			}
		}

		/// <summary>
		/// Clears whichever indicator currently holds this component's object, compared by
		/// reference. Any GDGameModeIndicatorComponent ends here, flag or not, and is never passed
		/// to the abilities group.
		/// </summary>
		public override void UnregisterGDOsdComponent ( GameDesign.GDOsdComponent component )
		{
			base.UnregisterGDOsdComponent ( component );

			if ( component != null && component is GameDesign.GDGameModeIndicatorComponent )
			{
				if ( m_teamAFlagStateIndicator != null && m_teamAFlagStateIndicator.ObjectiveObject == component.Object )
				{
					m_teamAFlagStateIndicator.SetObjectiveObject ( null );
				}
				else if ( m_teamBFlagStateIndicator != null && m_teamBFlagStateIndicator.ObjectiveObject == component.Object )
				{
					m_teamBFlagStateIndicator.SetObjectiveObject ( null );
				}
			}
			else if (m_localAbilitiesGroup != null)
			{
				m_localAbilitiesGroup.UnregisterOsdComponent (component);
			}
		}

		/// <summary>
		/// The local lead entrant's team decides which flag gets the friendly colours, and TeamB is
		/// assumed when there is none. For example, an entrant on TeamA gives A true and B false.
		/// </summary>
		public override void Initilise ()
		{
			base.Initilise ();

			if (m_localAbilitiesGroup != null)
			{
				m_localAbilitiesGroup._SetActive (true);
				m_localAbilitiesGroup.Initialise ();
			}

			// Initialy base flag team colours on local player.
			Gameplay.TeamManager.TeamID localTeam = Gameplay.TeamManager.TeamID.TeamB;

			GameDesign.GDEntrantObject localEntrant = Gameplay.EntrantSystem.Instance ().LocalLeadEntrant;
			if ( localEntrant != null )
			{
				Gameplay.TeamManager.TeamID entrantTeamId = localEntrant.Team.ID;
				if ( entrantTeamId != localTeam )
				{
					localTeam = entrantTeamId;
				}
			}

			if ( localTeam == Gameplay.TeamManager.TeamID.TeamA )
			{
				m_teamAFlagStateIndicator.UpdateTeamColours ( true );
				m_teamBFlagStateIndicator.UpdateTeamColours ( false );
			}
			else
			{
				m_teamAFlagStateIndicator.UpdateTeamColours ( false );
				m_teamBFlagStateIndicator.UpdateTeamColours ( true );
			}

			// Seeds the cached state to match the active panel, so CustomUpdate only toggles once
			// the respawn overlay actually opens.
			m_cachedVisiblle = true;
			_SetActive ( true );
		}

		/// <summary>
		/// Shuts the abilities group down before the base class tears down.
		/// </summary>
		public override void Shutdown ()
		{
			if (m_localAbilitiesGroup != null)
			{
				m_localAbilitiesGroup.Shutdown ();
				m_localAbilitiesGroup._SetActive (false);
			}

			base.Shutdown ();
		}

		public override void CustomUpdate ( Engine.UI.UiTimeDelta timeDelta )
		{
			base.CustomUpdate ( timeDelta );

			// Update overlapping states.
			// Need this to animate indicator properly on respawn.
			bool visible = !m_respawnOverlayOpen;
			// Only calls _SetActive on a change, so an open respawn overlay hides the panel once
			// and its closing shows it once.
			if ( m_cachedVisiblle != visible )
			{
				_SetActive ( visible );
				m_cachedVisiblle = visible;
			}
		}
		#endregion	// Base Overrides

		public override void Awake()
		{
			base.Awake();
		}
	}
}
