/*
 * Records which entrants contributed to the destruction of the owning object, and turns that
 * record into kill, assist and death stats. Damage and buff or debuff support are logged as timed
 * actions in a Current list, and the frame update expires them. On destruction, the relevant
 * entries are copied into a LastDeath list with one entry per instigator where possible.
 * NotifyKill then raises feedback events and updates stats from that list. For vehicles, the
 * locally controlled copy writes LastDeath into the Destroyed status payload and remote copies
 * read it back, so remote copies skip local tracking and only forward what they received.
 */
using UnityEngine;
using System;
using Engine;
using Engine.Audio;
using Gameplay;
using Player;
using System.Collections.Generic;

namespace GameDesign
{
	[Engine.DebugLogOptions(16218007, typeof(GDActionTrackingComponent), ShowLog=DebugEntryManager.ShowLogMode.On, ShowTimeStamp=false, ShowHierarchyIndicator=true, ShowPropertyLayout=true)]
	public class GDActionTrackingComponent : GDComponent
	{
		#region Constructor & Deconstructors
		public GDActionTrackingComponent()
		{

		}
		#endregion

		#region GDComponent Interface

		/// <summary>
		/// Must run before any other member: it allocates both span lists, loads
		/// ActionTrackingProperties (which supply RelevancyTime and SupportHealState) and hooks the
		/// per-frame update, level restart and destruction events.
		/// </summary>
		public override void InitialiseComponent( GDObject self )
		{
			base.InitialiseComponent(self);

			// allocate data
			int numActionSpanTimes = EnumUtils.Count<ActionSpanTime>();

			// One list per ActionSpanTime value, indexed by the enum's integer value, so Current
			// is slot 0 and LastDeath is slot 1.
			m_actions = new List<Action>[numActionSpanTimes];
			for( int i = 0; i < numActionSpanTimes; i++ )
			{
				m_actions[i] = new List<Action>();
			}

			// register to events
			self.OnUpdateComponent       += UpdateComponent;
			self.OnRestartLevelFlow      += OnRestartLevelFlow;
			self.OnObjectDestroyed       += OnDestroyObject;

			// update data
			m_properties = GameAssetSystem.GetAsset<ActionTrackingProperties>();

			// subscribe vehicle notifications
			GDVehicleObject vehicle = self as GDVehicleObject;
			// Only vehicles receive damage notifications and the Destroyed payload handlers; other
			// objects only get actions added through the public calls.
			if( vehicle != null )
			{
				GDHealthComponent healthComponent = vehicle.GetGameplayComponent<GDHealthComponent>();
				if( healthComponent != null )
				{
					healthComponent.OnDamageDealtDelegate += OnDamageDealt;
				}

				// The same serializer and deserializer pair is removed in OnDestroyComponent, so
				// both registrations must keep using the Destroyed status.
				vehicle.RegisterCustomPayloadHandler( GDObjectStatus.Destroyed, OnSerializeDestroyedCustomPayload, OnDeserializeDestroyedCustomPayload ); 
			}

		}

		public override void OnDestroyComponent()
		{
			GDVehicleObject vehicle = m_self as GDVehicleObject;

			// unsubscribe vehicle notifications
			if( vehicle != null )
			{
				vehicle.UnregisterCustomPayloadHandler( GDObjectStatus.Destroyed, OnSerializeDestroyedCustomPayload, OnDeserializeDestroyedCustomPayload );
			}
		}

		/// <summary>
		/// Counts each Current action's timer down by frame time and drops expired ones, so an
		/// entrant only stays relevant while AddAction keeps refreshing it within RelevancyTime.
		/// LastDeath entries are never aged here.
		/// </summary>
		public void UpdateComponent()
		{
			float dt = Time.deltaTime;

			List<Action> actions = m_actions[(int)ActionSpanTime.Current];
			int numActions = actions.Count;
			for( int i = 0; i < numActions; i++ )
			{
				Action action = actions[i];

				action.m_timer -= dt;
				if( action.m_timer <= 0.0f)
				{
					// Removing shifts later entries down, so i and the count step back to revisit
					// that slot. With timers [0.1, 2.0] and dt 0.2, the first entry is removed and
					// the 2.0 entry, now at index 0, is checked next.
					actions.RemoveAt(i);
					i--;
					numActions--;
				}
			}
		}
		#endregion

