/*
 * Collects requests that AI vehicles post about what they want or need and, on each Update, turns
 * them into behaviour changes on the requesting vehicle's battle logic. PostRequest adds to a
 * pending list. ProcessRequests copies that list, handles each entry by its type, and removes the
 * fulfilled ones only after the loop, so unfulfilled requests are retried on the next pass. Two
 * tables persist across passes: vehicles that asked for support, which ProvideSupport reads, and
 * vehicle/pad pairs that claim pressure pads. The removal predicates read m_currentRequest or
 * m_vehicleToRemove, so those fields must be set before the RemoveAll calls that use them.
 */
using UnityEngine;
using Gameplay;

using System;
using System.Collections.Generic;
using Engine.UiCommon;
using GameDesign;

namespace AI
{
	public class Blackboard
	{
		/// <summary>
		/// Holds the target vehicle only while RetractAllRequestsForVehicle runs; both vehicle
		/// predicates compare against it, so it must be non-null whenever they execute.
		/// </summary>
		private GDVehicleObject m_vehicleToRemove = null;
		private Predicate<Request> m_removeVehicleRequestsPredicate = null;
		private Predicate<GDVehicleObject> m_removeVehicleNeedingSupportPredicate = null;
		/// <summary>
		/// The request the processing loop is handling; it is set before the switch so
		/// RemoveCurrentRequestPredicate can match the OffPressurePad requestee.
		/// </summary>
		private Request m_currentRequest;
		private Predicate<Engine.Tuple<GameDesign.GDVehicleObject, GameDesign.GDContraptionObjectPressurePad>> m_removeCurrentRequestPredicate = null;
		
		/// <summary>
		/// Pending requests, at most one per requestee and type, which PostRequest enforces;
		/// entries leave only through RetractRequest or RetractAllRequestsForVehicle.
		/// </summary>
		private List<Request> m_unfulfilledRequests = new List<Request>();
		/// <summary>
		/// Vehicles that posted NeedSupport and have not since posted NoLongerNeedSupport or been
		/// retracted; kept free of duplicates.
		/// </summary>
		private List<GDVehicleObject> m_vehiclesNeedingSupport = new List<GDVehicleObject>();
		/// <summary>
		/// Pressure pad claims, each pairing the vehicle sent to a pad with that pad; OnPressurePad
		/// adds at most one pair per pad UniqueID, and OffPressurePad removes every pair for the
		/// requesting vehicle.
		/// </summary>
		private List<Engine.Tuple<GameDesign.GDVehicleObject, GameDesign.GDContraptionObjectPressurePad>> m_pressurePadsBeingSatOn = new List<Engine.Tuple<GDVehicleObject, GDContraptionObjectPressurePad>>();
		
		/// <summary>
		/// Returns the live list rather than a copy, so callers can change pad claims directly.
		/// </summary>
		public List<Engine.Tuple<GameDesign.GDVehicleObject, GameDesign.GDContraptionObjectPressurePad>> PressurePadsBeingSatOn
		{
			get { return this.m_pressurePadsBeingSatOn; }
		}
    
		/// <summary>
		/// A request whose type has no case in ProcessRequests (None, Goal, NeedTemporaryTarget) is
		/// never retired by the switch; it stays pending until it expires or its vehicle is
		/// retracted, and with no lifetime it stays indefinitely.
		/// </summary>
		public enum ERequestType 
		{
			None = 0,
			Waypoint,
			Goal,
			Heal,
			PointInTerritory,
			StatusOfBomb,
			NeedSupport,
			NoLongerNeedSupport,
			ProvideSupport,
			PointInBombDropZone,
			NeedTemporaryTarget,
			StatusOfFlags,
			ScoreFlag,
			OnPressurePad,
			OffPressurePad
		}
		
		
		/// <summary>
		/// Binds the three removal predicates once, so each RemoveAll call reuses the same
		/// delegate; they read instance fields instead of captured locals.
		/// </summary>
		public Blackboard()
		{
			m_removeCurrentRequestPredicate = new Predicate<Engine.Tuple<GDVehicleObject, GDContraptionObjectPressurePad>>(RemoveCurrentRequestPredicate);
			m_removeVehicleRequestsPredicate = new Predicate<Request>(RemoveSpecificVehiclePredicate);
			m_removeVehicleNeedingSupportPredicate = new Predicate<GDVehicleObject>(RemoveVehicleNeedingSupportPredicate);
		}
    
