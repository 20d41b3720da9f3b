/*
 * Runs the game's top-level states, such as boot, frontend, loading and level, as a lifecycle
 * advanced once per Update call. Each state moves from activating to active to deactivating, and
 * then hands over to the next state. A change is requested through TriggerStateChange, which only
 * records the desired state. The next Update consumes that request and can cancel or redirect a
 * transition already in progress. Alongside this, the class keeps a quit reason and an error level
 * that only rise in severity. TriggerFromGame uses them to leave a level, and TriggerToFrontend
 * uses them to rebuild the menu history. Initialise must run before any state is registered.
 */
using System.Collections.Generic;

namespace Engine
{
	public class GameStateManager : GameModule
	{
		/// <summary>
		/// Ordered by severity: SetError and TriggerFromGame only accept a value greater than the
		/// stored one. For example, Quit can be replaced by Recoverable, but Recoverable cannot
		/// then be replaced by Invite.
		/// </summary>
		public enum Error
		{
			None = 0,
			Finished,
			ForcedQuitFollowingHost,
			ForcedQuitHostLeft,
			Quit,
			Invite,
			Recoverable,
			Critical,
		}

		/// <summary>
		/// Tracks the current state's phase from the manager's side. It starts at Inactive (0), so
		/// the first Update with a current state begins its activation.
		/// </summary>
		private enum Status
		{
			Inactive = 0,
			ActivatingState,
			ActiveState,
			DeactivatingState,
		}
		
		private Status m_status;
		private List<GameState> m_gameStates;
		private GameState m_previousGameState;
		private GameState m_currentGameState;
		private GameState m_nextGameState;
		/// <summary>
		/// Pending request set by TriggerStateChange; null means no request. Each phase of Update
		/// that checks it clears it, whether or not the request changed anything.
		/// </summary>
		private GameState m_desiredGameState;
		/// <summary>
		/// Highest error raised so far, read by TriggerToFrontend to pick where the menus return
		/// to; lowered only by ErrorClear.
		/// </summary>
		private Error m_errorId;
		/// <summary>
		/// Reason for the current exit from the level. TriggerFromGame does its fade and level
		/// setup only while this is None, and afterwards accepts only more severe reasons until
		/// ClearQuitId.
		/// </summary>
		private Error m_quitId;
		private global::UI.UiServer.EFlow m_flowId;

		private static GameStateManager s_instance;

		/// <summary>
		/// Each construction replaces the instance returned by Instance().
		/// </summary>
		public GameStateManager() { s_instance = this; }

		private static bool m_requiresPause = false;

		public static GameStateManager Instance()
		{
			return s_instance;
		}

		public void RegisterGameState(GameState state)
		{
			m_gameStates.Add(state);
		}

		/// <summary>
		/// Matches the exact runtime type, so a subclass of T is not returned, and the first exact
		/// match wins. Returns null if no registered state has that type.
		/// </summary>
		public T GetGameState<T>() where T : GameState
		{
			T theGameState = null;

			int numGameStates = m_gameStates.Count;
			for(int i = 0; i < numGameStates; ++i)
			{
				GameState thisGameState = m_gameStates[i];
				if(thisGameState.GetType() == typeof(T))
				{
					theGameState = thisGameState as T;
					break;
				}
			}

			return theGameState;
		}

		/// <summary>
		/// If T is not registered, this stores null, which Update treats as no request, so the call
		/// has no effect.
		/// </summary>
		public void TriggerStateChange<T>() where T : GameState
		{
			m_desiredGameState = GetGameState<T>();
		}

		public GameState GetCurrentGameState()
		{
			return m_currentGameState;
		}

		public GameState GetPreviousGameState()
		{
			return m_previousGameState;
		}

		public GameState GetNextGameState()
		{
			return m_nextGameState;
		}

		/// <summary>
		/// True while the current state is not fully active, including before the first Update, and
		/// also whenever a next state is queued.
		/// </summary>
		public bool IsTransitioning()
		{
			return m_status != Status.ActiveState || m_nextGameState != null;
		}

		public bool InBoot
		{
			get { return m_currentGameState.InBoot(); }
		}

		public bool InFrontend
		{
			get { return m_currentGameState.InFrontend(); }
		}

		public bool InLoading
		{
			get { return m_currentGameState.InLoading(); }
		}

		public bool InGame
		{
			get { return m_currentGameState.InGame(); }
		}

		public Error ErrorId
		{
			get { return m_errorId; }
		}

		public Error QuitId
		{
			get { return m_quitId; }
		}

