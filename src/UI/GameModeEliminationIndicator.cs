/*
 * Elimination-mode indicator that routes OSD components between an air-strike manager and the
 * player pill panel, and drives round-end effects from frame updates. Initilise fetches the mode
 * properties, and CustomUpdate needs them to run the appear actions on each entry into
 * TransitionOn. CustomUpdate also opens the results panel and starts the increment animations only
 * when the level flow enters EliminationDance.
 */
using Gameplay;
using GameDesign;
using UnityEngine;
using Engine.UI;
using Engine.Audio;

namespace UI
{
	public class GameModeEliminationIndicator : GameModeIndicatorTrack
	{
		private const int c_expectedPillCount = 6;

		[System.Serializable]
		public class IncrementAnimProperties
		{
			[SerializeField]
			private float		m_initialOffset = 1f;
			[SerializeField]
			private float		m_incrementOffset = 0.8f;
			[SerializeField]
			private float		m_incrementDuration = 0.8f;

			public float		InitialOffset		{ get { return m_initialOffset; } }
			public float		IncrementOffset		{ get { return m_incrementOffset; } }
			public float		IncrementDuration	{ get { return m_incrementDuration; } }
		}
		[SerializeField]
		private UiEliminationPlayerPanel	m_eliminationPanel;
		[SerializeField]
		private EliminationResultsPanel		m_resultsPanel;
		[SerializeField]
		private EliminationAirStrikeManager	m_airStrikeManager;

		/// <summary>
		/// Null until Initilise, and stays null when the current mode's properties are not
		/// elimination properties; CustomUpdate then skips the appear actions.
		/// </summary>
		private GameModeEliminationProperties	m_properties;
		[SerializeField]
		private IncrementAnimProperties 	m_incrementProperties = new IncrementAnimProperties();

		/// <summary>
		/// A single context passed by reference to every action array run here, so whatever an
		/// action changes in it carries into later runs.
		/// </summary>
		private GDContext					m_defaultContext = new GDContext();

		/// <summary>
		/// Starts as Invalid so the first level flow state seen always counts as a change and is
		/// acted on.
		/// </summary>
		private ELevelFlowState 			m_cachedLevelFlowState = ELevelFlowState.Invalid;

		public override void RegisterGDOsdComponent ( GDOsdComponent component )
		{
			base.RegisterGDOsdComponent( component );
			// With no air-strike manager a target controller falls to the else branch and goes to
			// the pill panel, which ignores anything that is not a GDGameModeIndicatorComponent.
			if ( component is GDOsdEliminationTargetController && m_airStrikeManager != null )
			{
				GDOsdEliminationTargetController newController = component as GDOsdEliminationTargetController;
				if ( newController.IsValidController() )
				{
					m_airStrikeManager.RegisterTargetController( newController );
				}
			}
			else
			{
				// if we are a player score pill then delegate
				m_eliminationPanel.RegisterGDOsdComponent( component );
			}
		}

		public override void UnregisterGDOsdComponent ( GDOsdComponent component )
		{
			base.UnregisterGDOsdComponent( component );
			if ( component is GDOsdEliminationTargetController && m_airStrikeManager != null )
			{
				GDOsdEliminationTargetController controller = component as GDOsdEliminationTargetController;
				// Mirrors the validity check used at registration.
				if ( controller != null && controller.IsValidController() )
				{
					m_airStrikeManager.UnregisterTargetController( controller );
				}
			}
			else
			{
				// if we are a player score pill then delegate
				m_eliminationPanel.UnregisterGDOsdComponent( component );
			}
		}

		public override void OnActionNotifyUi ( ref GDContext context, GDActionNotifyUi.ENotificationType notificationType )
		{
			base.OnActionNotifyUi( ref context, notificationType );
			
			// forward the notification to the airstrike manager.
			if ( m_airStrikeManager != null )
			{
				m_airStrikeManager.OnActionNotifyUi( ref context, notificationType );
			}
		}

		public override void Initilise()
		{
			base.Initilise();

			// The results panel starts closed on every initialise; CustomUpdate reopens it only on
			// entering EliminationDance.
			if ( m_resultsPanel )
			{
				m_resultsPanel.Close();
			}

			m_properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeEliminationProperties;
		}

