/*
 * Turns game-mode events into pooled GameModeMessage notifications that carry localised text, a
 * colour state and, for elimination results, audio actions. ParseEvent sends object events and
 * generic mode events to two parsers. Each parser clears the shared text builder, picks a
 * translation from the current game mode and the notification value, and fills a message taken
 * from a pool that grows when empty. A message is valid and visible only when some text was
 * appended, so a value with no matching case still produces a message, just a hidden one. When a
 * message is opened, OnMessageOpened runs its audio actions against one reused context.
 */
using UnityEngine;
using GameDesign;
using Engine.UI;

namespace UI
{
	// GameMode oriented notification system for things like 'the match is starting', 'the flag has been scored' and so on..
	public class GameModeNotificationSystem : NotificationSystem
	{
		/// <summary>
		/// Both parsers write into m_textBuilder from the base formatter and draw from one pool, so
		/// each parse overwrites the text built by the one before it.
		/// </summary>
		protected class GameModeMessageFormatter : MessageFormatter
		{
			/// <summary>
			/// Reusable messages. When GetAvailableObject yields null, the parsers add a new
			/// message and fetch again, so the pool grows on demand rather than dropping the event.
			/// </summary>
			private GDObjectPool<GameModeMessage> m_gameModeMessagePool = new GDObjectPool<GameModeMessage>(2);

			public override NotificationMessage ParseEvent( ref GDEventData eventData )
			{
				NotificationMessage	notification = null;
				switch ( eventData.Type )
				{
					case GDEventType.GameModeObjectMessage :
						notification = ParseGameModeObjectMessage(ref eventData);
						break;
					case GDEventType.GameModeMessage :
						notification = ParseGameModeMessage(ref eventData);
						break;
					default :
						// Other event types are handed to the base formatter, but notification
						// stays null, so this method returns null for them.
						base.ParseEvent(ref eventData);
						break;
				}
				return notification;
			}