		#region Public Interface
		/// <summary>
		/// Empties both Current and LastDeath, so no contribution carries over into a restarted
		/// level.
		/// </summary>
		public void OnRestartLevelFlow()
		{
			// clear all actions
			int numActionSpanTimes = EnumUtils.Count<ActionSpanTime>();
			for( int i = 0; i < numActionSpanTimes; i++ )
			{
				m_actions[i].Clear();
			}
		}

		public void OnDestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
		{
			// On a remote copy, LastDeath holds whatever OnDeserializeDestroyedCustomPayload
			// rebuilt, and Current is never filled here because FindAction and OnDamageDealt
			// refuse to work on it.
			if (!IsLocallyControlled)
			{
				// this is a GD object that we didn't locally initiate the destruction of... so we presumably heard about it somehow from MissionControl
				// in that case take into account any damage trackinng we've seen locally and just forward it onto the MC
				
				NotifyKill();
				
				return;
			}

			// When this ends up true, LastDeath is cleared but not refilled, so NotifyKill only
			// records the victim's death.
			bool keepCurrentActions = false; // whether we should keep the current damage tracking actions to report them as "last death" relevant actions

			GDObject aggressor = context.CurrentAggressor;
			if( aggressor == null )
			{
				// self destruction
			}
			else
			{
				GDEntrantObject killerEntrant = aggressor.Context.Owner;

				if( killerEntrant == null )
				{
					// non entrant object caused the kill...

					GDContraptionObject contraption = aggressor as GDContraptionObjectiveBomb;
					if( contraption != null )
					{
						keepCurrentActions = true;
					}

					// Credits a kill by a non-entrant object to the entrant with the most recently
					// refreshed DamageAssist action. If nobody damaged this object, no action is
					// added.
					killerEntrant = findMostRelevantInstigator();
					if( killerEntrant != null )
					{
						AddAction( ActionSpanTime.Current, killerEntrant, ActionTrackingSystem.ActionType.Environmental, 0.0f );
					}
				}
				else
				{
					// player killed it

					AddAction( ActionSpanTime.Current, killerEntrant, ActionTrackingSystem.ActionType.FinalBlow, 0.0f );
				}
			}

			// Cleared before the copy so that entries from an earlier death cannot be reported
			// again.
			List<Action> lastDeathRelevantActions = m_actions[(int)ActionSpanTime.LastDeath];
			lastDeathRelevantActions.Clear(); // clear last relevant actions ahead of copy

			if( !keepCurrentActions )
			{
				// update last relevant actions from the currently recorded death relevant actions, trying to keep just one per player 

				GDEntrantObject selfEntrant = m_self.Context.Owner;

				// copy and discard friendly fire
				List<Action> actions = m_actions[(int)ActionSpanTime.Current];
				int numActions = actions.Count;
				int numPrevRelevantActions = 0;
				for( int i = 0; i < numActions; i++ )
				{
					Action action = actions[i];

					// Skips actions whose instigator is on the victim's team. A victim with no
					// team keeps every action.
					if( selfEntrant.Team != null && selfEntrant.Team == action.m_instigator.Team )
					{
						continue; // friendly fire
					}

					numPrevRelevantActions = lastDeathRelevantActions.Count;
					bool foundExisting = false;
					// Deduplicates by instigator. If the stored entry's ActionType has a higher
					// numeric value than the incoming one, it is overwritten with the incoming
					// type and value. Otherwise the stored entry stands. Example: stored 2 and
					// incoming 1 gives an entry of type 1; stored 1 and incoming 2 keeps type 1.
					for( int j = 0; j < numPrevRelevantActions; j++ )
					{
						Action lastDeathRelevantAction = lastDeathRelevantActions[j];

						if( lastDeathRelevantAction.m_instigator == action.m_instigator )
						{
							if( lastDeathRelevantAction.m_type > action.m_type )
							{
								// The value is replaced, not summed, so the entry carries only the
								// preferred action's amount.
								lastDeathRelevantActions[j].m_instigator = action.m_instigator;
								lastDeathRelevantActions[j].m_type       = action.m_type;
								lastDeathRelevantActions[j].m_value      = action.m_value;
								foundExisting = true;
								break;
							}

							foundExisting = true;
						}
					}

					if( !foundExisting )
					{
						// No entry for this instigator exists yet, so AddAction appends one. Its
						// value starts at 0 and gains action.m_value, which leaves an exact copy.
						AddAction( ActionSpanTime.LastDeath, action.m_instigator, action.m_type, action.m_value );
					}
				}
			}

			// Also reached for self destruction, when only the copied Current actions, if any, are
			// credited.
			NotifyKill();

		}