		public global::UI.UiServer.EFlow FlowId
		{
			get { return m_flowId; }
			set { m_flowId = value; }
		}

		public static bool RequiresPause
		{
			get { return m_requiresPause; }
			set { m_requiresPause = value; }
		}

		/// <summary>
		/// In a Tutorial lobby, while the level reports itself paused, the request is ignored and
		/// RequiresPause keeps its value.
		/// </summary>
		public static void RequestPauseState(bool newState)
		{
			bool editorPause = false;
			LevelLoadingContext context = LevelLoadingContext.Instance();

			if (context.LobbyType == Gameplay.ELobbyType.Tutorial)
			{
				GameStateLevel level = GameStateLevel.Instance();
				editorPause = level.IsGamePaused;
			}
			
			if (!editorPause)
			{
				RequiresPause = newState;
			}
		}

		#region GameModule Overrides
		/// <summary>
		/// Creates the state list, so RegisterGameState must not be called before this.
		/// </summary>
		public override void Initialise()
		{
			m_gameStates = new List<GameState>();
			m_previousGameState = null;
			m_currentGameState = null;
			m_nextGameState = null;
			m_desiredGameState = null;
			m_errorId = Error.None;
		}

		public override void ProcessPreloadedScenes(UnityEngine.SceneManagement.Scene[] preloadedScenes)
		{}

		/// <summary>
		/// Without a break, the last registered state that reports itself as the default startup
		/// state is chosen. If there is none, no state is initialised and Update does nothing.
		/// </summary>
		public override void OnFinishedProcessingPreloadedScenes()
		{
			if(m_currentGameState == null)
			{
				// No starting state was set from a pre-loaded scene
				// Set default one here

				for(int i = 0; i < m_gameStates.Count; ++i)
				{
					GameState thisState = m_gameStates[i];
					if(thisState.IsDefaultStartupState())
					{
						m_currentGameState = thisState;
					}
				}
			}

			if(m_currentGameState == null)
			{
				return;
			}

			for(int i = 0; i < m_gameStates.Count; ++i)
			{
				GameState thisState = m_gameStates[i];
				thisState.Initialise();
			}
		}

		public override void Update()
		{
			if(m_currentGameState == null)
			{
				return;
			}

			// Steps below are separate ifs rather than else-ifs, so one call can fall through
			// several phases. For example, a state that finishes activating in this frame also
			// gets UpdateActive in the same frame.
			if(m_status == Status.Inactive)
			{
				StartActivatingState(m_currentGameState, null);
				m_status = Status.ActivatingState;
			}

			if(m_status == Status.ActivatingState)
			{
				// Check for state change request
				if(m_desiredGameState != null)
				{
					// Requesting the state already activating is dropped; the activation simply
					// continues.
					if(m_desiredGameState == m_currentGameState)
					{
						// No point changing state, but we've set it to be active so we can clear this request
					}
					else
					{
						// A different request aborts the activation and goes straight to
						// deactivating, without the state ever finishing activation.
						CancelActivatingState(m_currentGameState, m_desiredGameState);
						m_nextGameState = m_desiredGameState;
						m_status = Status.DeactivatingState;
					}
					m_desiredGameState = null; // Always clear out request
				}

				// Re-checked because the request above may have moved the status to
				// DeactivatingState.
				if(m_status == Status.ActivatingState)
				{
					m_currentGameState.UpdateActivating(m_previousGameState);
					m_currentGameState.UpdateCommon();

					if(m_currentGameState.HasFinishedActivating)
					{
						FinishActivatingState(m_currentGameState, m_previousGameState);
						m_status = Status.ActiveState;
					}
				}
			}

			if(m_status == Status.ActiveState)
			{
				m_currentGameState.UpdateActive();
				m_currentGameState.UpdateCommon();

				// Check for state change request
				if(m_desiredGameState != null)
				{
					if(m_desiredGameState == m_currentGameState)
					{
						// No point changing state, but we've set it to be active so we can clear this request
					}
					else
					{
						// Example: the frontend is active and a level state is requested. The
						// frontend starts deactivating with the level as its target. The
						// deactivating block below then runs UpdateDeactivating in this same
						// frame.
						StartDeactivatingState(m_currentGameState, m_desiredGameState);
						m_nextGameState = m_desiredGameState;
						m_status = Status.DeactivatingState;
					}
					m_desiredGameState = null; // Always clear out request
				}
			}

			if(m_status == Status.DeactivatingState)
			{
				// Check for state change request
				if(m_desiredGameState != null)
				{
					// While deactivating, three outcomes are possible: a repeat of the queued
					// target is ignored, the current state cancels the exit, and any other state
					// replaces the target.
					if(m_desiredGameState == m_nextGameState)
					{
						// No point changing state, but we've set it to be next so we can clear this request
					}
					else if(m_desiredGameState == m_currentGameState)
					{
						// Going back to ActivatingState here means the activating block, already
						// passed this frame, resumes on the next Update.
						m_nextGameState = null;
						CancelDeactivatingState(m_currentGameState);
						m_status = Status.ActivatingState;
					}
					else
					{
						NotifyNextStateChanged(m_currentGameState, m_desiredGameState);
						m_nextGameState = m_desiredGameState;
					}
					m_desiredGameState = null; // Always clear out request
				}
				
				if(m_status == Status.DeactivatingState)
				{
					m_currentGameState.UpdateDeactivating(m_nextGameState);
					m_currentGameState.UpdateCommon();

					if(m_currentGameState.HasFinishedDeactivating)
					{
						FinishDeactivatingState(m_currentGameState, m_nextGameState);
						// Hand-over order matters: the old state becomes previous before the swap,
						// so StartActivatingState and later UpdateActivating receive the state
						// that was left.
						m_previousGameState = m_currentGameState;
						m_currentGameState = m_nextGameState;
						m_nextGameState = null;

						// The new state's first UpdateActivating happens on the next Update,
						// because the activating block has already run this frame.
						StartActivatingState(m_currentGameState, m_previousGameState);
						m_status = Status.ActivatingState;
					}
				}
			}
		}
		#endregion

