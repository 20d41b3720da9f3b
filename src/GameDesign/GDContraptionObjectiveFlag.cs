/*
 * Runs a capture-the-flag objective on top of the objective-object base. When it becomes valid, it
 * works out whether its team is friendly to the local player and picks the matching model and FX
 * set from that. It also caches the capture-the-flag mode properties and registers with a
 * capture-the-flag level flow; it unregisters when it becomes invalid. Vehicles from the other
 * team pick the flag up from base or the ground, and pickup, drop and return each raise event
 * notifications. Every state change and visibility change re-runs the idle and carrying FX
 * toggles.
 */
using UnityEngine;
using System;
using Gameplay;

namespace GameDesign
{
	public class GDContraptionObjectiveFlag : GDContraptionObjectiveObject
	{
		/// <summary>
		/// The values are cast to int and passed as the notification id to
		/// RegisterGameModeObjectNotification.
		/// </summary>
		public enum EUiNotification
		{
			Scored,
			Respawned,
			Returned,
			Stolen,
		}
		
		#region Contraption Properties
		
		/// <summary>
		/// Owning team, compared against vehicle and local-lead teams to decide pickup rights and
		/// which model to show.
		/// </summary>
		[SerializeField]
		protected TeamManager.TeamID			m_teamId;
		
		[Tooltip("Visual representation of the flag for team A")]
		[SerializeField]
		protected GameObject					m_enemyModel;
	
		[Tooltip("Visual representation of the flag for team B")]
		[SerializeField]
		protected GameObject					m_friendlyModel;
		
		[SerializeField]
		protected GDAction						m_playScoreFX;
		
		[SerializeField]
		protected GDContraptionFlagBase			m_baseContraption;
		
		[SerializeField]
		protected float							m_defensiveWaypointsRange = 250.0f;
		
		#region Get/Set
		public TeamManager.TeamID TeamId
		{
			get { return m_teamId; }
		}
		
		public float DefensiveWaypointRange
		{
			get { return m_defensiveWaypointsRange; }
		}
		
		#endregion
		
		#endregion
		
		#region FX Triggers
		
		[Serializable]
		private class TeamFxTriggers
		{
			[SerializeField]
			protected GDAction						m_playIdleFX;
			
			[SerializeField]
			protected GDAction						m_stopIdleFX;
			
			[SerializeField]
			protected GDAction						m_playCarryingFX;
			
			[SerializeField]
			protected GDAction						m_stopCarryingFX;
			
			#region Get/Set
			public GDAction PlayIdleAction
			{
				get { return m_playIdleFX; }
			}
			
			public GDAction StopIdleAction
			{
				get { return m_stopIdleFX; }
			}
			
			public GDAction PlayCarryingAction
			{
				get { return m_playCarryingFX; }
			}
			
			public GDAction StopCarryingAction
			{
				get { return m_stopCarryingFX; }
			}
			#endregion
		}
		
		/// <summary>
		/// The B set is used when the flag is friendly to the local player and the A set when it is
		/// not, as chosen in OnBecomeValid.
		/// </summary>
		[SerializeField]
		private TeamFxTriggers						m_teamAFX = new TeamFxTriggers();
		
		[SerializeField]
		private TeamFxTriggers						m_teamBFX = new TeamFxTriggers();
		
		/// <summary>
		/// Stays null until OnBecomeValid runs, so UpdateFXStates triggers no FX before then.
		/// </summary>
		private TeamFxTriggers						m_teamFx;
		
		#endregion
		
		/// <summary>
		/// Null when the current game mode is not capture the flag; the carrying-state and
		/// respawn-duration getters then fall back to null and zero.
		/// </summary>
		private GameModeCaptureTheFlagProperties	m_properties;
		
		public override void OnBecomeValid()
		{
			base.OnBecomeValid();
			
			// Assignment of the model.
			bool isLocalEntrantFriendly = false;
			
			GDEntrantObject localLead = EntrantSystem.Instance().LocalLeadEntrant;
			
			// With no local lead entrant, a TeamB flag counts as friendly and a TeamA flag as
			// enemy.
			if (localLead != null)
			{
				isLocalEntrantFriendly = (m_teamId == localLead.Team.ID);
			}
			else
			{
				isLocalEntrantFriendly = (m_teamId == TeamManager.TeamID.TeamB);
			}
			
			// Fragile?
			float flagFragileMutator = LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.FlagFragile);
			
