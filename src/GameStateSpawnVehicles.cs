using UnityEngine;
using Engine;
using Engine.UI;
using Player;
using Gameplay;
using UI;
using Multiplayer;
using UnityEngine.Networking;

// Requires a valid level to be loaded including race streams and commentary streams
public class GameStateSpawnVehicles : GameStateCommon
{
	public enum EState
	{
		Idle,
		Sync,
		Fading,
	}

	/// <summary>
	/// Stages are compared as ints through DAOSyncPoint, so this order is the protocol order shared
	/// by host and clients.
	/// </summary>
	private enum EntrantSpawnStage
	{
		NotInitialised,
		Initialised,
		VehiclesSpawned,
		TimeSync,
		TimeSyncDone,
		AllDone,
	}

	private static GameStateSpawnVehicles s_instance;
	private EState m_state = EState.Idle;

	public GameStateSpawnVehicles()
	{
		s_instance = this;
	}

	public static void SetEntrantSpawnStage( Persona persona, int value )
	{
		DAOSyncPoint dao = persona.GetDAO<DAOSyncPoint>();
		// Only a real change is marked dirty and signalled, so repeated calls with the same stage
		// send no extra network traffic.
		if ( dao.EntrantSpawningSyncPoint != value )
		{
			dao.EntrantSpawningSyncPoint = value;
			dao.MarkAsDesync( Engine.DataAccessSystem.DataAccessPropertyFlags.All );
			persona.TriggerSignalSync( Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_SyncPoints, false );
		}
	}

	public static int GetEntrantSpawnStage( Persona persona )
	{
		DAOSyncPoint dao = persona.GetDAO<DAOSyncPoint>();
		return dao.EntrantSpawningSyncPoint;
	}

	/// <summary>
	/// Stages are read from and written to each persona's DAOSyncPoint through these two callbacks.
	/// </summary>
	private NetworkSyncPoint LocalSyncPoint = new NetworkSyncPoint( SetEntrantSpawnStage, GetEntrantSpawnStage );

	public static GameStateSpawnVehicles Instance()
	{
		return s_instance;
	}

	//
	// GameState

	public override bool InLoading() { return true; }

	public override string GetName()
	{
		return "GameStateSpawnVehicles";
	}

	public override string GetUpdateState()
	{
		return m_state.ToString();
	}

	public override void OnStartActivating(GameState previousState)
	{
		// Calculating profile and entrant data needs to be done along the sync point
		GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.VehicleSpawning);

