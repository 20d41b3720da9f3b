using UnityEngine;
using Engine;
using Engine.UI;
using Player;
using Gameplay;
using Multiplayer;
using UI;
using GameDesign;
using Engine.Audio;
using Engine.DataAccessSystem;
using System;
using UnityEngine.Networking;

// Requires a valid context containing a valid course name, NOT the frontend course! Typically coming from any of the GameStateLoadingFrontend...() methods
public class GameStateLoadingLevel : GameStateCommon
{
	/// <summary>
	/// Counts seconds spent in the Sync state; reset to zero each time Loading hands over to Sync.
	/// </summary>
	private float m_syncTimer = 0;
	//currently loading the assets for the race
	public enum EState
	{
		Idle,
		Loading,
		Sync,
		Fading
	}

	private static GameStateLoadingLevel s_instance;
	private EState m_state = EState.Idle;
	/// <summary>
	/// The host gives up waiting and kicks unloaded members after this many seconds, while clients
	/// wait longer (120) so the host normally acts first.
	/// </summary>
	private readonly float m_hostTimeToWaitForSync = 100f;
	private readonly float m_clientTimeToWaitForSync = 120f;

	public GameStateLoadingLevel()
	{
		s_instance = this;
	}

	public static GameStateLoadingLevel Instance()
	{
		return s_instance;
	}

	//
	// GameState

	public override bool InLoading() { return true; }

	public override string GetName()
	{
		return "GameStateLoadingLevel";
	}

	public override string GetUpdateState()
	{
		return m_state.ToString();
	}

	public override void OnStartActivating(GameState previousState)
	{
		//stop the keep alives of the game rooms while loading
		PersonaManager.Instance().GameLobby.SetKeepAlivesEnabled(false);
		PersonaManager.Instance().FrontendLobby.SetKeepAlivesEnabled(false);

		//switch on the required subsystems
		GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.LevelIncludingLoading);

		//load the ingame UI
		EngineUiModule.Instance().LoadGroups(UiLoadingGroup.ELoadGroup.InGame);

		// don't use the force load version because we now have assets
		// shared between the front end and in game scenes so we assume that
		// the in game level will always change
		if (!LevelManager.Instance().IsLevelLoaded())
		{
			// Wait for the level to load. Check in update.
			LevelManager.Instance().LoadLevelFromContext();
		}

		// Start loading the vehicles.
		VehicleLoaderModule.Instance().StartLoadingVehicles();

		// Request audio banks that require loading
		AudioSystem.Instance().m_bankManager.RequestDynamicBankLoading();

		// Load race audio flow
		AudioSystem.Instance().m_flowManager.StartFlow(FlowType.Loading);

		// Load race audio music
		AudioSystem.Instance().m_musicManager.StartMusic(MusicType.LoadingToRace, false);

