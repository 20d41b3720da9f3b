/*
 * Shared base for track modes that chooses between one single-player ability group and up to four
 * local multiplayer groups. Any lobby type other than Local counts as single player. In that case
 * the single group is initialised and receives OSD components, while the multiplayer groups stay
 * off. In a Local lobby, one multiplayer group per entrant is initialised, and each component is
 * offered to all assigned multiplayer groups. The lobby type is read again on every register and
 * unregister call, and nothing is cached from Initilise.
 */
using UnityEngine;
using Gameplay;
using GameDesign;
using Engine.UI;

namespace UI
{
	public abstract class GameModeIndicatorTrack : GameModeIndicator
	{
		private const int c_maxEntrantCount = 4;

		[SerializeField]
		private UiAbilityGroup m_singlePlayerAbilitiesGroup;

		[SerializeField]
		private UiAbilityGroupLocal[] m_multiplayerAbilityGroups = new UiAbilityGroupLocal[c_maxEntrantCount];

		#region Base Overrides
		public override void Initilise ()
		{
			base.Initilise();

			bool isSinglePlayer = LevelLoadingContext.Instance ( ).LobbyType != ELobbyType.Local;

			// Activate and initialise the single player ability group.
			if (m_singlePlayerAbilitiesGroup != null)
			{
				// The single-player group is always switched on when assigned, but it is only
				// initialised outside Local lobbies.
				m_singlePlayerAbilitiesGroup._SetActive (true);

				if ( isSinglePlayer )
				{
					m_singlePlayerAbilitiesGroup.Initialise();
				}
			}


			// Activate an initialise the correct multiplayer ability groups.
			EntrantSystem entrantSystem = Gameplay.EntrantSystem.Instance ( );
			if ( entrantSystem != null )
			{
				int entrantCount = entrantSystem.GetEntrantCount ( );
				// In a Local lobby, groups below the entrant count end up active and initialised,
				// and the rest inactive. In other lobbies every multiplayer group ends up
				// inactive. If there is no entrant system, the groups are left untouched.
				for ( int i = 0; i < c_maxEntrantCount; ++i )
				{
					if ( m_multiplayerAbilityGroups[i] != null )
					{
						// Only show the local abilities when not in single player.
						m_multiplayerAbilityGroups[i]._SetActive ( !isSinglePlayer );

						if ( !isSinglePlayer && i < entrantCount )
						{
							m_multiplayerAbilityGroups[i]._SetActive ( true );
							m_multiplayerAbilityGroups[i].Initialise ( );
						}
						else
						{
							m_multiplayerAbilityGroups[i]._SetActive ( false );
						}
					}
				}
			}
		}

		/// <summary>
		/// Shuts down every assigned group whatever the lobby type, including groups that were
		/// never initialised, and only then calls the base shutdown.
		/// </summary>
		public override void Shutdown ()
		{
			// Shutdown active ability group
			if (m_singlePlayerAbilitiesGroup != null)
			{
				m_singlePlayerAbilitiesGroup.Shutdown ();
				m_singlePlayerAbilitiesGroup._SetActive (false);
			}

			for ( int i = 0; i < c_maxEntrantCount; ++i )
			{
				if ( m_multiplayerAbilityGroups[i] != null )
				{
					m_multiplayerAbilityGroups[i].Shutdown ( );
					m_multiplayerAbilityGroups[i]._SetActive ( false );
				}
			}

			base.Shutdown ();
		}

		/// <summary>
		/// Unlike the other indicators, this does not call the base registration; components go
		/// only to the ability groups for the current lobby type.
		/// </summary>
		public override void RegisterGDOsdComponent(GameDesign.GDOsdComponent component)
		{
			bool isSinglePlayer = LevelLoadingContext.Instance ( ).LobbyType != ELobbyType.Local;

			if ( isSinglePlayer )
			{
				if ( m_singlePlayerAbilitiesGroup != null )
				{
					m_singlePlayerAbilitiesGroup.RegisterOsdComponent ( component );
				}
			}
			else
			{
				for ( int i = 0; i < c_maxEntrantCount; ++i )
				{
					if ( m_multiplayerAbilityGroups[i] != null )
					{
						m_multiplayerAbilityGroups[i].RegisterOsdComponent ( component );
					}
				}
			}
		}

		public override void UnregisterGDOsdComponent(GameDesign.GDOsdComponent component)
		{
			bool isSinglePlayer = LevelLoadingContext.Instance ( ).LobbyType != ELobbyType.Local;

			if ( isSinglePlayer )
			{
				if ( m_singlePlayerAbilitiesGroup != null )
				{
					m_singlePlayerAbilitiesGroup.UnregisterOsdComponent ( component );
				}
			}
			else
			{
				for ( int i = 0; i < c_maxEntrantCount; ++i )
				{
					if ( m_multiplayerAbilityGroups[i] != null )
					{
						m_multiplayerAbilityGroups[i].UnregisterOsdComponent ( component );
					}
				}
			}
		}
		#endregion	// Base Overrides
	}
}
