/*
 * Bomb-delivery indicator that adds a bomb state widget and a local abilities group to the base
 * indicator. After the base takes emotes components, a game-mode indicator component whose object
 * is a bomb goes to the bomb widget and any other component to the abilities group.
 */
using Gameplay;
using GameDesign;
using UnityEngine;
using Engine.UI;

namespace UI
{
	public class GameModeIndicatorBombDelivery : GameModeIndicator
	{
		[SerializeField]
		private BombStateIndicator			m_bombStateIndicator;
		[SerializeField]
		private UiAbilityGroup				m_localAbilitiesGroup;

		public GameModeIndicatorBombDelivery(): base()
		{}

		public override void RegisterGDOsdComponent(GDOsdComponent component)
		{
			base.RegisterGDOsdComponent(component);

			if ( m_bombStateIndicator != null && component is GDGameModeIndicatorComponent && component.Object is GDContraptionObjectiveBomb )
			{
				GDContraptionObjectiveObject	bomb = component.Object as GDContraptionObjectiveObject;
				
				m_bombStateIndicator.SetObjectiveObject( bomb );
			}
			else if( m_localAbilitiesGroup != null )
			{
				// Emotes components also reach here, after the base has handled them.
				m_localAbilitiesGroup.RegisterOsdComponent(component);
			}
		}

		public override void UnregisterGDOsdComponent(GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);
			if ( m_bombStateIndicator != null && component is GDGameModeIndicatorComponent && component.Object is GDContraptionObjectiveBomb )
			{
				// Unregistering a bomb clears the widget rather than removing a specific bomb.
				m_bombStateIndicator.SetObjectiveObject( null );
			}
			else if( m_localAbilitiesGroup != null )
			{
				m_localAbilitiesGroup.UnregisterOsdComponent(component);
			}
		}

		public override void Initilise()
		{
			base.Initilise();
			
			if( m_localAbilitiesGroup != null )
			{
				m_localAbilitiesGroup._SetActive(true);
				m_localAbilitiesGroup.Initialise();
			}

			m_bombStateIndicator.UpdateTeamColours(false);
		}

		public override void Shutdown()
		{
			if( m_localAbilitiesGroup != null )
			{
			   m_localAbilitiesGroup.Shutdown();
			   m_localAbilitiesGroup._SetActive(false);
			}

			base.Shutdown();
		}

		public override void CustomUpdate( UiTimeDelta timeDelta )
		{
			// The base update runs first because it recomputes the respawn overlay flag read
			// below; the bomb widget is hidden while that overlay is open.
			base.CustomUpdate( timeDelta );
			if ( m_bombStateIndicator != null )
			{
				bool targetActive = m_respawnOverlayOpen == false;
				m_bombStateIndicator._SetActive( targetActive );
			}
		}

		public override void Awake()
		{
			base.Awake();
		}
	}
}	// namespace UI