			// Parse an eventData with type 'GameModeObjectMessage'
			private NotificationMessage ParseGameModeObjectMessage(ref GDEventData eventData)
			{
				// Clears the builder that every parse shares; without this, text left by the
				// previous event would be prefixed to this one.
				m_textBuilder.Length = 0;

				// Stays Neutral when the notification has no team meaning, for example a bomb
				// respawn or a territory change.
				GameModeMessageControl.EColourState eColour = GameModeMessageControl.EColourState.Neutral;

				// Cache local vars
				Gameplay.LevelFlow					flow			= Gameplay.LevelFlow.Instance();

				// Check level has been loaded
				if(flow != null)
				{
					// Text is built only while the level is Playing; in any other state the
					// builder stays empty and the returned message is invalid and hidden.
					if(flow.CurrentState == Gameplay.ELevelFlowState.Playing)
					{
						LevelLoadingContext					levelLdContext	= LevelLoadingContext.Instance();

						if(levelLdContext.GameMode == Gameplay.EGameMode.BombDelivery)
						{
							// Parse event informatiton
							GDContraptionObjectiveBomb.EUiNotification	eBombNotification = (GDContraptionObjectiveBomb.EUiNotification)eventData.EnumValue;

							// IntValue carries the team the event concerns. The local team
							// defaults to TeamB and is replaced by the lead entrant's team when
							// there is one, so a lead entrant on TeamA makes TeamA local.
							Gameplay.TeamManager.TeamID					teamIdEvent		= (Gameplay.TeamManager.TeamID)eventData.IntValue;
							Gameplay.TeamManager.TeamID					teamIdLocal		= Gameplay.TeamManager.TeamID.TeamB;
							GDEntrantObject								entrant			= Gameplay.EntrantSystem.Instance().GetLeadEntrant();
							if (entrant != null && entrant.Team.ID != teamIdLocal)
							{
								teamIdLocal = entrant.Team.ID;
							}

							switch(eBombNotification)
							{
								case GDContraptionObjectiveBomb.EUiNotification.Available		:	m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_bomb_respawn"  ) ); break;
								case GDContraptionObjectiveBomb.EUiNotification.BombDestroyed	:	m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_bomb_destroyed") ); break;
								case GDContraptionObjectiveBomb.EUiNotification.BombScored		:
									m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_bomb_scored" ) );
									// A score by the local team is shown as Friendly; a score by
									// the other team is shown as Enemy.
									eColour = (teamIdEvent == teamIdLocal) ? GameModeMessageControl.EColourState.Friendly : GameModeMessageControl.EColourState.Enemy;
									break;
								case GDContraptionObjectiveBomb.EUiNotification.EnteredBase :
									// Matching teams mean the bomb reached the local team's base,
									// which is shown as Enemy; otherwise it reached the other base
									// and is shown as Friendly.
									if(teamIdEvent == teamIdLocal)
									{
										m_textBuilder.Append(Engine.Localisation.GetTranslation("lng_bomb_entered_friendly_base"));
										eColour = GameModeMessageControl.EColourState.Enemy;
									}
									else
									{
										m_textBuilder.Append(Engine.Localisation.GetTranslation("lng_bomb_entered_enemy_base"));
										eColour = GameModeMessageControl.EColourState.Friendly;
									}
									break;
								default:break;
							}
						}
						else if(levelLdContext.GameMode == Gameplay.EGameMode.CaptureTheFlag)
						{
							// Parse event informatiton
							GDContraptionObjectiveFlag.EUiNotification eFlagNotification = (GDContraptionObjectiveFlag.EUiNotification)eventData.EnumValue;

							Gameplay.TeamManager.TeamID teamIdEvent		= (Gameplay.TeamManager.TeamID)eventData.IntValue;
							Gameplay.TeamManager.TeamID teamIdLocal		= Gameplay.TeamManager.TeamID.TeamB;
							GDEntrantObject entrant						= Gameplay.EntrantSystem.Instance().GetLeadEntrant();
							if (entrant != null && entrant.Team.ID != teamIdLocal)
							{
								teamIdLocal = entrant.Team.ID;
							}

							// True when the flag in the event belongs to the local team; each case
							// below switches both the loctag and the colour on this value.
							bool isFriendlyFlag = teamIdEvent == teamIdLocal;

							switch(eFlagNotification)
							{
								// Respawned/Returned
								case GDContraptionObjectiveFlag.EUiNotification.Respawned :
								// A friendly flag coming back is shown as Friendly, an enemy flag
								// coming back as Enemy.
								case GDContraptionObjectiveFlag.EUiNotification.Returned :
								{
									string loctag = "lng_enemy_flag_respawned";
									eColour = GameModeMessageControl.EColourState.Enemy;

									if (isFriendlyFlag)
									{
										loctag = "lng_friendly_flag_respawned";
										eColour = GameModeMessageControl.EColourState.Friendly;
									}

									m_textBuilder.Append(	Engine.Localisation.GetTranslation(loctag) );
									break;
								}	
								// Scored
								case GDContraptionObjectiveFlag.EUiNotification.Scored:
								{
									// Scoring reads the other way round: the enemy flag being
									// scored is Friendly, the friendly flag being scored is Enemy.
									string loctag = "lng_enemy_flag_scored";
									eColour = GameModeMessageControl.EColourState.Friendly;
									if (isFriendlyFlag)
									{
										loctag = "lng_friendly_flag_scored";
										eColour = GameModeMessageControl.EColourState.Enemy;
									}

									m_textBuilder.Append(	Engine.Localisation.GetTranslation(loctag) );
									break;
								}
								// Stolen
								case GDContraptionObjectiveFlag.EUiNotification.Stolen:
								{
									// Stolen uses the same inversion as Scored.
									string loctag = "lng_enemy_flag_stolen";
									eColour = GameModeMessageControl.EColourState.Friendly;
									if (isFriendlyFlag)
									{
										loctag = "lng_friendly_flag_stolen";
										eColour = GameModeMessageControl.EColourState.Enemy;
									}
									m_textBuilder.Append(	Engine.Localisation.GetTranslation(loctag) );
									break;
								}
								default:break;
							}
						}
						else if(levelLdContext.GameMode == Gameplay.EGameMode.Territory) 
						{
							// Territory reads EnumValue as the contraption's state. Active and
							// idle get text; any other state leaves the message empty.
							GDContraptionTerritory.EState eTerritoryNotification = (GDContraptionTerritory.EState)eventData.EnumValue;
							switch(eTerritoryNotification)
							{
								case GDContraptionTerritory.EState.eActive		:	m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_territory_activated"  ) ); break;
								case GDContraptionTerritory.EState.eIdle		:	m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_territory_deactivated") ); break;
								default:break;
							}
						}
					}
				}
				// Takes a pooled message, adding one and fetching again when none is free.
				GameModeMessage gameModeMessage = m_gameModeMessagePool.GetAvailableObject();
				if (gameModeMessage == null)
				{
					m_gameModeMessagePool.Add(new GameModeMessage());
					gameModeMessage = m_gameModeMessagePool.GetAvailableObject();
				}
				
				// An empty builder marks the message invalid and hidden, for example a
				// BombDelivery event that arrives outside Playing.
				gameModeMessage.Valid			= m_textBuilder.Length > 0;
				gameModeMessage.MessageVisible	= gameModeMessage.Valid;
				gameModeMessage.Message			= m_textBuilder.ToString();
				gameModeMessage.ColorState		= eColour;
				
				return gameModeMessage;
			}