		// Set last so UpdateActive only starts polling once every load request above has been
		// issued.
		m_state = EState.Loading;
	}

	public override void OnStartDeactivating(GameState nextState)
	{
		// Running this causes a noticeable framerate dip.
		System.GC.Collect();

		//we are leaving this state so go back to allow the game rooms to update as normal
		GameSubsystemManager.Instance().StartNetworking();
		PersonaManager.Instance().GameLobby.SetKeepAlivesEnabled(true);
		PersonaManager.Instance().FrontendLobby.SetKeepAlivesEnabled(true);

		// Runs after keep-alives are back on, so the quit message goes out with networking
		// restored.
		SendQuitMessage();
	}

	public override void UpdateCommon()
	{
		s_loadingTimer += Time.deltaTime;
	}

	public override void UpdateActive()
	{
		// Lobby loss or a forced-quit error is only checked while syncing; during Loading these
		// errors are not acted on here.
		if (m_state == EState.Sync)
		{
			GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;

			if (!gameLobby.IsActive)
			{
				UiServer.Instance().TriggerNetworkAutoQuitGame(UiServer.AutoQuitReason.eNetworkError);
			}

			// Any error at or above ForcedQuitHostLeft aborts straight to unloading, and
			// Idle stops the switch below from advancing the sync.
			if (GameStateManager.Instance().ErrorId >= GameStateManager.Error.ForcedQuitHostLeft)
			{
				GameState.TriggerStateChange<GameStateUnloadingLevel>();
				m_state = EState.Idle;
			}

		}



		switch (m_state)
		{
			//-------------------------------------------------------------------------
			case EState.Idle:
				{
					break;
				}

			//-------------------------------------------------------------------------
			case EState.Loading:
				{
					bool wantToFadeToRace = true;

					// Stop race loading fading too soon and looking poor
					// as we will fade in to show for a 'fraction of a second'
					wantToFadeToRace &= s_loadingTimer >= 5.0f;
					// Wait for the ui to load
					wantToFadeToRace &= EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.InGame, UiLoadingGroup.ELoadState.eLoaded);
					// Wait for level to load...bare minimum before we want to start loading the game world
					wantToFadeToRace &= LevelManager.Instance().IsLevelLoaded();
					// Wait for vehicles to load before fading
					wantToFadeToRace &= VehicleLoaderModule.Instance().AreInitialVehiclesLoaded();
					// Wait for audio banks to load before fading
					wantToFadeToRace &= !AudioSystem.Instance().m_bankManager.isBusy();

					if (wantToFadeToRace)
					{
						// Reported once per load, when every local condition first holds, before
						// entering Sync.
						MMNetworkManager.ClientHasFinishedLoadingLevel();

						//Sync with all the clients in the game before moving on
						m_state = EState.Sync;
						m_syncTimer = 0.0f;
					}
					break;
				}

			case EState.Sync:
				{
					PersonaManager persona = GameManager.Instance().GetGameModule<PersonaManager>();

					GameLobbyGroup lobby = persona.GameLobby;

					bool allPeople = true;

					m_syncTimer += GameTime.DeltaTime;

					if (NetworkManager.singleton.isNetworkActive == true)
					{
						// Wait until we get a handshake of "sure, time to go!"

						if (NetworkServer.active == true)
						{
							//Cap this to host only as we dont need to wait for the clients to send us a message when we are in MPMode.None
							bool allPeopleReady = true;

							// Stops at the first member still loading, so at most one laggard is
							// judged per frame; once past the timeout every unloaded member is
							// kicked and the loop carries on.
							for (int i = 0, count = lobby.MemberCount; i < count; i++)
							{
								Persona member = lobby.GetMemberByArrayIndex(i);

								//	NPCs don't time out, we could opt to fill finish time for NPCs on the host's behalf if they disconnect
								if (!member.IsNPC && member.NetworkProxy != null)
								{
									if (member.GetDAO<DAOSyncPoint>().LevelHasLoaded == false)
									{
										if (m_syncTimer > m_hostTimeToWaitForSync)
										{

											lobby.KickPersona(member.PlatformID);
										}
										else
										{
											allPeopleReady = false;
											break;
										}
									}
								}
							}

							if (allPeopleReady)
							{
								// ServerSaysGo guards against sending the go message again on
								// later frames.
								if (!MMNetworkManager.ServerSaysGo)
								{
									MMNetworkManager.SendServerSaysGo();
								}
							}

						}
						//we are a client so wait until the server deems it's time to fade to the game
						allPeople &= MMNetworkManager.ServerSaysGo;

						if (!allPeople)
						{
							if (m_syncTimer > m_clientTimeToWaitForSync)
							{
								Persona host = persona.NetworkHostPersona;
								// A missing host or one that never loaded means the room failed; a
								// loaded host means this client lost the connection.
								if (host == null || host.GetDAO<DAOSyncPoint>().LevelHasLoaded == false)
								{
									//GameRoom failed to load
									//log and remove
									lobby.TriggerError(UiServer.AutoQuitReason.eNetworkError);
								}
								else
								{
									//we have dropped from the host during the sync point
									//log and remove
									lobby.TriggerError(UiServer.AutoQuitReason.eNetworkDisconnected);
								}
							}
						}

					}
					//Go time
					if (allPeople)
					{
						//Broast the message that we have reached the sync point
						Persona local = persona.LocalLeadPersona;
						DAOSyncPoint dao = local.GetDAO<DAOSyncPoint>();
						// Clears the loaded flag and broadcasts it, so the flag starts false for
						// the next sync that checks it.
						dao.LevelHasLoaded = false;
						dao.MarkAsDesync(DataAccessPropertyFlags.All);
						local.TriggerSignalSync(DataAccessPropertyFlags.NetworkSignal_SyncPoints, false);

						m_state = EState.Fading;
					}
					break;
				}

			//-------------------------------------------------------------------------
			case EState.Fading:
				{
					GameState.TriggerStateChange<GameStateSpawnVehicles>();
					m_state = EState.Idle;

					break;
				}
		}
	}
}