		/// <summary>
		/// Only the locally controlled copy records actions. The aggressor's owner gets a
		/// DamageAssist carrying the HP lost. Owners of aggressors behind active buffs or the
		/// support heal state on the aggressor, and owners behind active debuffs on this object,
		/// each get a Support action.
		/// </summary>
		public void OnDamageDealt( ref GDContext context, float hpLoss )
		{
			if (!IsLocallyControlled)
				return;
			
			GDObject aggressor = context.CurrentAggressor;
			if( aggressor != null )
			{
				GDEntrantObject aggressorEntrant = aggressor.Context.Owner;

				if( aggressorEntrant != null )
				{
					// add damage relevant action

					AddAction( ActionSpanTime.Current, aggressorEntrant, ActionTrackingSystem.ActionType.DamageAssist, hpLoss );


					// add support damage relevant actions from any buffing damage source (caused by same aggressor) or support heal

					GDStatesComponent aggressorStates = aggressor.GetGameplayComponent<GDStatesComponent>();
					if( aggressorStates )
					{
						var genericStates = aggressorStates.StateInstances;
						var genericStatesEnumerator = genericStates.GetEnumerator();

						while( genericStatesEnumerator.MoveNext() )
						{
							var genericStateKeyVal = genericStatesEnumerator.Current;
							GDStateInstance genericStateInstance = genericStateKeyVal.Value;
							GDState genericState = genericStateKeyVal.Key;

							// States must be active and be a buff of either kind, or be the
							// configured support heal state.
							if( genericStateInstance.IsActive && ( genericState.Type == GDStateType.RemovableBuff || genericState.Type == GDStateType.UnremovableBuff || genericState == m_properties.SupportHealState ) )
							{
								// get aggressors for buff states...
								List<GDObject> stateAggressors = genericStateInstance.AggressorList;
								for( int i = stateAggressors.Count, j = 0; j < i; ++j )
								{
									GDObject stateAggressor = stateAggressors[j];
									if( stateAggressor != null )
									{
											GDEntrantObject stateAggressorEntrant = stateAggressor.Context.Owner;
											if( stateAggressorEntrant != null )
											{
												// Support actions carry no value, so repeats only
												// refresh the timer.
												AddAction( ActionSpanTime.Current, stateAggressorEntrant, ActionTrackingSystem.ActionType.Support, 0.0f );
											}
									}
								}
							}
						}
					}
				}
			}

			// add support damage relevant actions from any removable debuff state

			GDStatesComponent selfStates = m_self.GetGameplayComponent<GDStatesComponent>();
			// This debuff pass runs even when the hit had no aggressor.
			if( selfStates )
			{
				var genericStates = selfStates.StateInstances;
				var genericStatesEnumerator = genericStates.GetEnumerator();

				while( genericStatesEnumerator.MoveNext() )
				{
					var genericStateKeyVal = genericStatesEnumerator.Current;
					GDStateInstance genericStateInstance = genericStateKeyVal.Value;
					GDState genericState = genericStateKeyVal.Key;

					if( genericStateInstance.IsActive && ( genericState.Type == GDStateType.RemovableDebuff || genericState.Type == GDStateType.UnremovableDebuff ) )
					{
						// get aggressors for debuff states...
						List<GDObject> stateAggressors = genericStateInstance.AggressorList;
						for( int i = stateAggressors.Count, j = 0; j < i; ++j )
						{
							GDObject stateAggressor = stateAggressors[j];
							if( stateAggressor != null )
							{
									GDEntrantObject stateAggressorEntrant = stateAggressor.Context.Owner;
									if( stateAggressorEntrant != null )
									{
										AddAction( ActionSpanTime.Current, stateAggressorEntrant, ActionTrackingSystem.ActionType.Support, 0.0f );
									}
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// A null actionType matches any type. Remote copies always get null back for Current, so
		/// AddAction on them always appends a new entry there.
		/// </summary>
		public Action FindAction( ActionSpanTime spanTime, GDEntrantObject instigator, ActionTrackingSystem.ActionType? actionType )
		{
			if (!IsLocallyControlled && spanTime == ActionSpanTime.Current)
				return null;
			
			Action action = null;

			List<Action> actions = m_actions[(int)spanTime];
			int numActions = actions.Count;
			for( int i = 0; i < numActions; i++ )
			{
				Action iterAction = actions[i];

				if( iterAction.m_instigator == instigator )
				{
					// The first match in list order wins. Current can hold several entries for one
					// instigator with different types, so a given type selects exactly one of
					// them.
					if( actionType != null && actionType.GetValueOrDefault() != iterAction.m_type )
					{
						continue;
					}

					action = iterAction;
					break;
				}
			}

			return action;
		}

		/// <summary>
		/// Ignores a null instigator. An existing entry with the same instigator and type is
		/// reused, its timer reset to RelevancyTime and value added. Otherwise a new entry is
		/// appended with a value of 0 before the add.
		/// </summary>
		public void AddAction( ActionSpanTime spanTime, GDEntrantObject instigator, ActionTrackingSystem.ActionType actionType, float value )
		{
			if( instigator == null )
			{
				return;
			}

			Action action = FindAction( spanTime, instigator, actionType );
			if( action == null )
			{
				// nobody registered...
				action               = new Action();
				action.m_instigator  = instigator;
				action.m_type        = actionType;
				action.m_value       = 0.0f;

				m_actions[(int)spanTime].Add( action );
			}

			// update stuff
			action.m_timer        = m_properties.RelevancyTime;
			action.m_value       += value;
		}

		/// <summary>
		/// For each LastDeath entry, points the instigator's context at the victim, raises a
		/// feedback event keyed by the action type and, outside tutorial lobbies, counts
		/// Environmental or FinalBlow as a kill and DamageAssist or Support as an assist. Other
		/// types raise the event only. The victim's death count rises once per call.
		/// </summary>
		public void NotifyKill()
		{
			GDEntrantObject victim         = m_self.Context.Owner;

			List<Action> lastDeathRelevantActions = m_actions[(int)ActionSpanTime.LastDeath];
			int numLastDeathRelevantActions = lastDeathRelevantActions.Count;
			for( int i=0; i < numLastDeathRelevantActions; i++ )
			{
				Action action       = lastDeathRelevantActions[i];

				GDContext providerGameplayContext      = action.m_instigator.Context;
				providerGameplayContext.CurrentTarget  = victim;
				providerGameplayContext.Self           = action.m_instigator;

				GDEventSystem gdEventSystem = GDEventSystem.Instance();

				gdEventSystem.RegisterActionFeedbackEvent( ref providerGameplayContext, (int)action.m_type );

				if( LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Tutorial )
				{
					DAOPlayerStats playerStatsDAO = action.m_instigator.Persona.GetDAO<DAOPlayerStats>();

					switch( action.m_type )
					{
					case ActionTrackingSystem.ActionType.Environmental:
					case ActionTrackingSystem.ActionType.FinalBlow:
						playerStatsDAO.NumberOfKills += 1;
						playerStatsDAO.NumberOfKillsInEvent += 1;
						break;

					case ActionTrackingSystem.ActionType.DamageAssist:
					case ActionTrackingSystem.ActionType.Support:
						playerStatsDAO.NumberOfAssists += 1;
						playerStatsDAO.NumberOfAssistsInEvent += 1;
						break;
					}
				}
			}



			if( LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Tutorial )
			{
				var deathPlayerStatsDAO = victim.Persona.GetDAO<DAOPlayerStats>();

				deathPlayerStatsDAO.NumberOfDeaths += 1;
				deathPlayerStatsDAO.NumberOfDeathsInEvent += 1;
			}
		}

		/// <summary>
		/// Picks the DamageAssist action with the largest remaining timer. A tie keeps the earlier
		/// entry, and the result is null when there is none.
		/// </summary>
		public GDEntrantObject findMostRelevantInstigator()
		{
			List<Action> actions = m_actions[(int)ActionSpanTime.Current];
			int numActions = actions.Count;
			Action mostRelevantAction = null;

			for( int i = 0; i < numActions; i++ )
			{
				Action action = actions[i];

				if( action.m_type == ActionTrackingSystem.ActionType.DamageAssist )
				{
					if( mostRelevantAction == null || mostRelevantAction.m_timer < action.m_timer )
					{
						mostRelevantAction = action;
					}
				}
			}

			return mostRelevantAction != null ? mostRelevantAction.m_instigator : null;
		}

		/// <summary>
		/// Gives the instigator's recorded damage as a fraction of the vehicle's MaxHP. For
		/// example, 250 damage on 1000 MaxHP gives 0.25, and 1200 is clamped to 1. The result is 0
		/// for non-vehicles, and also when deduplication left that instigator with a different
		/// type.
		/// </summary>
		public float ComputeKillParticipationPercentage( GDEntrantObject instigator )
		{
			GDVehicleObject vehicle = m_self as GDVehicleObject;
			if( vehicle != null )
			{
				Action pseudoKillAction = FindAction( ActionSpanTime.LastDeath, instigator, ActionTrackingSystem.ActionType.DamageAssist );
				if( pseudoKillAction != null )
				{
					return Mathf.Clamp01( pseudoKillAction.m_value / vehicle.VehicleHealth.MaxHP );
				}
			}

			return 0.0f;
		}

		/// <summary>
		/// Wire layout: an Int32 count, then for each entry the instigator object, the type as a
		/// byte and the value as a float. OnDeserializeDestroyedCustomPayload reads the same fields
		/// in the same order.
		/// </summary>
		public void OnSerializeDestroyedCustomPayload( NetworkUtils.Writer writer )
		{
			if( IsLocallyControlled )
			{
				// send last death relevant actions
				List<Action> lastDeathRelevantActions = m_actions[(int)ActionSpanTime.LastDeath];
				int numLastDeathRelevantActions = lastDeathRelevantActions.Count;
				writer.Write( numLastDeathRelevantActions );
				for( int i = 0; i < numLastDeathRelevantActions; i++ )
				{
					Action action = lastDeathRelevantActions[i];

					writer.Write( action.m_instigator );
					writer.Write( (byte)action.m_type );
					writer.Write( action.m_value );
				}
			}
		}

		/// <summary>
		/// Remote copies rebuild LastDeath through AddAction. Instigators that do not resolve to a
		/// GDEntrantObject are dropped, and entries sharing an instigator and type are summed.
		/// </summary>
		public void OnDeserializeDestroyedCustomPayload( NetworkUtils.Reader reader )
		{
			if( !IsLocallyControlled )
			{
				// receive last death relevant actions
				List<Action> lastDeathRelevantActions = m_actions[(int)ActionSpanTime.LastDeath];
				lastDeathRelevantActions.Clear();

				int numLastDeathRelevantActions = reader.ReadInt32();
				for( int i = 0; i < numLastDeathRelevantActions; i++ )
				{
					GDEntrantObject instigator               = reader.ReadGDObject() as GDEntrantObject;
					ActionTrackingSystem.ActionType type     = (ActionTrackingSystem.ActionType)reader.ReadByte();
					float value                              = reader.ReadSingle();

					AddAction( ActionSpanTime.LastDeath, instigator, type, value );
				}
			}
		}
		#endregion

		#region Internal Data Types

		/// <summary>
		/// The integer values double as indices into m_actions.
		/// </summary>
		public enum ActionSpanTime
		{
			Current    = 0,
			LastDeath  = 1
		}

		/// <summary>
		/// m_value accumulates HP lost for DamageAssist. m_timer holds the seconds of relevancy
		/// left, but it only counts down while the action sits in Current.
		/// </summary>
		public class Action
		{
			public GDEntrantObject           m_instigator;
			public ActionTrackingSystem.ActionType  m_type;
			public float                m_value;
			public float                m_timer;
		}
		#endregion

		#region Internal Members

		/// <summary>
		/// Holds two lists, indexed by ActionSpanTime.
		/// </summary>
		private List<Action>[]               m_actions;

		private ActionTrackingProperties     m_properties;

		#endregion
	}
}