			// Only an exact mutator value of 1 zeroes the inherited abandoned duration; any other
			// value leaves it unchanged.
			if (flagFragileMutator == 1.0f)
			{
				m_actualAbandonedDuration = 0.0f;
			}
			
			m_teamFx = (isLocalEntrantFriendly) ? m_teamBFX : m_teamAFX;
			
			// Exactly one of the two models is left active, and m_activeModel points at that one.
			if (isLocalEntrantFriendly)
			{
				m_activeModel = m_friendlyModel;
				m_enemyModel.SetActive(false);
				m_friendlyModel.SetActive(true);
			}
			else
			{
				m_activeModel = m_enemyModel;
				m_enemyModel.SetActive(true);
				m_friendlyModel.SetActive(false);
			}
			
			// Update the game mode related properties.
			GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties();
			
			if (properties is GameModeCaptureTheFlagProperties)
			{
				m_properties = properties as GameModeCaptureTheFlagProperties;
			}
			else
			{
				m_properties = null;
			}
			
			LevelFlow levelFlow = LevelFlow.Instance();
			
			// Registration only happens under a capture-the-flag level flow; OnBecomeInvalid makes
			// the matching unregister call before the base teardown.
			if (levelFlow is LevelFlowCaptureTheFlag)
			{
				LevelFlowCaptureTheFlag levelFlowCature = levelFlow as LevelFlowCaptureTheFlag;
				
				levelFlowCature.RegisterObjectiveContraption(this);
			}
		}

		public override void OnBecomeInvalid()
		{
			LevelFlow levelFlow = LevelFlow.Instance();
			
			if (levelFlow is LevelFlowCaptureTheFlag)
			{
				LevelFlowCaptureTheFlag levelFlowCature = levelFlow as LevelFlowCaptureTheFlag;
				
				levelFlowCature.UnregisterObjectiveContraption(this);
			}
			
			base.OnBecomeInvalid();
		}
		
