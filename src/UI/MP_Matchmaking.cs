/*
 * Searches for network games of the level type set by MP_NetworkSelect, and joins the one the
 * player picks. Open resets the nested state machine, starts discovery, seeds the list with a
 * "None" entry, and shuts down any active lobby. On each update the page drives the state machine.
 * When joined, it forwards to the lobby page for the level type; on error it resets to Idle.
 * Otherwise it refreshes the list from the matchmaking provider every few seconds, keeping the
 * selected host. OnJoinGame hands the selected game to the state machine, which reopens the lobby
 * and starts the client.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using Engine.Collections;
using Engine.UI;
using Player;
using Gameplay;
using Multiplayer;

namespace UI
{
	public class MP_Matchmaking : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_Matchmaking");
		public override int GetPageId()
		{
			return c_pageId;
		}

		/// <summary>
		/// Moves from Idle to DiscoveringGames through StartDiscovery, then to JoiningGame through
		/// JoinGame, and from there to Joined or Error depending on the client state.
		/// </summary>
		internal class MatchmakingStateMachine
		{
			public enum State { Idle, DiscoveringGames, JoiningGame, Joined, Error }

			State m_state = State.Idle;
			Gameplay.ELevelType m_levelType;
			
			public bool HasJoinedGame { get { return m_state == State.Joined; } }
			public bool HasError { get { return m_state == State.Error; } }

		
			/// <summary>
			/// Stops any client search and returns the level type to Debug. Update does nothing in
			/// Idle, so discovery stays off until StartDiscovery is called again.
			/// </summary>
			public void Reset()
			{
				m_state = State.Idle;
				m_levelType = Gameplay.ELevelType.Debug;

				MMNetworkManager.StopMMClientSearch();
				if (MMNetworkManager.MatchmakingProvider != null &&
					MMNetworkManager.MatchmakingProvider.IsRunning())
				{
				}
			}

			public void Update()
			{
				switch (m_state)
				{
					case State.Idle:
						return;

					// While discovering, the search is restarted on any update where the provider
					// is missing or not running.
					case State.DiscoveringGames:
						// see if discovery service is listening
						if (MMNetworkManager.MatchmakingProvider == null ||
							MMNetworkManager.MatchmakingProvider.IsRunning() == false)
						{
							StartDiscoverySearch();
						}
	
						break;
					case State.JoiningGame:
						// Starting keeps waiting, and Idle or Disconnected becomes Error. Any
						// other client state leaves the machine unchanged.
						switch (MMNetworkManager.MMClientGetState())
						{
							case MMNetworkManager.MMClientState.Connected:
								// Network time starts, in dynamic sync mode, only once the client
								// reports Connected.
								GameTime.Instance().StartNetworkTime();
								GameTime.Instance().SetNetworkSyncMode(GameTime.ENetSyncMode.Dynamic);
								m_state = State.Joined;
								break;
							case MMNetworkManager.MMClientState.Starting:
								m_state = State.JoiningGame;
								break;
							case MMNetworkManager.MMClientState.Idle:
							case MMNetworkManager.MMClientState.Disconnected:
								m_state = State.Error;
								break;
						}

						break;
					case State.Joined:
						break;
				}
			}

			public void StartDiscovery(Gameplay.ELevelType levelType)
			{
				m_state = State.DiscoveringGames;
				m_levelType = levelType;
				
			}

			private void StartDiscoverySearch()
			{
				bool result = MMNetworkManager.StartMMClientSearch(m_levelType);
				if (!result)
				{
				}
			}

			public void JoinGame(IAvailableGame game)
			{
				// The call is ignored unless the machine is discovering, so a second join or a
				// join after an error does nothing.
				if (m_state != State.DiscoveringGames)
					return;

		
				m_state = State.JoiningGame;

				// init lobby and networking
				GameLobbyGroup lobby = PersonaManager.Instance().GameLobby;
				// Open shut the lobby down, so joining has to activate and open it again before
				// the client starts.
				if (lobby.IsActive == false)
				{
					lobby.ActivateLobby(null);
				}

				if (lobby.IsOpen == false)
				{
					lobby.OpenLobby();
				}

				MMNetworkManager.StartMMGameClient(game.Host, 7777);
			}
		}

		[ShowInUiEditor]
		public UiToggle m_availableGamesControl;

		MatchmakingStateMachine m_matchMakingStateMachine = new MatchmakingStateMachine();
		
		protected ELevelType m_levelType;
		/// <summary>
		/// MP_NetworkSelect.JoinGame sets this before moving here; Open reads it to start
		/// discovery.
		/// </summary>
		public ELevelType LevelType {get { return m_levelType; } set { m_levelType = value; }}

		float m_nextGamePollTimer = 0.0f;

		const float c_gamePollTimeInSeconds = 3.0f;

		/// <summary>
		/// Index 0 always holds the "None" placeholder, so real games start at index 1.
		/// </summary>
		protected ObservableList<object> m_gamesList = new ObservableList<object>();


		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);
			
			m_matchMakingStateMachine.Reset();
			m_matchMakingStateMachine.StartDiscovery(LevelType);
			m_nextGamePollTimer = 0.0f; // Timer to check to update available games list

			if (m_availableGamesControl != null)
			{
				m_gamesList.Clear();
				m_gamesList.Add("None");
				
				m_availableGamesControl.SetDataSource(m_gamesList);
				m_availableGamesControl.CurrentIndex = 0;	
			}

			PersonaManager personaMgr = PersonaManager.Instance();
			GameLobbyGroup lobby = personaMgr.GameLobby;
			// Any active lobby is shut down when the page opens; JoinGame brings it back.
			if (lobby != null && lobby.IsActive)
			{
				lobby.ShutdownLobby(null);
			}
		}

		public override void Close(UiPage causativePage, bool force = false)
		{
			m_matchMakingStateMachine.Reset();
			
			base.Close(causativePage,force);
		}

		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);

			if (m_state == EState.eState_On)
			{
				// See if other states have changed
				m_matchMakingStateMachine.Update();

				// see if we have joined a game
				if (m_matchMakingStateMachine.HasJoinedGame)
				{
					switch (LevelType)
					{
						case ELevelType.Arena:
							MenuSystem.Instance().Forward(MP_LobbyArena.c_pageId);
							break;

						case ELevelType.Track:
							MenuSystem.Instance().Forward(MP_LobbyTrack.c_pageId);
							break;

						default:
							MenuSystem.Instance().Forward(MP_SoloGameSettings.c_pageId);
							break;
					}
				}
				else if (m_matchMakingStateMachine.HasError)
				{
					const string errorString = "Error: failed to match make (don't really know why)";
					// LogError has an empty body. The Reset that follows leaves the machine in
					// Idle, while list polling continues.
					LogError(errorString);

					m_matchMakingStateMachine.Reset();
				}
				else
				{
					// The timer counts Time.deltaTime rather than timeDelta. It was reset in Open,
					// so the first refresh comes just over three seconds after opening.
					m_nextGamePollTimer += Time.deltaTime;
					if (m_nextGamePollTimer > c_gamePollTimeInSeconds)
					{
						m_nextGamePollTimer = 0.0f;
						CheckForAvailableGames();

					}
				}
			}
		}

		void LogError(string errorString)
		{
		}
		
		void CheckForAvailableGames()
		{
			if (m_availableGamesControl != null && MMNetworkManager.MatchmakingProvider != null )
			{
				List<IAvailableGame> gamesList = MMNetworkManager.MatchmakingProvider.GetAvailableGames();

				// The current selection is captured before the list is rebuilt, so its host can be
				// matched again.
				IAvailableGame cachedGame = m_availableGamesControl.CurrentObject as IAvailableGame;
				int foundGameIndex = 0;

				// so our collection doesn't blow up, lets stop events while we clear and rebuild the list
				m_gamesList.DisableEvents();
				m_gamesList.Clear();
				m_gamesList.Add("None");

				for (int i = 0, iCount = gamesList.Count; i < iCount; ++i)
				{
					// if we had a selection try to reselect it
					if (cachedGame != null && gamesList[i].Host == cachedGame.Host)
					{
						// For example, a selected host found at gamesList[2] is reselected at list
						// index 3.
						foundGameIndex = i + 1; // because there is a NONE at the front of the list
					}

					m_gamesList.Add(gamesList[i]);
				}
				
				// re-enable then update
				m_gamesList.EnableEvents();

				// If the old selection was not found, or was "None", and at least one game is
				// listed, the first real game is selected.
				if (foundGameIndex == 0 && m_gamesList.Count > 1)
				{
					m_availableGamesControl.CurrentIndex = 1; // dont select None
				}
				else
				{
					m_availableGamesControl.CurrentIndex = foundGameIndex;
				}
			}
		}

		[UiActionable] public void OnJoinGame()
		{
			// Index 0 ("None") and anything past the end of the list are rejected, so only a real
			// game is passed on.
			if( m_availableGamesControl.CurrentIndex < m_gamesList.Count && m_availableGamesControl.CurrentIndex > 0)
			{				
				IAvailableGame game = m_gamesList[m_availableGamesControl.CurrentIndex] as IAvailableGame;
				m_matchMakingStateMachine.JoinGame(game);
			}
		}

		[UiActionable] public void OnBack()
		{
			MenuSystem.Instance().Back();
		}
	}
}