		#region State change helpers
		/// <summary>
		/// Each helper below sets the state's status before its callback and fires the delegate
		/// last, so handlers see the new status.
		/// </summary>
		private void StartActivatingState(GameState state, GameState previousState)
		{
			state.ResetTransitionFlagsInternal();
			state.SetStatusInternal(GameState.Status.Activating);
			state.OnStartActivating(previousState);

			state.TriggerStartedActivatingDelegate();
		}

		private void FinishActivatingState(GameState state, GameState previousState)
		{
			state.SetStatusInternal(GameState.Status.Active);
			state.OnFinishedActivating(previousState);

			state.TriggerFinishedActivatingDelegate();
		}

		/// <summary>
		/// Clears the deactivation flag so HasFinishedDeactivating is not left over from an earlier
		/// exit. The state then deactivates toward nextState.
		/// </summary>
		private void CancelActivatingState(GameState state, GameState nextState)
		{
			state.ResetDeactivationFlagInternal();
			state.SetStatusInternal(GameState.Status.Deactivating);
			state.OnCancelActivating(nextState);

			state.TriggerStartedDeactivatingDelegate();
		}

		private void StartDeactivatingState(GameState state, GameState nextState)
		{
			state.SetStatusInternal(GameState.Status.Deactivating);
			state.OnStartDeactivating(nextState);

			state.TriggerStartedDeactivatingDelegate();
		}

		private void FinishDeactivatingState(GameState state, GameState nextState)
		{
			state.SetStatusInternal(GameState.Status.Inactive);
			state.OnFinishedDeactivating(nextState);

			state.TriggerFinishedDeactivatingDelegate();
		}

		/// <summary>
		/// Clears the activation flag before returning to Activating, so the state must report
		/// finishing activation again. m_previousGameState is left unchanged.
		/// </summary>
		private void CancelDeactivatingState(GameState state)
		{
			state.ResetActivationFlagInternal();
			state.SetStatusInternal(GameState.Status.Activating);
			state.OnCancelDeactivating();

			state.TriggerStartedActivatingDelegate();
		}

		/// <summary>
		/// Only informs the state that its exit target changed; the deactivation continues without
		/// restarting.
		/// </summary>
		private void NotifyNextStateChanged(GameState state, GameState newNextState)
		{
			state.OnNextStateChanged(newNextState);
		}
		#endregion

		/// <summary>
		/// Fills the menu history with the pages a player would normally pass through, then moves
		/// forward to the loading page so that Back behaves as in a normal start.
		/// </summary>
		public void TriggerToGameFromDebug()
		{
			Engine.UI.MenuSystem.Instance().AddPageToHistory(global::UI.MP_PressStart.c_pageId);
			Engine.UI.MenuSystem.Instance().AddPageToHistory(global::UI.MP_MainMenu.c_pageId);
			Engine.UI.MenuSystem.Instance().AddPageToHistory(global::UI.MP_SoloGameSettings.c_pageId);
			Engine.UI.MenuSystem.Instance().Forward(global::UI.MP_Loading.c_pageId, false);
		}
		
