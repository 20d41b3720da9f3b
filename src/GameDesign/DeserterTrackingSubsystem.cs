using UnityEngine;
using Engine;
using Gameplay;
using Gameplay.Progression;
using Player;
using UI;

namespace GameDesign
{
	public class DeserterTrackingSubsystem : GameSubsystem
	{
		private static DeserterTrackingSubsystem s_instance;

		private EGameArchetype m_gameArchetype = EGameArchetype.Debug;
		private ELobbyType m_lobbyType;
		/// <summary>
		/// Defaults used when the Deserter Properties asset is missing.
		/// </summary>
		private float m_gracePeriodDuration = 30f;
		private float m_gracePeriodRefreshDuration = 10f;
		private float m_gracePeriodEndTimeStamp;

		public DeserterTrackingSubsystem()
		{
			s_instance = this;
		}

		public static DeserterTrackingSubsystem Instance()
		{
			return s_instance;
		}

		public override void Initialise()
		{
			base.Initialise();

			// Zero means no grace window is open at the start of a match.
			m_gracePeriodEndTimeStamp = 0;

			LevelLoadingContext context = LevelLoadingContext.Instance();
			m_lobbyType = context.LobbyType;
			m_gameArchetype = context.GameArchetype;

			DeserterSystemProperties properties = GameAssetSystem.GetAsset<DeserterSystemProperties>();
			if( properties != null )
			{
				m_gracePeriodDuration = properties.GracePeriodDuration;
				m_gracePeriodRefreshDuration = properties.GracePeriodRefreshDuration;
			}
			else
			{
				Engine.DebugLog.LogError( "Missing Deserter asset, bad day in the woods for someone! *lumberjacks awaits greetings*" );
			}

			PersonaManager pm = PersonaManager.Instance();
			GameLobbyGroup gameLobby = pm != null ? pm.GameLobby : null;
			if( gameLobby != null )
			{
				// Removed again in OnDestroy.
				gameLobby.DisconnectDelegate += OnPersonaDisconnected;
			}
			else
			{
				Engine.DebugLog.LogError( "Game lobby group is null on Initialising, cannot register disconnect handler!" );
			}
		}

		public override void OnDestroy()
		{
			s_instance = null;
			m_gracePeriodEndTimeStamp = 0f;

			PersonaManager pm = PersonaManager.Instance();
			GameLobbyGroup gameLobby = pm != null ? pm.GameLobby : null;
			if( gameLobby != null )
			{
				gameLobby.DisconnectDelegate -= OnPersonaDisconnected;
			}
			else
			{
				Engine.DebugLog.LogError( "Game lobby group is null on Destruction, cannot unregister disconnect handler!" );
			}

			base.OnDestroy();
		}

		public bool ShouldApplyDeserterPenalty()
		{
			// The penalty applies only once the grace window has passed, and never for an invalid
			// game or a host leaving.
			return m_gracePeriodEndTimeStamp - GameTime.LocalTime < 0 && !GameStateLevel.Instance().QuitDueToInvalidGame && GameStateManager.Instance().ErrorId != GameStateManager.Error.ForcedQuitHostLeft;
		}

		public float GetTimeRemaining()
		{
			return m_gracePeriodEndTimeStamp - (float)GameTime.LocalTime;
		}

		private void OnPersonaDisconnected( Persona deserter )
		{
			float now = (float)GameTime.LocalTime;
			// Positive means a grace window is still open with this many seconds left; negative
			// means none.
			float timeSinceLastDesert = m_gracePeriodEndTimeStamp - now;
			bool allowFreeDeserts = UiMatchmaking.Instance().GetFreeQuitEnabled();
			// Free quits are granted only in ranked Battle matches, and only when the matchmaking
			// setting enables them.
			allowFreeDeserts &= m_lobbyType == ELobbyType.Ranked && m_gameArchetype == EGameArchetype.Battle;

			if( allowFreeDeserts )
			{
				// The notification needs a persona; the grace window below is still updated without one.
				if( deserter != null )
				{
					GDEventSystem.Instance().RegisterDeserterNotification( (int)deserter.PersonaID );
				}
				// Let Progression System control deserting for local players due to its requirement to validate handshake
				// depending on the archetype. Basically, if we should check the handshake then we should also consider deserting.
				if( deserter != null && deserter.IsLocalLead )
				{
					ProgressionSystem progSystem = ProgressionSystem.Instance();
					if( progSystem != null )
					{
						// Computed before the window is extended below, so a local quit is judged
						// against the window set by earlier deserters.
						deserter.GetDAO<DAOPlayerProgression>().HandshakeValidationAllowed = !ShouldApplyDeserterPenalty();
						progSystem.ValidateHandshake( deserter );
					}
				}

				// Update timer if this is the first person to desert in a while or if grace period is closing
				if( timeSinceLastDesert < 0f )
				{
					// Example: no open window at time 100 gives an end time of 130 with a 30
					// second duration.
					m_gracePeriodEndTimeStamp = now + m_gracePeriodDuration;
				}
				else if( timeSinceLastDesert < m_gracePeriodRefreshDuration )
				{
					m_gracePeriodEndTimeStamp = now + m_gracePeriodRefreshDuration;
				}
			}
			else if( deserter != null && deserter.IsLocalLead ) // Validate them only if they were not allowed to free desert
			{
				ProgressionSystem progSystem = ProgressionSystem.Instance();
				if( progSystem != null )
				{
					// Both the below need to be true in order for a local player to be deserted
					deserter.GetDAO<DAOPlayerProgression>().HandshakeValidationAllowed = GameStateManager.Instance().ErrorId == GameStateManager.Error.ForcedQuitHostLeft;
					progSystem.ValidateHandshake( deserter );
				}
			}
		}
	}
}
