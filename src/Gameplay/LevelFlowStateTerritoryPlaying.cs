/*
 * Drives a territory match while it is playing. Each frame the host first checks whether the
 * battle is over. If it is not, the host keeps exactly one territory non-idle by activating the
 * next one whenever all of them are idle: the initial territory first, then random picks that
 * differ from the last one. Every peer, host or not, also tracks the remaining time and raises a
 * notification each time it crosses into a new ten-second step. LevelFlowTerritory queries
 * HasValidTerritory and GetCurrentTerritoryTranform through this state.
 */
using UnityEngine;
using Engine;
using Engine.Audio;
using GameDesign;
using Progression;

namespace Gameplay
{
	public class LevelFlowStateTerritoryPlaying : LevelFlowState
	{
		public LevelFlowStateTerritoryPlaying(LevelFlow levelFlow) : base(levelFlow)
		{
			m_territoryFlow = levelFlow as LevelFlowTerritory;
			m_properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeTerritoryProperties;

			var loadingContext = LevelLoadingContext.Instance();
			m_pointsLimit = loadingContext.PointsLimit;
			// Seeding with the full limit makes the first notification fire as soon as the time
			// drops into a lower ten-second step, e.g. limit 300 and 299 seconds left gives 30
			// versus 29.
			m_lastRemainingTime = loadingContext.TimeLimit;
			m_timeEndCondition = new LevelEndConditionTime(loadingContext.TimeLimit);
		}

		public override void OnEnter(NetworkUtils.Reader activationParameters)
		{
			base.OnEnter(activationParameters);

			// Both indices are reset on every entry, so a restarted match starts its rotation
			// afresh.
			m_lastActiveTerritoryIndex = -1;
			m_initialTerritoryIndex = -1;
		
			UI.UiAudioEventCache uiAudioCache = GameAssetSystem.GetAsset<UI.UiAudioEventCache>();

			if ( uiAudioCache != null && m_properties.TimeRemainingParameter.Length > 0 ) 
			{
				m_timeRemainingParameter = uiAudioCache.GetSoundParameter( m_properties.TimeRemainingParameter );
			}
			
			int territoryCount = m_territoryFlow.Territories.Count;

			// If several territories are flagged as initial, the last one in list order wins
			// because the loop keeps overwriting the index.
			for(int index= 0; index < territoryCount; ++index)
			{
				var territory = m_territoryFlow.Territories[index];

				if ( territory.IsInitialTerritory )
				{
					m_initialTerritoryIndex = index;
				}
			}
		}

		public override void OnLeave()
		{
			base.OnLeave();

			// Timer-stopped actions only run when the state is left during overtime.
			if ( m_levelFlow.OvertimeActive && m_properties != null && m_properties.TimerStoppedActions != null )
			{
				var context = new GDContext();
				m_properties.TimerStoppedActions.Execute( ref context );
			}
		}

		public override void OnUpdate()
		{
			if (IsHost)
			{
				if (IsBattleFinished())
				{
					m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
				}
				else
				{
					// Enforce one territory active a time
					bool activateNextTerritory = true;
					
					int territoryCount = 0;
					territoryCount = m_territoryFlow.Territories.Count;
	
					// Check if we have one territory already active
					if ( m_lastActiveTerritoryIndex > 0 && m_lastActiveTerritoryIndex < territoryCount && m_territoryFlow.Territories[ m_lastActiveTerritoryIndex ].CurrentState != GDContraptionTerritory.EState.eIdle )
					{
						activateNextTerritory = false;
					}
					else 
					{
						// check if another territory is already active, even tought we may think we don't have an active one yet
						for( int territoryIndex = 0; territoryIndex < territoryCount; ++territoryIndex )
						{
							GDContraptionTerritory territory = m_territoryFlow.Territories[ territoryIndex ];
		
							if( territory.CurrentState != GDContraptionTerritory.EState.eIdle )
							{
								activateNextTerritory = false;
								break;
							}
						}
					}
					
					if ( activateNextTerritory )
					{
						// decides next territory to activate
						int nextTerritoryIndex = m_initialTerritoryIndex;
						
						// randomize territory				
						if ( nextTerritoryIndex == -1 )
						{						
							if ( territoryCount > 1 )
							{
								do
								{
									// On the first pick the last index is -1, so any roll is
									// accepted; after that it rerolls until the pick differs from
									// the last territory, and with two or more territories another
									// index always exists.
									nextTerritoryIndex = UnityEngine.Random.Range(0, territoryCount);
								}while ( nextTerritoryIndex == m_lastActiveTerritoryIndex );
							}
							else
							{
								nextTerritoryIndex = 0;
							}
						}
						
						// make sure next territory is different than current one :)
						if ( nextTerritoryIndex == m_lastActiveTerritoryIndex )
						{
							// With a single territory both indices are 0, so the same territory is
							// activated again.
							nextTerritoryIndex = territoryCount - 1;
						}					
					
						m_territoryFlow.Territories[ nextTerritoryIndex ].ActivateTerritory();
						m_lastActiveTerritoryIndex = nextTerritoryIndex;
						// The initial territory is used only once per entry; every later
						// activation comes from the random pick.
						m_initialTerritoryIndex = -1;
					}
				}
			}

			// Runs on every peer, not only the host, so clients raise their own time
			// notifications.
			int seconds = (int)m_timeEndCondition.ComputeTimeRemaining();

			// Integer division groups the seconds into ten-second steps, e.g. 59 and 50 both give
			// 5, so the notification fires at 49 and not in between.
			if ( (m_lastRemainingTime / 10) != (seconds / 10) )
			{
				m_lastRemainingTime = seconds;
				// The value sent is one more than the truncated seconds, e.g. 49 is sent as 50.
				GDEventSystem.Instance().RegisterLevelFlowNotification( (int)LevelFlowNotification.TimeRemaining, m_lastRemainingTime+1 );
			}
		}