		public override void Restart()
		{
			base.Restart();
			// The timer is also zeroed here, so the next TransitionOn ramps from progress 0.
			m_animProperties.State = EAnimState.Off;
			m_animProperties.Timer = 0.0f;
		}

		public override void CustomUpdate( UiTimeDelta timeDelta )
		{
			// State is read before the base update so a change made during it can be seen; the
			// appear actions fire once per entry into TransitionOn, not every frame of it.
			EAnimState cachedState = m_animProperties.State;
			base.CustomUpdate( timeDelta );
			if ( cachedState != m_animProperties.State	// if our state changed
				 && m_animProperties.State == GameModeIndicator.EAnimState.TransitionOn	// and in the transitioning on state
				 && m_properties != null 	 // and we have valid properties
				 )
			{
				m_properties.GameModeIndicatorEvent.IndicatorAppearsActions.Execute( ref m_defaultContext );

				// play animations for the number of pills
				GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount	entantPillToTrigger = GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount.SixPlayer;
				// Counts 2 to 6 pick the matching pill event; any other count, such as 1 or 7,
				// keeps the SixPlayer default. With 4 entrants FourPlayer is chosen and its enum
				// value indexes PlayerPillsAppear.
				int entrantCount = EntrantSystem.Instance().GetEntrantCount();
				switch ( entrantCount )
				{
					case 2:
						entantPillToTrigger = GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount.TwoPlayer;
						break;
					case 3:
						entantPillToTrigger = GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount.ThreePlayer;
						break;
					case 4:
						entantPillToTrigger = GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount.FourPlayer;
						break;
					case 5:
						entantPillToTrigger = GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount.FivePlayer;
						break;
					case 6:
						entantPillToTrigger = GameModeEliminationProperties.GameModeIndicatorEvents.EEntrantCount.SixPlayer;
						break;
				}

				GDActionArray eventToTrigger = m_properties.GameModeIndicatorEvent.PlayerPillsAppear[ (int)entantPillToTrigger ];
				if ( eventToTrigger != null )
				{
					eventToTrigger.Execute( ref m_defaultContext );
				}
			}

			LevelFlow levelFlow = LevelFlow.Instance();
			if ( m_resultsPanel != null && levelFlow != null )
			{
				// automatically open the results panel if we are showing winner.
				ELevelFlowState levelFlowState = levelFlow.CurrentState;
				// Acting only on a change means the panel opens and the increments start once per
				// entry into EliminationDance; every other state closes the panel.
				if ( levelFlowState != m_cachedLevelFlowState )
				{
					m_cachedLevelFlowState = levelFlowState;

					bool				doOpen = false;
					bool				doIncrement = false;
					switch ( levelFlowState )
					{
						case ELevelFlowState.EliminationDance:
							doOpen = true;
							doIncrement = true;
							break;
					}

					// open/close results panel appropriately
					if ( m_resultsPanel != null )
					{
						EliminationResultsPanel.EState resultsPanelState = m_resultsPanel.State;
						if ( doOpen )
						{
							// Open is only called from Off or TransitionOff, so a panel already on
							// or opening is not restarted.
							if ( resultsPanelState == EliminationResultsPanel.EState.TransitionOff
								|| resultsPanelState == EliminationResultsPanel.EState.Off )
							{
								m_resultsPanel.Open();
							}
						}
						else
						{
							if ( ( resultsPanelState == EliminationResultsPanel.EState.On )
								|| ( resultsPanelState == EliminationResultsPanel.EState.TransitionOn ) )
							{
								m_resultsPanel.Close();
							}
						}

						if ( doIncrement )
						{
							m_resultsPanel.TriggerIncrementAnimations( m_incrementProperties );
						}
					}

					// perform increment animations
					if ( doIncrement && m_eliminationPanel != null )
					{
						m_eliminationPanel.TriggerIncrementAnimations( m_incrementProperties );
					}
				}
			}	// if m_resultsPanel

			// custom update
			if ( m_resultsPanel != null )
			{
				// Runs every frame outside the state-change check so the panel keeps animating; it
				// receives only the scaled delta.
				m_resultsPanel.CustomUpdate( timeDelta.m_deltaTime );
			}
		}


		public override void Awake()
		{
			base.Awake();
		}
	}	// GameModeEliminationIndicator
}	// namespace UI