		LocalSyncPoint.RefreshNetworkState();
		// Announces Initialised straight away; the host will not start spawning until all peers
		// report it.
		LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.Initialised );
		m_state = EState.Sync;
	}

	public override void OnStartDeactivating(GameState nextState)
	{
		SendQuitMessage();

		// State update, get objects ready to start
		if (nextState != GameStateLevel.Instance())
		{
			// If we're not going to the race :( dump all the race data.
			// But if we are, the race fade/pursuit intro cams etc need this data.
			// It will be removed in GameStateLevel when the race begins.
			GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.NetworkedLevel);
			GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.VehicleSpawning);
		}
	}

	public override void UpdateActive()
	{
		if (m_state == EState.Sync)
		{
			GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;

			if (!gameLobby.IsActive)
			{
				UiServer.Instance().TriggerNetworkAutoQuitGame(UiServer.AutoQuitReason.eNetworkError);
			}

			if (GameStateManager.Instance().ErrorId >= GameStateManager.Error.ForcedQuitHostLeft)
			{
				GameState.TriggerStateChange<GameStateUnloadingLevel>();
				m_state = EState.Idle;
			}
		}

		switch (m_state)
		{
			case EState.Idle:
				{
					break;
				}
			case EState.Sync:
				{
					EntrantSystem es = EntrantSystem.Instance();

					// This runs on both host and client, ensuring host entrants check if they need to get profile loading etc
					es.UpdateEntrantSpawningStatus();

					bool isMultiplayer = NetworkManager.singleton.isNetworkActive == true;
					// Without networking this instance acts as the server, driving every stage
					// itself.
					bool isServer = isMultiplayer == false || NetworkServer.active == true;

					// Down here, the code is very simplistic, since we only care if everyone has hit that stage rather than how many individuals there are here.
					// This is inline with the commit() operations on the sync point - all data process should be done.
					// Networking messages do get delayed slightly between hosts and clients, but all entrants should be uniquely identifiably through a map,
					// and synced also, so this should be ok
					LocalSyncPoint.RefreshNetworkState();

					if ( isServer )
					{
						// Host order: Initialised, VehiclesSpawned, TimeSync, TimeSyncDone,
						// AllDone. Each step waits for all peers except the host to reach the
						// matching stage.
						if ( LocalSyncPoint.GetLocalStage() == (int)EntrantSpawnStage.Initialised )
						{
							if ( LocalSyncPoint.AllPeersButHostAcknowledge( (int)EntrantSpawnStage.Initialised ) )
							{
								LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.VehiclesSpawned );
								EntrantSystem.Instance().StartEntrantSpawning();
							}
						}
						else if ( LocalSyncPoint.GetLocalStage() == (int)EntrantSpawnStage.VehiclesSpawned )
						{
							if ( LocalSyncPoint.AllPeersButHostAcknowledge( (int)EntrantSpawnStage.VehiclesSpawned ) )
							{
								LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.TimeSync );
							}
						}
						else if ( LocalSyncPoint.GetLocalStage() == (int)EntrantSpawnStage.TimeSync )
						{
							// Online the host waits for clients to report TimeSyncDone; offline
							// there are no peers, so it advances at once and re-enables time
							// passing.
							if ( isMultiplayer && LocalSyncPoint.AllPeersButHostAcknowledge( (int)EntrantSpawnStage.TimeSyncDone ) )
							{
								LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.TimeSyncDone );
							}
							else if ( !isMultiplayer )
							{
								LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.TimeSyncDone );

								//other sync'd aspects of the frontend turned off time passing - should be safe to turn this on now
								GameTime.Instance().SetNetworkSyncMode(GameTime.ENetSyncMode.Disabled);
							}
						}
						else if ( LocalSyncPoint.GetLocalStage() == (int)EntrantSpawnStage.TimeSyncDone )
						{
							LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.AllDone );
						}
						else if ( LocalSyncPoint.AllPeersAcknowledge( (int)EntrantSpawnStage.AllDone ) )
						{
							TriggerToGame();
							LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.NotInitialised );
						}
					}
					else
					{
						//Client-side code, all clients must follow stages set by server
						if ( LocalSyncPoint.HostHasSet( (int)EntrantSpawnStage.VehiclesSpawned ) )
						{
							if ( LocalSyncPoint.GetLocalStage() != (int)EntrantSpawnStage.VehiclesSpawned )
							{
								if ( es.AreAllEntrantsSpawned() )
								{
									LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.VehiclesSpawned );
								}
							}
						}
						else if ( LocalSyncPoint.HostHasSet( (int)EntrantSpawnStage.TimeSync ) )
						{
							if ( LocalSyncPoint.GetLocalStage() != (int)EntrantSpawnStage.TimeSyncDone )
							{
								LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.TimeSyncDone );
							}
						}
						else if ( LocalSyncPoint.HostHasSet( (int)EntrantSpawnStage.AllDone ) )
						{
							TriggerToGame();
							LocalSyncPoint.SetLocalStage( (int)EntrantSpawnStage.AllDone );
						}
					}

					break;
				}
			case EState.Fading:
				{
					//Wait until the UI is anything but not fully on
					if(EngineUiModule.Instance().IsUIFadeFullyOn())
					{
						GameState.TriggerStateChange<GameStateLevel>();
						m_state = EState.Idle;
					}
					break;
				}
		}
	}

	/// <summary>
	/// Starts the fade and audio outro; the Fading state then waits for the fade to cover the
	/// screen before switching to GameStateLevel.
	/// </summary>
	private void TriggerToGame()
	{
		MP_Loading.TriggerTransitionOffAudio();
		EngineUiModule.Instance().TriggerUIFadeOn();
		m_state = EState.Fading;
	}

}