		/// <summary>
		/// Acts only while the frontend state is active and idle. Setting it to Fading makes
		/// repeated calls do nothing until it is idle again. The quit reason and flow are reset for
		/// the coming level.
		/// </summary>
		public bool TriggerToGame()
		{
			if (GameStateFrontend.Instance().CurrentStatus == GameState.Status.Active &&
				GameStateFrontend.Instance().State == GameStateFrontend.EState.Idle)
			{
				LevelLoadingContext.Instance().LoadingToLevel = true;

				Engine.UI.EngineUiModule.Instance().TriggerUIFadeOn();
				Engine.Audio.AudioSystem.Instance().m_flowManager.ToRace();
				
				GameStateFrontend.Instance().State = GameStateFrontend.EState.Fading;
				m_quitId = Error.None;
				m_flowId = global::UI.UiServer.EFlow.None;
			}
			
			return false;
		}

		/// <summary>
		/// Refused unless the level state is active. It is accepted only while the level is idle
		/// and reasonId outranks the stored quit reason.
		/// </summary>
		public bool TriggerFromGame(Error reasonId)
		{
			if (GameStateLevel.Instance().CurrentStatus != GameState.Status.Active)
			{
				return false;
			}

			if (
				(GameStateLevel.Instance().State == GameStateLevel.EState.Idle) &&
				(m_quitId < reasonId)
			   )
			{
				// Only the first accepted reason starts the fade and prepares the loading context.
				// A later, more severe reason, such as Critical after Quit, only raises m_quitId
				// and the error.
				if (m_quitId == Error.None)
				{
					Engine.UI.EngineUiModule.Instance().TriggerUIFadeOn();
				
					LevelLoadingContext context = LevelLoadingContext.Instance(); 
					// LoadNext decides whether the exit goes on to another level (LoadingToLevel
					// true) or back out (false). While LapToolModule reports Activated, the level
					// and mode already chosen are kept.
					if (context.LoadNext == true)
					{
						if (!LapToolModule.Instance().Activated)
						{
							if ((context.LobbyType == Gameplay.ELobbyType.Local))
							{
								context.SetupLocalLevel();
								context.InvalidateVehicleChoice();
							}
							else if (context.LobbyType != Gameplay.ELobbyType.Tutorial && context.LobbyType != Gameplay.ELobbyType.Local)
							{
								context.SetGameModeAndLevelBasedOnPlaylist();
							}
						}
						context.LoadingToLevel = true;
					}
					else
					{
						context.LoadingToLevel = false;
					}
					
					GameStateLevel.Instance().State = GameStateLevel.EState.Fading;
				}
			
				// Returns true for every accepted reason, not just the first one.
				m_quitId = reasonId;
				SetError(reasonId);
				
				return true;
			}
			
			return false;
		}
		
		public void TriggerToFrontend()
		{
			// ensure cameras disabled
			CameraManager.Instance().DisableAllCameras();

			// ensure next time cameras used the swap effect applies to things that were seen last
			CameraManager.Instance().EnableCamera(CameraID.GameCamera0);

			// are we a member of a lobby, check this before ced ends processing or it'll get removed
			bool inLobby = false;
			if (Player.PersonaManager.Instance() != null && Player.PersonaManager.Instance().FrontendLobby.GroupState == Multiplayer.GroupState.Member)
			{
				inLobby = true;
			}

			// did the user press the back button when first booting
			if (UI.MenuSystem.Instance().GetCurrentPageId() == global::UI.MP_Boot.c_pageId)
			{
				UI.MenuSystem.Instance().Forward(global::UI.MP_PressStart.c_pageId);
			}
			// did we have an error
			else if (Instance().ErrorId == Error.Critical)
			{
				// Replaces the menu history so that Back lands on the press-start page, discarding
				// the pages the player came through.
				List<UI.MenuPageHistory> menuHistoryList = new List<UI.MenuPageHistory>();
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Boot.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_PressStart.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Loading.c_pageId));