		public void Update()
		{
			ProcessRequests();
		}
		
		/// <summary>
		/// Scratch buffers reused across passes so a pass does not allocate new lists; both are
		/// cleared at the start of ProcessRequests.
		/// </summary>
		private List<Request> m_fulfilledRequests = new List<Request>(16);
		private List<Request> m_currentRequests = new List<Request>(16);
		
		/// <summary>
		/// A handler retires a request by adding it to m_fulfilledRequests; one that breaks without
		/// doing so leaves the request pending for the next pass, which is how Heal,
		/// PointInTerritory, ProvideSupport and a null AIManager in StatusOfFlags retry.
		/// </summary>
		public void ProcessRequests()
		{
			// Reset and populate our current data buffers
			m_fulfilledRequests.Clear();
			
			m_currentRequests.Clear();
			// Iterating a copy lets handlers call PostRequest, which appends to
			// m_unfulfilledRequests, without changing the list being walked; requests posted here
			// are first seen on the next pass.
			m_currentRequests.AddRange(m_unfulfilledRequests);
			
			int length = m_currentRequests.Count;
			for (int cnt = 0; cnt < length; ++ cnt)
			{
				m_currentRequest = m_currentRequests[cnt];
				
				// Check AI vehicle is still alive...
				if(m_currentRequest.IsValid == false || m_currentRequest.Requestee == null || m_currentRequest.Requestee.IsDestroyed == true)
				{
					// Expired requests, as well as those whose vehicle is gone, are retired
					// without running any handler.
					m_fulfilledRequests.Add(m_currentRequest);
					continue;
				}
				
				// _logic is null when the vehicle's logic is not a VehicleAILogicBattle. Most
				// handlers check for this and retire the request.
				VehicleAILogicBattle _logic = m_currentRequest.Requestee.VehicleAI.AILogic as VehicleAILogicBattle;
				// The AI component itself, read for its CTF role in StatusOfFlags.
				GDVehicleAIComponent requestee = m_currentRequest.Requestee.VehicleAI;
				
				switch(m_currentRequest.RequestType)
				{
					case ERequestType.Heal:
					{
						// A healer ally is preferred over a health pack; if the result is null or
						// names neither, the request stays pending and is retried next pass.
						Potentials.HealingResult result = Potentials.GetBestHealingPotential(m_currentRequest.Requestee);
						
						if(result != null)
						{
							if(result.BestHealingVehicle != null)
							{
								VehicleAILogicBattle other = ( result.BestHealingVehicle.VehicleAI.AILogic as VehicleAILogicBattle);
								other.LocStateSeekingToHealAlly.Setup(m_currentRequest.Requestee);
								other.ChangeLocomotionState(other.LocStateSeekingToHealAlly);
								m_fulfilledRequests.Add(m_currentRequest);
							}
							else if(result.BestHealthPack != null)
							{
								// With no battle logic, the health pack branch leaves the request
								// pending instead of retiring it, unlike most other handlers.
								if(_logic != null)
								{
									_logic.LocStateSeekingHealth.Setup(_logic.LocomotionState);
									_logic.ChangeLocomotionState(_logic.LocStateSeekingHealth);
									m_fulfilledRequests.Add(m_currentRequest);
								}
							}
						}
					}
					break;
					case ERequestType.Waypoint:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						Engine.AIWaypointComponent waypoint = Potentials.GetWaypointPotential(m_currentRequest.Requestee, AIManager.Instance().WaypointsSorted);

						if(waypoint != null)
						{
							// Only a wandering vehicle is redirected; in any other locomotion
							// state the request is retired without changing the target.
							if(_logic.LocomotionState is AILocomotionStateWandering)
							{
								_logic.LocomotionState.SetTarget(null, waypoint.PointOnNavMesh.position);
								_logic.LastUsedWaypoint = waypoint;

								// The path is recalculated only when the wandering state is also a
								// navigating state.
								AILocomotionStateNavigating nav = _logic.LocomotionState as AILocomotionStateNavigating;
								if (nav != null)
								{
									nav.CalculatePathToLocation(_logic.LocomotionState.TargetLocation);
								}
							}
							else
							{
								m_fulfilledRequests.Add(m_currentRequest);
								break;
							}
						}
						else
						{
							// With no waypoint, the vehicle's target is set to itself at its
							// current position.
							_logic.LocomotionState.SetTarget(m_currentRequest.Requestee, m_currentRequest.Requestee.transform.position);
						}
	
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.PointInTerritory:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						GDContraptionTerritory territory = AIManager.Instance().ActiveTerritory;
						
						// With no active territory, or a vehicle that is not capturing further
						// down, the request stays pending and is retried.
						if(territory != null)
						{
							if(territory.ScoringState == GDContraptionTerritory.EScoringState.eNeutral)
							{
								// Assumes exactly two teams: any team that is not TeamA is treated
								// as TeamB's opponent.
								TeamManager.TeamID teamID = (m_currentRequest.Requestee.Team.ID == TeamManager.TeamID.TeamA) ? TeamManager.TeamID.TeamB : TeamManager.TeamID.TeamA;
								var enemies = AIManager.Instance().VehiclesInTerritory(territory, teamID);
								GDVehicleObject enemyInTerritory = null;
							
								// Picks the first live enemy in the order VehiclesInTerritory
								// returns them.
								foreach(GDVehicleObject enemy in enemies)
								{
									if(enemy.IsDestroyed == false)
									{
										enemyInTerritory = enemy;
										break;
									}
								}
							
								if(enemyInTerritory != null)
								{
									_logic.LocStateSeeking.Setup(enemyInTerritory);
									_logic.ChangeLocomotionState(_logic.LocStateSeeking);
									m_fulfilledRequests.Add(m_currentRequest);
									break;
								}
							}
							
							// Expanding by a negative amount shrinks the box around its centre, so
							// each axis loses a quarter of its size; a size of 20 becomes 15, and
							// chosen points fall inside that inner box.
							Bounds localBounds = territory.Bounds;
							localBounds.Expand(-(localBounds.size * 0.25f));
							
							// The point is set only when the vehicle is already capturing;
							// otherwise the request is retried next pass.
							AILocomotionStateCapturingTerritory capturing = _logic.LocomotionState as AILocomotionStateCapturingTerritory;
							if(capturing != null)
							{
								capturing.GotoPointInBounds(territory.transform, localBounds);
								// Stores the target in territory-local space, derived from the
								// world TargetLocation that GotoPointInBounds just set.
								capturing.LocalTargetPosition = territory.transform.InverseTransformPoint(capturing.TargetLocation);
								m_fulfilledRequests.Add(m_currentRequest);
							}
						}
					}
					break;
					case ERequestType.NeedSupport:
					{
						// A repeated NeedSupport from the same vehicle adds nothing but is still
						// retired.
						if(!m_vehiclesNeedingSupport.Contains(m_currentRequest.Requestee))
						{
							m_vehiclesNeedingSupport.Add(m_currentRequest.Requestee);
						}
						
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.NoLongerNeedSupport:
					{
						if(m_vehiclesNeedingSupport.Contains(m_currentRequest.Requestee))
						{
							m_vehiclesNeedingSupport.Remove(m_currentRequest.Requestee);
						}
						
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.ProvideSupport:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						// Filled with every support-seeker on the requestee's team, which can
						// include the requestee itself because it is not excluded.
						m_tempAlliesNeedingSupport.Clear();
						
						for(var i = 0; i < m_vehiclesNeedingSupport.Count; i++)
						{
							if(m_vehiclesNeedingSupport[i].Team.ID == m_currentRequest.Requestee.Team.ID)
							{
								m_tempAlliesNeedingSupport.Add(m_vehiclesNeedingSupport[i]);
							}
						}
						
						// With no ally in need, the request stays pending until it expires.
						if(m_tempAlliesNeedingSupport.Count > 0)
						{
							// Random.Range with int arguments excludes the upper bound, so with 3
							// allies the index is 0, 1 or 2.
							GDVehicleObject ally = m_tempAlliesNeedingSupport[UnityEngine.Random.Range(0, m_tempAlliesNeedingSupport.Count)];
							
							_logic.LocStateSupporting.Setup(ally, AIDefines.c_ctfSupportObjectiveCarrierRange);
							_logic.ChangeLocomotionState(_logic.LocStateSupporting);
							m_fulfilledRequests.Add(m_currentRequest);
						}
					}
					break;
					case ERequestType.StatusOfBomb:
					{
						AIManager manager = AIManager.Instance();
						
						if(manager.Bomb == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						// Spawned and dropped bombs are both sought directly, with the bomb's x
						// half-extent passed to the seek setup.
						if(manager.ActiveObjectState == ActiveObjectNotification.BombSpawned)
						{
							_logic.LocStateSeeking.Setup(manager.Bomb, true, manager.Bomb.Bounds.extents.x, true);
							_logic.ChangeLocomotionState(_logic.LocStateSeeking);
						}
						else if(manager.ActiveObjectState == ActiveObjectNotification.BombTaken)
						{
							// Compares teams: an enemy courier is chased, a requestee that is the
							// courier is sent toward a drop zone, and any other teammate gets a
							// five-second ProvideSupport request.
							if (m_currentRequest.Requestee.Team.ID != manager.Bomb.Courrier.Team.ID)
							{
								_logic.LocStateSeeking.Setup(manager.Bomb.Courrier.Vehicle, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
							else if (m_currentRequest.Requestee.UniqueID == manager.Bomb.Courrier.Vehicle.UniqueID)
							{
								// Posted requests join m_unfulfilledRequests and are handled on
								// the next pass, not this one.
								PostRequest(m_currentRequest.Requestee, ERequestType.PointInBombDropZone);
							}
							else
							{
								// Not relevant to us at this moment in time...
								PostRequest(m_currentRequest.Requestee, ERequestType.ProvideSupport, TimeSpan.FromSeconds(5.0));
							}
						}
						else if(manager.ActiveObjectState == ActiveObjectNotification.BombDropped)
						{
							_logic.LocStateSeeking.Setup(manager.Bomb, true, manager.Bomb.Bounds.extents.x, true);
							_logic.ChangeLocomotionState(_logic.LocStateSeeking);
						}
						else if(manager.ActiveObjectState == ActiveObjectNotification.BombScored)
						{
							// After a score the vehicle returns to wandering unless it is already
							// wandering or idle.
							if (!(_logic.LocomotionState is AILocomotionStateWandering) && !(_logic.LocomotionState is AILocomotionStateIdle))
							{
								_logic.LocStateWandering.Setup(0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateWandering);
							}
						}
						
						// Any other bomb state is retired with no change.
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.PointInBombDropZone:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						AIManager manager = AIManager.Instance();
						
						// Retired at once if the requestee no longer carries the objective.
						if(!manager.IsVehicleCarryingObjective(m_currentRequest.Requestee))
						{
							m_fulfilledRequests.Add(m_currentRequest);
						}
						else
						{
							// A vehicle that is already roaming has its roam state's
							// OnNavigationComplete called instead of being set up again.
							if(_logic.LocomotionState is AILocomotionStateRoamArea)
							{
								(_logic.LocomotionState as AILocomotionStateRoamArea).OnNavigationComplete();
								m_fulfilledRequests.Add(m_currentRequest);
							}
							else
							{
								GDContraptionDropZone dropZone = null;
								TeamManager.TeamID dropZoneTeamId = m_currentRequest.Requestee.Team.ID;
							
								// Takes the first drop zone whose team differs from the
								// requestee's; if every zone matches its team, nothing changes but
								// the request is still retired.
								for(int i = 0; i < manager.BombDropZones.Length; ++ i)
								{
									if(manager.BombDropZones[i].TeamId != dropZoneTeamId)
									{
										dropZone = manager.BombDropZones[i];
										break;
									}
								}
							
								if(dropZone != null)
								{
									_logic.LocStateRoamArea.Setup(dropZone.transform, dropZone.Bounds, 0.0f);
									_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
								}
							
								m_fulfilledRequests.Add(m_currentRequest);
							}
						}
					}
					break;
					case ERequestType.StatusOfFlags:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						AIManager manager = AIManager.Instance();
						
						// A null manager breaks out without retiring, so the request is retried
						// next pass.
						if(manager == null)
						{
							break;
						}
						
						FlagInformation ourFlag = null;
						FlagInformation enemyFlag = null;
						
						// Keeps the first flag of the requestee's team as ourFlag and the first
						// flag of any other team as enemyFlag; later flags are ignored.
						for(int i = 0; i < manager.FlagsInformation.Count; ++ i)
						{
							if(manager.FlagsInformation[i].TeamId == m_currentRequest.Requestee.Team.ID && ourFlag == null)
							{
								ourFlag = manager.FlagsInformation[i];
							}
							else if(manager.FlagsInformation[i].TeamId != m_currentRequest.Requestee.Team.ID && enemyFlag == null)
							{
								enemyFlag = manager.FlagsInformation[i];
							}
						}
						
						// A carrier switches to the carrying state only if it is not already in
						// it, then retires the request and skips the role table below.
						if(manager.IsVehicleCarryingObjective(m_currentRequest.Requestee))
						{
							if(!(_logic.LocomotionState is AILocomotionStateCarryingFlag))
							{
								_logic.LocStateCarryingFlag.Setup(AIDefines.c_ctfDefendFlagRange);
								_logic.ChangeLocomotionState(_logic.LocStateCarryingFlag, true);
							}
							
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						// The rest is a table over our flag state and the enemy flag state (in
						// base, in transit, abandoned, respawning). Each branch picks a behaviour
						// by CTF role; a role other than Defensive or Offensive, or a pair not
						// listed, changes nothing before the request is retired.
						if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase &&
						   enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								// Attackers here do not move now; they post a ProvideSupport
								// request for the next pass, which sends them to a teammate that
								// asked for support.
								PostRequest(m_currentRequest.Requestee, ERequestType.ProvideSupport, TimeSpan.FromSeconds(AIDefines.c_provideSupportRequestLifetime));
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								// Squared distance is compared with a squared range, which avoids
								// a square root. With a range of 10, an enemy flag 8 units from
								// the requestee gives 64 < 100 and is chased; one 12 away gives
								// 144, and the defender stays on its own flag.
								if( (enemyFlag.Flag.transform.position - m_currentRequest.Requestee.transform.position).sqrMagnitude < Mathf.Pow(ourFlag.Flag.DefensiveWaypointRange, 2) )
								{
									_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
									_logic.ChangeLocomotionState(_logic.LocStateSeeking);
								}
								else
								{
									_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
									_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
								}
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								// With the enemy flag respawning, attackers guard that flag's
								// information instead of seeking the flag object.
								_logic.LocStateProtectFlag.Setup(enemyFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								// With our flag in transit, defenders chase the vehicle of its
								// courier.
								_logic.LocStateSeeking.Setup(ourFlag.Flag.Courrier.Vehicle, true, ourFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								// An attacker within the support range of our flag's courier joins
								// the chase; one further away keeps heading for the enemy flag.
								if( (ourFlag.Flag.Courrier.Vehicle.transform.position - m_currentRequest.Requestee.transform.position).sqrMagnitude
									< Mathf.Pow(AIDefines.c_ctfChangeRoleToSupportRange, 2) )
								{
									_logic.LocStateSeeking.Setup(ourFlag.Flag.Courrier.Vehicle, true, ourFlag.Flag.Bounds.extents.x, true);
									_logic.ChangeLocomotionState(_logic.LocStateSeeking);
								}
								else
								{
									_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
									_logic.ChangeLocomotionState(_logic.LocStateSeeking);
								}
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateSeeking.Setup(ourFlag.Flag.Courrier.Vehicle, true, ourFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								PostRequest(m_currentRequest.Requestee, ERequestType.ProvideSupport, TimeSpan.FromSeconds(AIDefines.c_provideSupportRequestLifetime));
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateSeeking.Setup(ourFlag.Flag.Courrier.Vehicle, true, ourFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning)
						{
							// This pair has no role check, so every role chases our flag's
							// courier.
							_logic.LocStateSeeking.Setup(ourFlag.Flag.Courrier.Vehicle, true, ourFlag.Flag.Bounds.extents.x, true);
							_logic.ChangeLocomotionState(_logic.LocStateSeeking);
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								// Defenders roam around our abandoned flag within the defend
								// range.
								_logic.LocStateRoamArea.Setup(ourFlag.Flag.transform, AIDefines.c_ctfDefendFlagRange);
								_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								// Attackers near our flag roam around it using the
								// roam-near-enemy-flag range; distant ones go for the enemy flag.
								if( (ourFlag.Flag.transform.position - m_currentRequest.Requestee.transform.position).sqrMagnitude
									< Mathf.Pow(AIDefines.c_ctfChangeRoleToSupportRange, 2) )
								{
									_logic.LocStateRoamArea.Setup(ourFlag.Flag.transform, AIDefines.c_ctfRoamNearEnemyFlagRange);
									_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
								}
								else
								{
									_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
									_logic.ChangeLocomotionState(_logic.LocStateSeeking);
								}
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateRoamArea.Setup(ourFlag.Flag.transform, AIDefines.c_ctfDefendFlagRange);
								_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								PostRequest(m_currentRequest.Requestee, ERequestType.ProvideSupport, TimeSpan.FromSeconds(AIDefines.c_provideSupportRequestLifetime));
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned)
						{
							 if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateRoamArea.Setup(ourFlag.Flag.transform, AIDefines.c_ctfDefendFlagRange);
								_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateRoamArea.Setup(ourFlag.Flag.transform, AIDefines.c_ctfDefendFlagRange);
								_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								// Attackers near our flag roam around it; distant ones guard the
								// respawning enemy flag's information.
								if( (ourFlag.Flag.transform.position - m_currentRequest.Requestee.transform.position).sqrMagnitude
									< Mathf.Pow(AIDefines.c_ctfChangeRoleToSupportRange, 2) )
								{
									_logic.LocStateRoamArea.Setup(ourFlag.Flag.transform, AIDefines.c_ctfDefendFlagRange);
									_logic.ChangeLocomotionState(_logic.LocStateRoamArea);
								}
								else
								{
									_logic.LocStateProtectFlag.Setup(enemyFlag, 0.0f);
									_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
								}
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInBase)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eInTransit)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								PostRequest(m_currentRequest.Requestee, ERequestType.ProvideSupport, TimeSpan.FromSeconds(AIDefines.c_provideSupportRequestLifetime));
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eAbandoned)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateSeeking.Setup(enemyFlag.Flag, true, enemyFlag.Flag.Bounds.extents.x, true);
								_logic.ChangeLocomotionState(_logic.LocStateSeeking);
							}
						}
						else if(ourFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning &&
								enemyFlag.Flag.CurrentState == GDContraptionObjectiveObject.EState.eRespawning)
						{
							if(requestee.CTFRole == AIManager.CTFRole.Defensive)
							{
								_logic.LocStateProtectFlag.Setup(ourFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
							else if(requestee.CTFRole == AIManager.CTFRole.Offensive)
							{
								_logic.LocStateProtectFlag.Setup(enemyFlag, 0.0f);
								_logic.ChangeLocomotionState(_logic.LocStateProtectFlag);
							}
						}
						
						// Retired whatever the table did, including when no branch matched.
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.ScoreFlag:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						// Unlike the StatusOfFlags carrier path, this enters the carrying state
						// unconditionally, even if already in it, and without the extra argument.
						_logic.LocStateCarryingFlag.Setup(AIDefines.c_ctfDefendFlagRange);
						_logic.ChangeLocomotionState(_logic.LocStateCarryingFlag);
						
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.OnPressurePad:
					{
						if(_logic == null)
						{
							m_fulfilledRequests.Add(m_currentRequest);
							break;
						}
						
						// The pad is read from ExtraItem, so OnPressurePad must be posted with the
						// pad as its extra item.
						GDContraptionObjectPressurePad pad = m_currentRequest.ExtraItem as GDContraptionObjectPressurePad;
						bool found = false;
						
						// A pad counts as claimed if any pair already names it by UniqueID,
						// whichever vehicle holds it.
						for(int i = 0; i < m_pressurePadsBeingSatOn.Count; ++ i)
						{
							if(m_pressurePadsBeingSatOn[i].second.UniqueID == pad.UniqueID)
							{
								found = true;
								break;
							}
						}
						
						// Only the first vehicle to claim a pad is sent to it; later claimants are
						// retired with no change.
						if(!found)
						{
							m_pressurePadsBeingSatOn.Add(new Engine.Tuple<GDVehicleObject, GDContraptionObjectPressurePad>(m_currentRequest.Requestee, pad));
							
							// Passes the pad collider's x size, the pad timer's duration and the
							// current locomotion state to the go-to-point setup.
							_logic.LocStateGoToPoint.Setup(pad.transform.position, pad.GetComponent<Collider>().bounds.size.x, 
								pad.PressurePadContraption.TimerPlayDuration, true, _logic.LocomotionState);
							_logic.ChangeLocomotionState(_logic.LocStateGoToPoint);
						}
						
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
					case ERequestType.OffPressurePad:
					{
						// The predicate reads m_currentRequest, so this removes every pad pair
						// whose vehicle matches this requestee by UniqueID.
						m_pressurePadsBeingSatOn.RemoveAll(m_removeCurrentRequestPredicate);
						m_fulfilledRequests.Add(m_currentRequest);
					}
					break;
				}
			}
			
			// Retirement is deferred to the end of the pass; each request is removed by reference,
			// since Request defines no equality of its own.
			int length2 = m_fulfilledRequests.Count;
			for (int cnt = 0; cnt < length2; ++ cnt)
			{
				RetractRequest(m_fulfilledRequests[cnt]);
			}
		}
		
		/// <summary>
		/// One pending request: who asked, what for, when, for how long, and an optional payload.
		/// </summary>
		class Request
		{
			private GDVehicleObject m_requestee;
			private ERequestType m_requestType;
			/// <summary>
			/// Stamped in UTC at construction; together with m_expireAfter it fixes the expiry
			/// time.
			/// </summary>
			private DateTime m_timeOfRequest;
			/// <summary>
			/// Null means the request never expires.
			/// </summary>
			private TimeSpan? m_expireAfter;
			/// <summary>
			/// Untyped payload; OnPressurePad reads it as the pad.
			/// </summary>
			private object m_extraItem;
			
			public Request(GDVehicleObject requestee, ERequestType requestType, TimeSpan? RequestLifeTime, object extraItem = null)
			{
				m_requestee = requestee;
				m_requestType = requestType;
				m_timeOfRequest = TimeFormatter.ForceGetUTCTime();
				m_expireAfter = RequestLifeTime;
				m_extraItem = extraItem;
			}
			
			public GDVehicleObject Requestee
			{
				get
				{
					return m_requestee;
				}
				
				set
				{
					m_requestee = value;
				}
			}
			
			public ERequestType RequestType
			{
				get
				{
					return m_requestType;
				}
				
				set
				{
					m_requestType = value;
				}
			}

			public DateTime TimeOfRequest { get { return m_timeOfRequest; } }
			
			public object ExtraItem
			{
				get { return m_extraItem; }
			}
			
			public bool IsValid
			{
				get
				{
					// A request is valid only strictly before its creation time plus its lifetime:
					// one made at T with a 5 second lifetime is invalid from T+5s onward.
					return m_expireAfter == null || TimeFormatter.ForceGetUTCTime() < m_timeOfRequest.Add( m_expireAfter.Value );
				}
			}
		}
				
		/// <summary>
		/// Posting is idempotent per vehicle and type: if a matching request is pending, the new
		/// one is dropped and the old lifetime and extra item are kept. The vehicle is compared by
		/// reference here, not by UniqueID as in the removal predicates.
		/// </summary>
		public void PostRequest(GDVehicleObject requestee, ERequestType requestType, TimeSpan? requestLifeTime = null, object extraItem = null)
		{
			bool found = false;
			
			for(int i = 0; i < m_unfulfilledRequests.Count; ++ i)
			{
				if(m_unfulfilledRequests[i].Requestee == requestee && m_unfulfilledRequests[i].RequestType == requestType)
				{
					found = true;
					break;
				}
			}
			
			if(!found)
			{
				m_unfulfilledRequests.Add( new Request(requestee, requestType, requestLifeTime, extraItem) );
			}
		}

		private void RetractRequest(Request request)
		{
			m_unfulfilledRequests.Remove(request);
		}
    
		/// <summary>
		/// Sets the shared field only for the two RemoveAll calls and clears it afterwards; pad
		/// claims in m_pressurePadsBeingSatOn are not touched here.
		/// </summary>
		public void RetractAllRequestsForVehicle(GDVehicleObject requestee)
		{
			m_vehicleToRemove = requestee;
			m_unfulfilledRequests.RemoveAll(m_removeVehicleRequestsPredicate);
			m_vehiclesNeedingSupport.RemoveAll(m_removeVehicleNeedingSupportPredicate);
			m_vehicleToRemove = null;
		}
		
		/// <summary>
		/// Matches pad pairs by vehicle UniqueID against m_currentRequest, so it gives meaningful
		/// results only while ProcessRequests is handling a request.
		/// </summary>
		private bool RemoveCurrentRequestPredicate(Engine.Tuple<GDVehicleObject, GDContraptionObjectPressurePad> entry)
		{
			return entry.first.UniqueID == m_currentRequest.Requestee.UniqueID;
		}
		
		private bool RemoveSpecificVehiclePredicate(Request request)
		{
			return request.Requestee.UniqueID == m_vehicleToRemove.UniqueID;
		}
		
		private bool RemoveVehicleNeedingSupportPredicate(GDVehicleObject vehicle)
		{
			return vehicle.UniqueID == m_vehicleToRemove.UniqueID;
		}
		
		/// <summary>
		/// Scratch list for ProvideSupport, cleared before each use.
		/// </summary>
		private List<GDVehicleObject> m_tempAlliesNeedingSupport = new List<GDVehicleObject>(12);
	}
}