		/// <summary>
		/// True when any territory is in a state other than eIdle.
		/// </summary>
		public bool HasValidTerritory()
		{
			int territoryIndex = 0;
			int territoryCount = m_territoryFlow.Territories.Count;
			
			for( ;territoryIndex < territoryCount; territoryIndex++ )
			{
				if (m_territoryFlow.Territories[territoryIndex].CurrentState != GDContraptionTerritory.EState.eIdle )
				{
					break;
				}
			}

			// The loop stops at the first non-idle territory, so an index below the count means
			// one was found; an empty list returns false.
			return (territoryIndex < territoryCount ); 
		}
		
		public GenericTransform GetCurrentTerritoryTranform()
		{
			// A default transform is returned when every territory is idle or the list is empty.
			GenericTransform result = new GenericTransform();
			
			int territoryCount = m_territoryFlow.Territories.Count;
			
			for( int territoryIndex = 0; territoryIndex < territoryCount; territoryIndex++ )
			{
				GDContraptionTerritory territory = m_territoryFlow.Territories[ territoryIndex ];
				
				if( territory.CurrentState != GDContraptionTerritory.EState.eIdle )
				{
					result = new GenericTransform( territory.transform );
					break;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Reaching the points limit always ends the match. Otherwise, outside overtime, an expired
		/// timer ends it only with a unique leader, and a tie switches on overtime while this call
		/// still returns false. During overtime, either a unique leader or an expired timer ends
		/// it.
		/// </summary>
		private bool IsBattleFinished()
		{
			bool result = false;
			int highScore = 0;
			bool highScoreIsUnique = IsHighScoreUnique( out highScore );
			bool timeExpired = IsTimeExpired();

			if( highScore >= m_pointsLimit )
			{
				result = true;
			}
			else
			{
				if(m_levelFlow.OvertimeActive)
				{
					result = highScoreIsUnique || timeExpired;
				}
				else
				{
					if(timeExpired)
					{
						if(highScoreIsUnique)
						{
							result = true;
						}
						else
						{
							m_levelFlow.ActivateOvertime();
						}
					}
				}
			}

			return result;
		}

		private bool IsTimeExpired()
		{
			bool result = false;
			
			if(m_timeEndCondition != null)
			{
				result = m_timeEndCondition.CheckRaceEndCondition();
			}

			return result;
		}

		/// <summary>
		/// Scores start from 0, so all-zero or empty teams give false. Points [3,5,5] give 5 and
		/// false, because the second 5 cancels the lead, while [5,3,3] give 5 and true, because
		/// scores below the top are ignored.
		/// </summary>
		private bool IsHighScoreUnique(out int highestScore)
		{
			highestScore = 0;
			bool result = false;
			int teamCount = m_territoryFlow.TeamEntries.Length;

			for(int teamIndex = 0; teamIndex < teamCount; ++teamIndex)
			{
				LevelFlowTerritory.TeamEntry teamEntry = m_territoryFlow.TeamEntries[teamIndex];
				int points = teamEntry.Points;

				if(points == highestScore)
				{
					result = false;
				}
				else if(points > highestScore)
				{
					highestScore = points;
					result = true;
				}
			}

			return result;
		}

		protected LevelFlowTerritory		m_territoryFlow;
		protected LevelEndConditionTime m_timeEndCondition;

		private GameModeTerritoryProperties m_properties;

		protected int m_lastActiveTerritoryIndex		= -1;
		protected int m_initialTerritoryIndex			= -1;

		protected SoundParameter			m_timeRemainingParameter;

		protected int m_pointsLimit;
		/// <summary>
		/// Last ten-second step that was announced, compared against each frame's remaining
		/// seconds.
		/// </summary>
		protected int m_lastRemainingTime = 0;
	}
}
