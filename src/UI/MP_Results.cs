/*
 * Drives the end-of-match results page. Open reads the game mode, lobby type and team flag from
 * LevelLoadingContext, shows a countdown for non-local lobbies and runs the mode's timer-started
 * actions, then passes these settings to ResultsTableHelper and AwardsHelper before they populate.
 * Each GameUpdate while the page is not off refreshes the action list. For online lobbies it also
 * ticks the awards helper's countdown and updates the timer text and pill animator; for local
 * games it only checks for a sound event. Selection handlers map the currently selected button to
 * a platform id by matching button names, and that id drives profile viewing and NPC checks.
 */
using Engine;
using Engine.UI;
using Gameplay;
using System;
using System.Text;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Pairs an entrant with the rank passed to its constructor. Neither value can be changed
	/// afterwards.
	/// </summary>
	public class EntrantResultsData
	{
		private GameDesign.GDEntrantObject m_entrant;
		private int m_rank;

		public EntrantResultsData( GameDesign.GDEntrantObject en, int i )
		{
			m_entrant = en;
			m_rank = i;
		}
		
		public int GetRank()
		{
			return m_rank;
		}

		public GameDesign.GDEntrantObject GetEntrant()
		{
			return m_entrant;
		}
	}

	public class MP_Results : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_Results");

		[ShowInUiEditor]
		public UiText m_timerTotalText;
		[ShowInUiEditor]
		public UnityEngine.GameObject m_timerParent;

		[ShowInUiEditor]
		public Animator m_countdownPillAnimator;
		/// <summary>
		/// Name of the animator bool parameter that shows or hides the countdown pill.
		/// </summary>
		const string c_countdownPillDisplayBool = "Display";

		/// <summary>
		/// Reused every frame by resetting Length, rather than building a new string each time.
		/// </summary>
		private StringBuilder m_stringBuilder = new StringBuilder(64);

		[ShowInUiEditor]
		public ResultsTableHelper m_resultsTableHelper;

		[ShowInUiEditor]
		public AwardsHelper m_awardsHelper;

		/// <summary>
		/// Copied into both helpers in Open. m_dRF is read only by SetupDebugValues.
		/// </summary>
		private bool m_inDebugMode = false;
		private debugResultsFlags m_dRF;

		private Gameplay.EGameMode m_gameModeID;
		private Gameplay.ELobbyType m_currentLobbyType;
		private bool m_teamsEnabled;

		/// <summary>
		/// m_countdownPillDisplay is the target state and the previous flag is the last value sent
		/// to the animator. SetBool is called only when they differ. Open sets them to true and
		/// false, so the first update shows the pill.
		/// </summary>
		private bool m_countdownPillDisplay = false;
		private bool m_previousCountdownPillDisplay = false;

		private GameModeProperties m_gameModeProperties;

		public bool DebugMode
		{
			get { return m_inDebugMode; }
			set { m_inDebugMode = value; }
		}

		public debugResultsFlags DebugRF
		{
			get { return m_dRF; }
			set { m_dRF = value; }
		}



		// ------------------------------------------------------------------------
		public override int GetPageId()
		{
			return c_pageId;
		}

		// ------------------------------------------------------------------------
		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);

			// Trigger UI fade off explicitly for the finish screen
			EngineUiModule.Instance().TriggerUIFadeOff();

			m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();
			m_currentLobbyType = LevelLoadingContext.Instance().LobbyType;
			m_gameModeID = LevelLoadingContext.Instance().GameMode;
			m_teamsEnabled = LevelLoadingContext.Instance().TeamsEnabled;

			// timer is not needed for local games. Tells the UI to update properly
			bool hasCountdown = ( m_currentLobbyType != ELobbyType.Local );

			// The timer object is shown only for non-local lobbies, and is toggled only when its
			// state differs.
			if ( m_timerParent.activeSelf != hasCountdown )
				m_timerParent.SetActive( hasCountdown );

			if( hasCountdown )
			{
				m_previousCountdownPillDisplay = false;
				m_countdownPillDisplay = true;

				// Timer-started actions run only when a countdown exists, each time with a fresh
				// context.
				if (m_gameModeProperties != null && m_gameModeProperties.TimerStartedActions != null)
				{
					GameDesign.GDContext actionCtx = new GameDesign.GDContext();
					m_gameModeProperties.TimerStartedActions.Execute(ref actionCtx);
				}
			}

			// All settings are assigned before PopulateResults is called with this page.
			m_resultsTableHelper.InDebugMode	= m_inDebugMode;
			m_resultsTableHelper.GameModeID		= m_gameModeID;
			m_resultsTableHelper.TeamsEnabled	= m_teamsEnabled;
			m_resultsTableHelper.CurrentLobbyType = m_currentLobbyType;
			m_resultsTableHelper.PopulateResults( this );


			// Setup the Awards Pill
			m_awardsHelper.CurrentLobbyType = m_currentLobbyType;
			m_awardsHelper.InDebugMode = m_inDebugMode;
			// The lobby type and debug flag are set before SetupAwardsHelper runs.
			m_awardsHelper.SetupAwardsHelper();
		}

		// ------------------------------------------------------------------------
		public override void Close( UiPage causativePage, bool force = false )
		{
			base.Close(causativePage, force);

			// Timer-stopped actions run on every close, whatever the lobby type.
			if (m_gameModeProperties != null && m_gameModeProperties.TimerStoppedActions != null)
			{
				GameDesign.GDContext actionCtx = new GameDesign.GDContext();
				m_gameModeProperties.TimerStoppedActions.Execute(ref actionCtx);
			}

			OverlaySystem.Instance().Close( OP_PlayerGroupCustomiseButtons.c_pageId, null, true );
		}

		// ------------------------------------------------------------------------
		public override void GameUpdate( UiTimeDelta timeDelta )
		{
			base.GameUpdate(timeDelta);

			// Nothing updates while the page state is off.
			if( State != EState.eState_Off )
			{
				SetActionList();

				if ( m_currentLobbyType != ELobbyType.Local )
				{
					m_awardsHelper.UpdateAwards();

					// manage timer
					m_awardsHelper.TimerCountdown = m_awardsHelper.TimerCountdown - timeDelta.m_deltaTime;

					// Clamp at zero. For example, 0.3 remaining with a 0.5 delta gives -0.2, which
					// becomes 0 and hides the pill.
					if (m_awardsHelper.TimerCountdown <= 0.0f)
					{
						m_countdownPillDisplay = false;
						m_awardsHelper.TimerCountdown = 0.0f;
					}

					if (m_previousCountdownPillDisplay != m_countdownPillDisplay)
					{
						m_countdownPillAnimator.SetBool(c_countdownPillDisplayBool, m_countdownPillDisplay);
						m_previousCountdownPillDisplay = m_countdownPillDisplay;
					}

					// The text is the whole seconds remaining followed by the translated raw text.
					// For example, 12.7 gives "12" plus the suffix, because the int cast
					// truncates.
					m_stringBuilder.Length = 0;
					m_stringBuilder.Append( ( ( int )( m_awardsHelper.TimerCountdown ) ).ToString() );
					m_stringBuilder.Append( Localisation.GetTranslation( m_timerTotalText.rawText ) );
					m_timerTotalText.SetTranslation( m_stringBuilder.ToString( ), true );
				}
				else
				{
					// just check if we need to play a sound effect and don't do anything else.
					m_resultsTableHelper.CheckToPlayLocalSoundEvent();
				}

				m_resultsTableHelper.RefreshResultsPersonaBindings();
			}
		}

		// ------------------------------------------------------------------------
		public void SetActionList()
		{
			// Picks a named action set from the lobby type, the frontend lobby size and whether
			// the selected entry is an NPC. When the helper says no actions should show, the
			// action set is cleared.
			bool bDisplayProfileOption = m_resultsTableHelper.ShouldActionsBeDisplayed();

			if ( bDisplayProfileOption )
			{
				if ( m_currentLobbyType == ELobbyType.Local )
				{
					SetActions( "skirmish" );
				}
				else if ( m_currentLobbyType == ELobbyType.Ranked )
				{
					Player.FrontendLobbyGroup frontendLobby = Player.PersonaManager.Instance().FrontendLobby;

					// A ranked group with more than one member gets no skip option. A solo player
					// can skip.
					if( frontendLobby.MemberCount > 1 )
					{
						if( !GetCurrentlySelectedIsNpc() )
						{
							SetActions( "view_profile" );
						}
						else
						{
							SetActions();
						}
					}
					else
					{
						if( !GetCurrentlySelectedIsNpc() )
						{
							SetActions( "skip_with_view_profile" );
						}
						else
						{
							SetActions( "skip" );
						}
					}
				}
				else
				{
					// Any other lobby type gets quit options.
					if( !GetCurrentlySelectedIsNpc() )
					{
						SetActions( "quit_with_view_profile" );
					}
					else
					{
						SetActions( "quit" );
					}
				}
			}
			else
			{
				SetActions();
			}
		}

		// ------------------------------------------------------------------------
		public bool IsReady()
		{
			// For local games this always returns false. For other lobbies it returns true once
			// the countdown has reached zero.
			if (m_currentLobbyType != ELobbyType.Local )
			{
				return ( m_awardsHelper.TimerCountdown <= 0.0f );
			}
			else
			{
				return false;
			}
		}

		// ------------------------------------------------------------------------
		[UiActionable]
		public void OnQuit()
		{
			// Ranked and local games leave immediately with LoadNext cleared. Other lobbies ask
			// for confirmation first.
			if( ( m_currentLobbyType == ELobbyType.Ranked ) || ( m_currentLobbyType == ELobbyType.Local ) )
			{
				LevelLoadingContext.Instance().LoadNext = false;
				GameStateManager.Instance().TriggerFromGame( GameStateManager.Error.Quit );
			}
			else
			{
				GameStateLevel.Instance().PromptQuit();
			}
		}

		// ------------------------------------------------------------------------
		[UiActionable]
		public void OnPlayerResultsSelect()
		{
			// Null when no team button matches the current selection, in which case nothing
			// happens.
			Player.PlatformID selectedPlatformId = GetCurrentlySelectedPlatformID();
			if( selectedPlatformId != null )
			{
				Player.PersonaManager	personaManager	= Player.PersonaManager.Instance();
				Player.GameLobbyGroup	lobby			= personaManager.GameLobby;

				if ( lobby != null && selectedPlatformId != null )
				{
					lobby.ViewProfile( selectedPlatformId );
				}
			}
		}

		// ------------------------------------------------------------------------
		[UiActionable]
		public void OnSkirmishContinue()
		{
			PopupData popup = new PopupData( PopupSystem.Instance().SkirmishContineTrigger );
			// Adds the Closure flag to the popup before it is triggered.
			popup.Flags |= ( int )PopupData.ButtonFlags.Closure;
			PopupSystem.Trigger( popup );
		}

		// ------------------------------------------------------------------------
		public void OnSkirmishNextMatch()
		{
			// Sets LoadNext so that the finished transition moves on to another match.
			LevelLoadingContext.Instance().LoadNext = true;
			GameStateManager.Instance().TriggerFromGame( GameStateManager.Error.Finished );
		}

		// ------------------------------------------------------------------------
		public void OnSkirmishQuit()
		{
			OnQuit();
		}
		//---------------------------------------------------------------------
		private bool GetCurrentlySelectedIsNpc()
		{
			Player.PlatformID selectedPlatformId = GetCurrentlySelectedPlatformID();

			Player.GameLobbyGroup	lobby		= Player.PersonaManager.Instance().GameLobby;
			// Defaults to true, so a missing selection, lobby or member is treated as an NPC and
			// profile options stay hidden.
			bool					bIsBot		= true;

			if( ( selectedPlatformId != null ) && ( lobby != null ) )
			{
				Player.Persona member = lobby.GetLobbyMemberInGameSession( selectedPlatformId, Player.GameLobbyGroup.GameSessionMemberList.AutoSelectList );

				if( member != null )
				{
					bIsBot = member.IsNPC;
				}
			}

			return bIsBot;
		}

		//---------------------------------------------------------------------
		private Player.PlatformID GetCurrentlySelectedPlatformID()
		{
			UiButtonArray buttonArrayTeam1;
			PlayerInfoWidgetArray playerBindingTeam1;

			UiButtonArray buttonArrayTeam2;
			PlayerInfoWidgetArray playerBindingTeam2;

			m_resultsTableHelper.GetSelectedButtons( out buttonArrayTeam1, out playerBindingTeam1, out buttonArrayTeam2, out playerBindingTeam2 );

			Player.PlatformID selectedPlatformID = null;
			// Team 1's button and binding arrays are indexed in parallel with this length.
			int buttonListSize = buttonArrayTeam1.Length;

			// Local lobbies skip this lookup and always get null.
			if ( m_currentLobbyType == ELobbyType.Quick ||
				 m_currentLobbyType == ELobbyType.Ranked ||
				 m_currentLobbyType == ELobbyType.Event )
			{
				switch( m_gameModeID )
				{
					// Solo modes search only team 1's list.
					case EGameMode.Race:
					case EGameMode.Elimination:
					{
						for( int i = 0; i < buttonListSize; ++i )
						{
							if( CurrentSelectable.name == buttonArrayTeam1[i].name )
							{
								selectedPlatformID = playerBindingTeam1[i].GetPlatformID();
								break;
							}
						}

						break;
					}
					// Team modes search team 1 first and fall back to team 2 if nothing matched.
					case EGameMode.CaptureTheFlag:
					case EGameMode.BombDelivery:
					case EGameMode.Territory:
					{
						for( int i = 0; i < buttonListSize; ++i )
						{
							if( CurrentSelectable.name == buttonArrayTeam1[i].name )
							{
								selectedPlatformID = playerBindingTeam1[i].GetPlatformID();
								break;
							}
						}

						if( selectedPlatformID == null )
						{
							buttonListSize = buttonArrayTeam2.Length;

							for( int i = 0; i < buttonListSize; ++i )
							{
								if( CurrentSelectable.name == buttonArrayTeam2[i].name )
								{
									selectedPlatformID = playerBindingTeam2[i].GetPlatformID();
									break;
								}
							}
						}
						break;
					}
				}
			}

			return selectedPlatformID;
		}

		//---------------------------------------------------------------------
		private void SetupDebugValues()
		{
			// Starts from Race, Quick and no teams. Race is tested before the other mode flags,
			// and promotion before relegated. Either the rank flag or the elite flag switches the
			// lobby type to Ranked.
			m_teamsEnabled = false;
			m_gameModeID = Gameplay.EGameMode.Race;
			m_currentLobbyType = ELobbyType.Quick;

			if( ( m_dRF & debugResultsFlags.race ) == debugResultsFlags.race )
			{
				m_gameModeID = Gameplay.EGameMode.Race;
			}
			else if( ( m_dRF & debugResultsFlags.elimination ) == debugResultsFlags.elimination )
			{
				m_gameModeID = Gameplay.EGameMode.Elimination;
			}
			else if ( ( m_dRF & debugResultsFlags.team ) == debugResultsFlags.team )
			{
				m_gameModeID = Gameplay.EGameMode.BombDelivery;
				m_teamsEnabled = true;
			}

			if ( ( m_dRF & debugResultsFlags.promotion ) == debugResultsFlags.promotion )
			{
				m_awardsHelper.RankUP = true;
			}
			else if( ( m_dRF & debugResultsFlags.relegated ) == debugResultsFlags.relegated )
			{
				m_awardsHelper.RankDown = true;
			}

			if ( ( m_dRF & debugResultsFlags.rank ) == debugResultsFlags.rank ||
				 ( m_dRF & debugResultsFlags.elite ) == debugResultsFlags.elite )
			{
				m_currentLobbyType = ELobbyType.Ranked;
			}
		}
	}
}