			// Parse an eventData with type 'GameModeMessages'
			private NotificationMessage ParseGameModeMessage(ref GDEventData eventData)
			{
				m_textBuilder.Length = 0;

				GameModeMessageControl.EColourState eColour = GameModeMessageControl.EColourState.Neutral;
				// Stays null unless an elimination result picks actions; it is copied into the
				// message and executed when the message opens.
				GDActionArray audioList = null;

				// Generic game mode messages
				if(eventData.EnumValue < (int)Gameplay.LevelFlow.EUiNotification.Last)
				{
					Gameplay.LevelFlow.EUiNotification eMessage = (Gameplay.LevelFlow.EUiNotification)eventData.EnumValue;
					switch(eMessage)
					{
						case Gameplay.LevelFlow.EUiNotification.OvertimeActivated						:	m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_overtime_activated" )); break;
						default:break;
					}
				}
				else
				{
					// Determine which mode to handle
					LevelLoadingContext levelLdContext	= LevelLoadingContext.Instance();
					switch(levelLdContext.GameMode)
					{
						case Gameplay.EGameMode.Elimination	:
						{
							// Parse event informatiton
							Gameplay.LevelFlowElimination.EUiNotificationEliminationExtension eEliminationNotification = (Gameplay.LevelFlowElimination.EUiNotificationEliminationExtension)eventData.EnumValue;
							switch(eEliminationNotification)
							{
								case Gameplay.LevelFlowElimination.EUiNotificationEliminationExtension.RoundWin			:
								{
									// The winner comes from the event context's Self. If Self is
									// not an entrant, no text is added and the message ends up
									// invalid.
									GDEntrantObject entrant = eventData.Context.Self as GDEntrantObject;

									if (entrant != null)
									{
										// Determine if this is a match win
										bool	bMatchWin = false;
										Gameplay.LevelFlowElimination		levelFlowElimination = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowElimination;
										// A win during the final round's results counts as a match
										// win, which changes both the loctag and the audio set.
										if(levelFlowElimination != null && levelFlowElimination.IsFinalRoundResults())
										{
											bMatchWin = true;
										}

										// Determine loctag
										string loctag = "lng_elimination_round_win";
										if(bMatchWin)
										{
											loctag = "lng_elimination_round_win_endgame";
										}

										// Determine audio reaction
										Gameplay.GameModeEliminationProperties eliminationProperties = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties() as Gameplay.GameModeEliminationProperties;
										if(eliminationProperties != null)
										{
											if(bMatchWin)
											{
												audioList = eliminationProperties.EventActions.OnGameWonActions;
											}
											else
											{
												audioList = eliminationProperties.EventActions.OnRoundWonActions;
											}
										}

										// Determine colour of message
										int eEnumColour = 3;
										Player.DAOLobby DAOLobby = entrant.Persona.GetDAO<Player.DAOLobby>();
										if(DAOLobby != null)
										{
											eEnumColour += DAOLobby.LobbyIndex;
										}
										eColour = (GameModeMessageControl.EColourState)(eEnumColour);

										// Append the message
										string str = Engine.Localisation.GetTranslation(loctag).ToUpper();
										str	= str.Replace("[NAME]", entrant.Persona.GetName() );
										m_textBuilder.Append(	str );
									}
									break;
								}

								case Gameplay.LevelFlowElimination.EUiNotificationEliminationExtension.RoundDraw			:	
								{
									m_textBuilder.Append(	Engine.Localisation.GetTranslation("lng_elimination_round_draw") );

									Gameplay.GameModeEliminationProperties eliminationProperties = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties() as Gameplay.GameModeEliminationProperties;
									if(eliminationProperties != null)
									{
										// A draw plays the draw actions, but only when elimination
										// properties exist.
										audioList = eliminationProperties.EventActions.OnDrawActions;
									}
								} break;
								
								default:break;
							}
						}	break;

						case Gameplay.EGameMode.Race:
						{ 
							// Parse event informatiton
							Gameplay.LevelFlowRace.EUiNotificationRaceExtension eRaceNotification = (Gameplay.LevelFlowRace.EUiNotificationRaceExtension)eventData.EnumValue;
							switch(eRaceNotification)
							{
								// Race mode only announces the final lap; any other extension
								// value leaves the message empty.
								case Gameplay.LevelFlowRace.EUiNotificationRaceExtension.FinalLap			:	m_textBuilder.Append( Engine.Localisation.GetTranslation("lng_final_lap") );	break;
								default:break; 
							} 
						} 
						break;

						case Gameplay.EGameMode.TutorialRace :
						{
							// Parse event informatiton
							Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension eTutorialRaceNotification = (Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension)eventData.EnumValue;
							switch(eTutorialRaceNotification)
							{
								// Tutorial race mirrors race: only the final lap produces text.
								case Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.FinalLap			:	m_textBuilder.Append( Engine.Localisation.GetTranslation("lng_final_lap") );	break;
								default:break; 
							} 
						} 
						break;
						default: break;
					}
				}

				GameModeMessage gameModeMessage = m_gameModeMessagePool.GetAvailableObject();
				if(gameModeMessage == null)
				{
					m_gameModeMessagePool.Add(new GameModeMessage());
					gameModeMessage = m_gameModeMessagePool.GetAvailableObject();
				}
				
				gameModeMessage.Valid			= m_textBuilder.Length > 0;
				gameModeMessage.MessageVisible	= gameModeMessage.Valid;
				gameModeMessage.Message			= m_textBuilder.ToString();
				gameModeMessage.ColorState		= eColour;
				gameModeMessage.AudioActions	= audioList;
				return gameModeMessage;
			}
		}

		/// <summary>
		/// One context is reused for every audio execution. It is passed by ref, so any changes the
		/// actions make to it carry over to later messages.
		/// </summary>
		GDContext m_defaultContext = new GDContext();

		/// <summary>
		/// Supplies this system's formatter; each call creates a new GameModeMessageFormatter with
		/// its own pool.
		/// </summary>
		protected override MessageFormatter GetmessageFormatter()
		{
			return new GameModeMessageFormatter();
		}

		protected override void OnMessageOpened(NotificationMessage message, NotificationMessageControl control)
		{
			base.OnMessageOpened(message, control);

			GameModeMessage gameModeMessage = message as GameModeMessage;

			// Messages that carry no actions skip execution.
			if( gameModeMessage.AudioActions != null )
			{
				gameModeMessage.AudioActions.Execute( ref m_defaultContext );
			}
		}
	}
}