		protected override void OnStatusChanged(
			GDObjectStatus previousStatus, 
			GDObjectStatus newStatus, 
			GDStatusChangeType statusChangeType, 
			ref GDContext context)
		{
			base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
			
			if (newStatus == GDObjectStatus.Destroyed)
			{
				// A destroyed flag is reported to the game mode as respawned, as it goes back to base.
				GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.Respawned, 0);
			}
		}
		
		/// <summary>
		/// TeamA maps to eTeamA and TeamB to eTeamB; any other team id yields eNone.
		/// </summary>
		public override GDContraptionObjectiveObject.ETeamAffiliation GetCurrentTeamAffiliation()
		{
			ETeamAffiliation ret = ETeamAffiliation.eNone;
			
			switch (m_teamId)
			{
			case TeamManager.TeamID.TeamA : ret = ETeamAffiliation.eTeamA;
				break;
				
			case TeamManager.TeamID.TeamB : ret = ETeamAffiliation.eTeamB;
				break;
				
			default : break;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Does nothing when no score action is assigned.
		/// </summary>
		public void TriggerScoreFX()
		{
			if (m_playScoreFX != null)
			{
				m_playScoreFX.Execute(ref m_context);
			}
		}
		
		/// <summary>
		/// Pickup requires a capture-the-flag level flow and a vehicle from another team. For
		/// example, a TeamA vehicle hitting a TeamB flag that is in base or abandoned takes it,
		/// while a flag already being carried or respawning is ignored.
		/// </summary>
		protected override void OnVehicleCollision(GDVehicleObject vehicle)
		{
			LevelFlowCaptureTheFlag levelFlow = LevelFlow.Instance() as LevelFlowCaptureTheFlag;
			
			if (levelFlow != null)
			{
				if (vehicle.Team.ID != m_teamId)
				{
					if (m_state == EState.eAbandoned || m_state == EState.eInBase)
					{
						PickupObjectiveObject(vehicle.Entrant);
					}
				}
			}
		}

		protected override GDState GetCarryingFlagState()
		{
			return m_properties != null ? m_properties.CarryingFlagState : null;
		}
		
		protected override float GetRespawnDuration()
		{
			return m_properties != null ? m_properties.RespawnDuration : 0.0f;
		}

		#region Notifications
		
		protected override void ReturnToBaseInternal ()
		{
			base.ReturnToBaseInternal();

			// The aggressor is the current courier, or the last courier when no one is carrying
			// the flag now.
			m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
			
			GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)ActiveObjectNotification.FlagReturned, 0);
		}
		
		
		protected override void DropObjectiveObjectInternal ()
		{
			base.DropObjectiveObjectInternal();

			m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
			
			GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)ActiveObjectNotification.FlagDropped, 0);
		}
		
		
		
		protected override void PickupObjectiveObjectInternal (GDEntrantObject entrant)
		{
			base.PickupObjectiveObjectInternal (entrant);
			
			m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
			
			GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)ActiveObjectNotification.FlagTaken, 0);
			
			// The same courier-or-last-courier choice as the aggressor above; stolen is raised
			// only when one of them is set, with the flag's own team as the payload.
			GDEntrantObject target = (m_courrier == null) ? m_lastCourrier : m_courrier;
		
			if (target != null)
			{
				GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.Stolen, (int)m_teamId);
			}
		}
		
		#endregion
			
		#region State Tracking
		
		/// <summary>
		/// FX are updated from newState before base.ChangeState runs, so m_state still holds the
		/// previous state for the abandoned-to-base check below.
		/// </summary>
		protected override void ChangeState(EState newState)
		{
			UpdateFXStates(newState);
			
			switch (newState)
			{
			case EState.eInBase :
				// Returned fires only on a move from abandoned back to base, so a respawn into
				// base or a score never counts as a defence.
				if (m_state == EState.eAbandoned)
				{
					GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.Returned, (int)m_teamId);
				}
				
				break;
			default : break;
			}
			
			
			base.ChangeState(newState);
		}
		
		/// <summary>
		/// Re-evaluates FX after the base toggles visibility, so hiding the model stops both idle
		/// and carrying effects.
		/// </summary>
		protected override void ChangeModelVisibility (bool visible)
		{
			base.ChangeModelVisibility (visible);
			
			UpdateFXStates(m_state);
		}
		
		/// <summary>
		/// Works out two booleans and then fires either the play action or the stop action for
		/// each, skipping any that are unassigned. If the model is hidden, or the state is not one
		/// listed in the switch, both booleans stay false and both stop actions run. For example,
		/// eRespawning executes StopIdle and StopCarrying, while eAbandoned executes PlayIdle and
		/// StopCarrying.
		/// </summary>
		private void UpdateFXStates(EState currentState)
		{
			bool playIdleFx = false;
			bool playCarryingFx = false;

			if (m_modelIsVisible)
			{
				switch (currentState)
				{
				case EState.eInTransit :
					playIdleFx 			= false;
					playCarryingFx 		= true;
					break;
					
				case EState.eUninitialised :
				case EState.eRespawning :
				case EState.eExploding :
					playIdleFx 			= false;
					playCarryingFx 		= false;
					break;
					
				case EState.eInBase :
				case EState.eAbandoned :
					playIdleFx 			= true;
					playCarryingFx 		= false;
					break;
				}
			}
			
			// A stop action runs on every call where its effect is not wanted, even if the effect
			// was already stopped.
			if (m_teamFx != null)
			{
				if (playIdleFx)
				{
					if (m_teamFx.PlayIdleAction != null)
					{
						m_teamFx.PlayIdleAction.Execute(ref m_context);
					}
				}
				else
				{
					if (m_teamFx.StopIdleAction != null)
					{
						m_teamFx.StopIdleAction.Execute(ref m_context);
					}
				}
				
				if (playCarryingFx)
				{
					if (m_teamFx.PlayCarryingAction != null)
					{
						m_teamFx.PlayCarryingAction.Execute(ref m_context);
					}
				}
				else
				{
					if (m_teamFx.StopCarryingAction != null)
					{
						m_teamFx.StopCarryingAction.Execute(ref m_context);
					}
				}
			}
		}
		
		#endregion
	}
}