				UI.MenuSystem.Instance().SetMenuPageHistory(menuHistoryList);
				UI.MenuSystem.Instance().Back(global::UI.MP_PressStart.c_pageId);
			}
			else if (Instance().ErrorId == Error.Recoverable || Instance().ErrorId == Error.Invite)
			{
				List<UI.MenuPageHistory> menuHistoryList = new List<UI.MenuPageHistory>();
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Boot.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_PressStart.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Home.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Loading.c_pageId));

				UI.MenuSystem.Instance().SetMenuPageHistory(menuHistoryList);
				UI.MenuSystem.Instance().Back(global::UI.MP_Home.c_pageId);
			}
			// if we're in a lobby we likely lost connection so return home
			else if (inLobby == true)
			{
				List<UI.MenuPageHistory> menuHistoryList = new List<UI.MenuPageHistory>();
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Boot.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_PressStart.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Home.c_pageId));
				menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Loading.c_pageId));

				UI.MenuSystem.Instance().SetMenuPageHistory(menuHistoryList);
				UI.MenuSystem.Instance().Back(global::UI.MP_Home.c_pageId);
			}
			else
			{
				// Debug, Tutorial and any unlisted lobby type go back to the most specific page
				// still in history, trying the arena lobby, the track lobby, solo settings and the
				// main menu, in that order, before home.
				switch (LevelLoadingContext.Instance().LobbyType)
				{
					// landing in debug or tutorial returns back to home page if can't find something else to return to
					case Gameplay.ELobbyType.Debug:
					case Gameplay.ELobbyType.Tutorial:
					default:
					{
						if (UI.MenuSystem.Instance().GetPageIsInHistory(global::UI.MP_LobbyArena.c_pageId))
						{
							UI.MenuSystem.Instance().Back(global::UI.MP_LobbyArena.c_pageId);	
						}
						else if (UI.MenuSystem.Instance().GetPageIsInHistory(global::UI.MP_LobbyTrack.c_pageId))
						{
							UI.MenuSystem.Instance().Back(global::UI.MP_LobbyTrack.c_pageId);	
						}
						else if (UI.MenuSystem.Instance().GetPageIsInHistory(global::UI.MP_SoloGameSettings.c_pageId))
						{
							UI.MenuSystem.Instance().Back(global::UI.MP_SoloGameSettings.c_pageId);	
						}
						else if (UI.MenuSystem.Instance().GetPageIsInHistory(global::UI.MP_MainMenu.c_pageId))
						{
							UI.MenuSystem.Instance().Back(global::UI.MP_MainMenu.c_pageId);	
						}
						else
						{
							UI.MenuSystem.Instance().Back(global::UI.MP_Home.c_pageId);	
						}
					}
					break;

					// landing in local needs to route to the setup screen
					case Gameplay.ELobbyType.Local:
					{
						UI.MenuSystem.Instance().Back(global::UI.MP_Local_Play_Select_Options.c_pageId, false);	
					}
					break;

					// landing in online lobbies returns to play menu page
					case Gameplay.ELobbyType.Quick:
					case Gameplay.ELobbyType.Ranked:
					case Gameplay.ELobbyType.Event:
					{
						// Online lobby types get a rebuilt history so that Back ends on the play
						// page.
						List<UI.MenuPageHistory> menuHistoryList = new List<UI.MenuPageHistory>();
						menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Boot.c_pageId));
						menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_PressStart.c_pageId));
						menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Home.c_pageId));
						menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Play.c_pageId));
						menuHistoryList.Add(new UI.MenuPageHistory(global::UI.MP_Loading.c_pageId));

						UI.MenuSystem.Instance().SetMenuPageHistory(menuHistoryList);
						UI.MenuSystem.Instance().Back(global::UI.MP_Play.c_pageId);	
					}
					break;
				}
			}

			// Runs after every branch, so the fade started by the Trigger methods is always lifted
			// here.
			UI.EngineUiModule.Instance().TriggerUIFadeOff();
		}

		/// <summary>
		/// Lets TriggerFromGame again accept any reason above None, and run its fade and setup
		/// again.
		/// </summary>
		public void ClearQuitId()
		{
			m_quitId = Error.None;
		}

		/// <summary>
		/// Returns true only when the stored error rises. For example, with Recoverable stored,
		/// SetError(Quit) returns false and changes nothing.
		/// </summary>
		public bool SetError(Error id)
		{
			if (id > m_errorId)
			{
				m_errorId = id;
				return true;
			}

			return false;
		}

		public void ErrorClear()
		{
			m_errorId = Error.None;
		}

		public void TriggerQuit()
		{
			SetError(Error.Quit);
		}

		public void TriggerInvite()
		{
			SetError(Error.Invite);
		}

		public void TriggerRecoverableError()
		{
			SetError(Error.Recoverable);
		}

		public void TriggerCritcalError()
		{
			SetError(Error.Critical);
		}
	}
}
