/*
 * Runs the vehicle selection overlay, used both before a match (flow state VehicleSelection) and
 * for a swap during play. Open picks a one-, four- or six-slot layout from the lobby type and game
 * archetype, points the UI camera at the matching scene camera, seeds each player's hover, spawns
 * preview vehicles and fills the player pills. Every GameUpdate refreshes the timer text,
 * previews, button state and pills, then moves a stage machine from Selecting to Waiting
 * (pre-match only) to Fading to Finished. Choices are written into each persona's DAOLobby
 * VehicleSelection as Hovered, Requested or RequestedForSwap. In single mode the lead persona uses
 * slot 0 and the base page's selection; in local free-selection mode every local human at lobby
 * index 0 to 3 gets their own slot in the per-player arrays.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Engine;
using Engine.Audio;
using Engine.UI;
using Gameplay;
using GameDesign;
using Gameplay.Progression;
using Player;

namespace UI
{
	// ----------------------------------------------------------------------
	// ----------------------------------------------------------------------
	public class OP_CarSelect : OverlayPage
	{
		/// <summary>
		/// Hashed from the class name; GetPageId returns it, and SetStage uses it to close this
		/// page through OverlaySystem.
		/// </summary>
		public static readonly int c_pageId = HashUtils.HashString("OP_CarSelect");

		/// <summary>
		/// MaxVehicles sizes every per-slot array at six; MaxVehiclesRace is the slot count the
		/// one-car layouts use.
		/// </summary>
		public enum EConstants : int
		{
			MaxVehicles 		= 6, // maximum number of vehicles in this scene
			MaxVehiclesRace		= 1, // maximum number of vehicles in this scene (for race archetype)
		};

		/// <summary>
		/// Selecting goes straight to Fading during play, and to Waiting only in the pre-match flow
		/// state; OnBack can also jump to Fading during play.
		/// </summary>
		public enum EStage
		{
			Selecting,
			Waiting,
			Fading,
			Finished,
		}
		/// <summary>
		/// Open adds this to GameTime.Time to set m_screenCloseDeadline, and also uses it as the
		/// first value of the time-remaining sound parameter.
		/// </summary>
		[ShowInUiEditor] public float m_selectionTimeLength = 10.0f;
		/// <summary>
		/// Seconds the Waiting stage must last, counted in m_timer, before it checks the flow
		/// state's readiness.
		/// </summary>
		[ShowInUiEditor] public float m_minimumWaitAfterTimer = 1.0f;

		/// <summary>
		/// Anchor sets for the one-car layout; Open copies one of the three layouts' sets into
		/// m_pillPositions, m_readyPositions and m_loadingPositions.
		/// </summary>
		[ShowInUiEditor] public GameObjectFixedArray m_positionsOneCar = new GameObjectFixedArray(1);
		[ShowInUiEditor] public GameObjectFixedArray m_readyOneCar = new GameObjectFixedArray(1);
		[ShowInUiEditor] public GameObjectFixedArray m_loadingOneCar = new GameObjectFixedArray(1);

		[ShowInUiEditor] public GameObjectFixedArray m_positionsFourCars = new GameObjectFixedArray(4);
		[ShowInUiEditor] public GameObjectFixedArray m_readyFourCars = new GameObjectFixedArray(4);
		[ShowInUiEditor] public GameObjectFixedArray m_loadingFourCars = new GameObjectFixedArray(4);

		[ShowInUiEditor] public GameObjectFixedArray m_positionsSixCars = new GameObjectFixedArray(6);
		[ShowInUiEditor] public GameObjectFixedArray m_readySixCars = new GameObjectFixedArray(6);
		[ShowInUiEditor] public GameObjectFixedArray m_loadingSixCars = new GameObjectFixedArray(6);

		/// <summary>
		/// These three are indexed by display slot, which counts only the lobby members that get
		/// shown, not by lobby index.
		/// </summary>
		[ShowInUiEditor] public PlayerPillFixedArray m_playerPills = new PlayerPillFixedArray((int)OP_CarSelect.EConstants.MaxVehicles);
		[ShowInUiEditor] public GameObjectFixedArray m_playerReady = new GameObjectFixedArray((int)OP_CarSelect.EConstants.MaxVehicles);
		[ShowInUiEditor] public GameObjectFixedArray m_playerLoading = new GameObjectFixedArray((int)OP_CarSelect.EConstants.MaxVehicles);
		[ShowInUiEditor] public Engine.UI.UiText m_textTimerTitle;
		[ShowInUiEditor] public Engine.UI.UiText m_textTimer;
		[ShowInUiEditor] public Engine.UI.UiText m_textMode;
		/// <summary>
		/// Starts empty; each entry pairs a button with the VehicleProperties it stands for.
		/// </summary>
		[ShowInUiEditor] public UiButtonVehicleExtendedArray m_vehicleButtons = new UiButtonVehicleExtendedArray(0);
		[ShowInUiEditor] public GameObject m_timerObject;

		/// <summary>
		/// Changed only through SetStage, which runs the side effects of entering each stage.
		/// </summary>
		private EStage m_stage;
		private float m_screenCloseDeadline;
		private float m_timer;
		private int m_numPlayers;
		/// <summary>
		/// Picks which scene camera Open hands to CameraManager.
		/// </summary>
		private Engine.UI.UiFrontendWorldScene.ECamera m_numCameras;
		private UiFrontendWorldScene.EPosition m_numObjects = UiFrontendWorldScene.EPosition.OneCar; // Which UiFrontendWorldScene position list to put car slots in
		private Engine.UI.GameObjectFixedArray m_pillPositions;
		private Engine.UI.GameObjectFixedArray m_readyPositions;
		private Engine.UI.GameObjectFixedArray m_loadingPositions;
		/// <summary>
		/// True only for a Local lobby with ECarSelection.Free; it decides whether input and hover
		/// run per local player or only for slot 0.
		/// </summary>
		private bool m_useLocalSelection;
		private GameLobbyGroup m_lobby;
		private bool m_isRace;
		private float m_timeLimit;
		private float m_overtimeDuration;
		private StringBuilder m_stringBuilder = new StringBuilder(64);
		private StringBuilder m_gameTimeBuilder = new StringBuilder(64);
		/// <summary>
		/// Preview vehicle per display slot. It is created by LoadVehicle and destroyed by
		/// LoadVehicles when it loses its index, and by Close.
		/// </summary>
		private GDAvatarVehicleObject[] m_currentVehicle = new GDAvatarVehicleObject[(int)OP_CarSelect.EConstants.MaxVehicles];
		/// <summary>
		/// Set once the idle animation has started on a slot, so UpdatePlayerVehicles starts it and
		/// plays the emote only once per ready period.
		/// </summary>
		private bool[] m_currentVehicleAnimating = new bool[(int)OP_CarSelect.EConstants.MaxVehicles];
		/// <summary>
		/// Set by UpdatePlayerPills: true when that slot's persona has a validated vehicle index.
		/// </summary>
		private bool[] m_currentVehicleReady = new bool[(int)OP_CarSelect.EConstants.MaxVehicles];

		/// <summary>
		/// Button a player had when they locked. Unlock restores it, and GameUpdate uses slot 0 to
		/// mark the locked button in single mode.
		/// </summary>
		private UiSelectable[] m_lastSelectableList = new UiSelectable[4];
		/// <summary>
		/// Hovered button per local player, used in local mode only; Lock sets it to null, which
		/// GameHandleInput reads as locked.
		/// </summary>
		private UiSelectable[] m_selectableList = new UiSelectable[4];

		private bool[] m_hasSelectedList = new bool[4];

		/// <summary>
		/// Hover debounce per player: m_lastVehicle is the hovered button object, m_cooldown the
		/// seconds spent on it, and m_triggered lets LoadVehicles show the hovered vehicle.
		/// </summary>
		private float[] m_cooldown = new float[4];
		private bool[] m_triggered = new bool[4];
		private GameObject[] m_lastVehicle = new GameObject[4];

		private enum ETextTimerTitleState
		{
			Off = 0,
			GameStart,
			PauseBattleEnds,
			Respawn,
		};

		/// <summary>
		/// Last title state applied; GameUpdate re-sets the title text only when this changes.
		/// </summary>
		private ETextTimerTitleState m_textTimerTitleState;

		private enum ETextTimerState
		{
			Off = 0,
			TimeRemaining,
			GameTime,
			Loading,
			WaitingForPlayers,
			RespawnReady,
		}

		/// <summary>
		/// Last timer state applied, so fixed texts are translated once per change instead of every
		/// frame.
		/// </summary>
		private ETextTimerState m_textTimerState;

		/// <summary>
		/// Last number written to the timer text; -1 matches no real value, so the next countdown
		/// always redraws.
		/// </summary>
		private float m_cachedTimeRemaining = -1.0f;

		private GameModeProperties m_gameModeProperties = null;
		private SoundParameter m_timeRemainingParameter;

		/// <summary>
		/// Hashes of the action sets passed to SetActions, which pick the input prompts for each
		/// phase of the selection.
		/// </summary>
		private readonly int c_localActionHash = HashUtils.HashString("local");
		private readonly int c_soloRacingActionHash = HashUtils.HashString("solo_racing");
		private readonly int c_soloSelectedActionHash = HashUtils.HashString("solo_selected");
		private readonly int c_soloUnselectedActionHash = HashUtils.HashString("solo_unselected");
		private readonly int c_soloBattleSelectedActionHash = HashUtils.HashString("solo_battle_selected");
		private readonly int c_soloBattleUnselectedActionHash = HashUtils.HashString("solo_battle_unselected");
		private readonly int c_localBeforeSelectionActionHash = HashUtils.HashString("local_before_selection");
                
        /// <summary>
        /// Seconds a hover must stay on the same button before m_triggered is set.
        /// </summary>
        private static float c_cooldownLength = 0.25f;
		/// <summary>
		/// One emote event per local player slot. Open creates them and Close stops, unlinks and
		/// clears them.
		/// </summary>
		private SoundEvent[] m_emoteSoundEvent = new SoundEvent[4];

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public OP_CarSelect()
		{
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public override int GetPageId()
		{
			return c_pageId;
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public override void Open(UiPage originatorPage)
		{
			// Focus is set right after the base open so this page takes input from its first
			// update.
			base.Open(originatorPage);
			Focus = true;

			LevelFlow levelFlow = LevelFlow.Instance();
			ELevelFlowState currentFlowState = levelFlow.CurrentState;

			LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();
			ELobbyType lobbyType = levelLoadingContext.LobbyType;
			EGameMode gameMode = levelLoadingContext.GameMode;
			EGameArchetype gameArchetype = levelLoadingContext.GameArchetype;

			GDEntrantObject localEntrant = EntrantSystem.Instance().LocalLeadEntrant;
			Persona persona = localEntrant != null ? localEntrant.Persona : null;

			m_lobby = PersonaManager.Instance().GameLobby;

			// Pre-match and mid-game selection start different audio flows; Close stops the same
			// one using the inverted test.
			Engine.Audio.FlowType flowType = currentFlowState == ELevelFlowState.VehicleSelection ? FlowType.EventVehicleSelectPreRace : FlowType.EventVehicleSelect;
			AudioSystem.Instance().m_flowManager.StartFlow(flowType);

			if (persona != null)
			{
				// Turn off rumble for UI
				persona.SetPadRumbleActive(false);
			}

			// Only during play: keeps recovery penalties in place while the page is open, and
			// Close turns this back off.
			if (currentFlowState != ELevelFlowState.VehicleSelection && localEntrant != null)
			{
				// Prevent auto removing penalties
				localEntrant.Recovery.SetPreventRecovery(true);
			}

			if (currentFlowState == ELevelFlowState.VehicleSelection)
			{
				// HUD is normally closed by the character select overlay page but this page replaces it
				OverlaySystem.Instance().Close(OP_HUD.c_pageId, null);
			}

			// m_isRace, m_timeLimit and m_overtimeDuration feed TimeIndicator when the timer shows
			// game time during play.
			m_isRace = gameMode == EGameMode.Race || gameMode == EGameMode.TutorialRace;
			m_timeLimit = levelLoadingContext.TimeLimit;
			m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();
			m_overtimeDuration = m_gameModeProperties.OvertimeDuration;

			// Online lobbies only, so not Tutorial or Local: set up the timer sound parameter and
			// run the timer-started actions. Close runs the matching timer-stopped actions.
			if ((lobbyType != ELobbyType.Tutorial) && (lobbyType != ELobbyType.Local))
			{
				// Timer sound parameter
				UiAudioEventCache audioEventCache = GameAssetSystem.GetAsset<UiAudioEventCache>();
				if (audioEventCache != null)
				{
					if (m_gameModeProperties.TimeRemainingParameter.Length > 0)
					{
						m_timeRemainingParameter = audioEventCache.GetSoundParameter(m_gameModeProperties.TimeRemainingParameter);
						if (m_timeRemainingParameter != null)
						{
							m_timeRemainingParameter.Set(m_selectionTimeLength);
						}
					}
				}

				GDContext context;

				// Timer actions
				if (m_gameModeProperties != null)
				{
					if (m_gameModeProperties.TimerStartedActions != null)
					{
						context = new GDContext();
						m_gameModeProperties.TimerStartedActions.Execute(ref context);
					}
				}
			}
			else
			{
				// Cleared so that GameUpdate has no parameter to drive in tutorial and local
				// games.
				m_timeRemainingParameter = null;
			}

			// Four events, one per local player index, each starting with an empty description
			// that PlaySelectEmote later replaces.
			for (int i = 0; i < 4; i++)
			{
				m_emoteSoundEvent[i] = UiAudio.CreateUISoundEvent(new SoundEventDescription());
			}

			if (m_textMode != null)
			{
				if (m_gameModeProperties != null)
				{
					m_textMode.text = m_gameModeProperties.LocalisationTag;
				}
			}

			if (m_textTimerTitle != null)
			{
				m_textTimerTitle.text = string.Empty;
				m_textTimerTitleState = ETextTimerTitleState.Off;
			}

			if (m_textTimer != null)
			{
				m_textTimer.text = string.Empty;
				m_textTimerState = ETextTimerState.Off;
			}

            // Opens the 3D scene before the layout is chosen, because GetCurrentScene below and
            // LoadVehicle both need it.
            FrontendWorldSceneSystem.Instance().OpenSceneBasedOnCurrentLevel();

			// Layout table: a Local race gets one car, other Local modes get four, a Tutorial gets
			// one, online Battle gets six and any other online mode gets one. m_numPlayers caps
			// how many lobby members get a slot.
			if (lobbyType == ELobbyType.Local)
			{
				if (gameMode == EGameMode.Race)
				{
					m_numPlayers = (int)EConstants.MaxVehiclesRace;
					m_numCameras = UiFrontendWorldScene.ECamera.OneCar;
					m_numObjects = UiFrontendWorldScene.EPosition.OneCar;
					m_pillPositions = m_positionsOneCar;
					m_readyPositions = m_readyOneCar;
					m_loadingPositions = m_loadingOneCar;
				}
				else
				{
					m_numPlayers = 4;
					m_numCameras = UiFrontendWorldScene.ECamera.FourCars;
					m_numObjects = UiFrontendWorldScene.EPosition.FourCars;
					m_pillPositions = m_positionsFourCars;
					m_readyPositions = m_readyFourCars;
					m_loadingPositions = m_loadingFourCars;
				}
			}
			else if (lobbyType == ELobbyType.Tutorial)
			{
				m_numPlayers = (int)EConstants.MaxVehiclesRace;
				m_numCameras = UiFrontendWorldScene.ECamera.OneCar;
				m_numObjects = UiFrontendWorldScene.EPosition.OneCar;
				m_pillPositions = m_positionsOneCar;
				m_readyPositions = m_readyOneCar;
				m_loadingPositions = m_loadingOneCar;
			}
			else
			{
				if (gameArchetype == EGameArchetype.Battle)
				{
					// 6 vehicle scene
					m_numPlayers = (int)EConstants.MaxVehicles;
					m_numCameras = UiFrontendWorldScene.ECamera.SixCars;
					m_numObjects = UiFrontendWorldScene.EPosition.SixCars;
					m_pillPositions = m_positionsSixCars;
					m_readyPositions = m_readySixCars;
					m_loadingPositions = m_loadingSixCars;
				}
				else
				{
					// 1 vehicle scene
					m_numPlayers = (int)EConstants.MaxVehiclesRace;
					m_numCameras = UiFrontendWorldScene.ECamera.OneCar;
					m_numObjects = UiFrontendWorldScene.EPosition.OneCar;
					m_pillPositions = m_positionsOneCar;
					m_readyPositions = m_readyOneCar;
					m_loadingPositions = m_loadingOneCar;
				}
			}

			// Without a scene or a matching camera the UI camera is left as it was.
			UiFrontendWorldScene scene = FrontendWorldSceneSystem.Instance().GetCurrentScene();
			if (scene != null)
			{
				UiFrontendWorldScene.UiSceneCamera sceneCamera = scene.GetSceneCamera(m_numCameras);
				if (sceneCamera != null)
				{
					CameraManager.Instance().SetCameraLogic(GetCameraId(), sceneCamera.m_logic, null, 0.0f, true);
					CameraManager.Instance().SetPostProcessLogic(GetCameraId(), sceneCamera.m_postProcess);
					EngineUiModule.Instance().SetCurrentCamera(GetCameraId());
				}
			}

			SetStage(EStage.Selecting);
			// For example, GameTime.Time 100 and a length of 10 give a deadline of 110, which
			// IsSelected and the countdown compare against.
			m_screenCloseDeadline = (float)GameTime.Time + m_selectionTimeLength;

			// Resets the hover debounce for all four players before the first hover is seeded
			// below.
			for (int i = 0; i < 4; i++)
			{
				m_cooldown[i] = 0.0f;
				m_triggered[i] = false;
				m_lastVehicle[i] = null;
			}

			m_useLocalSelection = (lobbyType == ELobbyType.Local) && ((levelLoadingContext.CarSelection == ECarSelection.Free));

			for (int i = 0; i < 4; i++)
			{
				m_selectableList[i] = null;
				m_lastSelectableList[i] = null;
				m_hasSelectedList[i] = false;
			}

			// Runs after the per-player lists are cleared, so in local mode the buttons are handed
			// the freshly reset arrays.
			UpdateVehicleButtonsInteractibility();

			if (m_useLocalSelection == false)
			{
				// Mid-game swaps use the solo_racing prompts; before a match the unselected
				// prompts depend on whether the archetype is Battle.
				if (currentFlowState != ELevelFlowState.VehicleSelection)
				{
					SetActions(c_soloRacingActionHash);
				}
				else if (gameArchetype == EGameArchetype.Battle)
				{
					SetActions(c_soloBattleUnselectedActionHash);
				}
				else
				{
					SetActions(c_soloUnselectedActionHash);
				}
				// Starts hovering on the button that matches the persona's current pick. Seeding
				// m_lastVehicle with it stops UpdateHover from treating that start as a new hover.
				UiSelectable current = GetCurrentSelectedFromPersonaVehicleIndex(persona);
				SetHoveredSelectable(0, current);
				m_lastVehicle[0] = current != null ? current.gameObject : null;
			}
			else
			{
				// Local player gets all the buttons up until they have made a vehicle selection
				SetActions(c_localBeforeSelectionActionHash);

				// Only local human members with lobby index 0 to 3 get a hover slot, since the
				// per-player arrays hold four entries.
				int playersCount = m_lobby.MemberCount;

				for (int i = 0; i < playersCount; ++i)
				{
					Persona memberPersona = m_lobby.GetMemberByArrayIndex(i);
					if (memberPersona.IsLocal == true && memberPersona.IsNPC == false)
					{
						int lobbyIndex = memberPersona.LobbyIndex;
						if ((lobbyIndex >= 0) && (lobbyIndex < 4))
						{
							UiSelectable current = GetCurrentSelectedFromPersonaVehicleIndex(memberPersona);
							SetHoveredSelectable(lobbyIndex, current);
							m_lastVehicle[lobbyIndex] = current != null ? current.gameObject : null;
						}
					}
				}
			}

			// Empties every preview slot so LoadVehicles below creates fresh vehicles.
			for (int i = 0; i < (int)EConstants.MaxVehicles; ++i)
			{
				m_currentVehicle[i] = null;
				m_currentVehicleReady[i] = false;
				m_currentVehicleAnimating[i] = false;
			}

			// Order matters: SelectVehicles writes the hovered index into each DAO and sets
			// m_triggered, so LoadVehicles can spawn previews at once, and the pills are filled
			// after that.
			SelectVehicles();
			LoadVehicles();
			SetPlayerPills();
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public override void Close(UiPage causativePage, bool force = false)
		{
			OverlaySystem overlaySystem = OverlaySystem.Instance();
			ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
			ELevelFlowState currentFlowState = LevelFlow.Instance().CurrentState;
			GDEntrantObject localLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
			Persona localLeadPersona = localLeadEntrant != null ? localLeadEntrant.Persona : null;

			// Inverted form of the test in Open, so the flow stopped is the one that was started.
			Engine.Audio.FlowType flowType = currentFlowState != ELevelFlowState.VehicleSelection ? FlowType.EventVehicleSelect : FlowType.EventVehicleSelectPreRace;
			AudioSystem.Instance().m_flowManager.StopFlow(flowType);

			FrontendWorldSceneSystem.Instance().CloseScene();
			// Hides all six pills and indicators, whatever layout was in use.
			UnsetPlayerPills();

			if (localLeadPersona != null)
			{
				// Turn on rumble for gameplay
				localLeadPersona.SetPadRumbleActive(true);
			}

			// Destroy any temporary objects
			for (int i = 0; i < m_numPlayers; ++i)
			{
				if (m_currentVehicle[i] != null)
				{
					AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle[i]);
					m_currentVehicle[i] = null;
					m_currentVehicleAnimating[i] = false;
					m_currentVehicleReady[i] = false;
				}
			}

			// The abilities help page is opened from here by OnAbilitiesHelp, so it is closed
			// along with this page.
			if (overlaySystem.IsPageOpen(OP_AbilitiesHelp.c_pageId))
			{
				overlaySystem.Close(OP_AbilitiesHelp.c_pageId, null);
			}

			// Mirrors Open, which closed the HUD in the pre-match state.
			if (currentFlowState == ELevelFlowState.VehicleSelection)
			{
				// HUD is normally closed by the character select overlay page but this page replaces it
				overlaySystem.Open(OP_HUD.c_pageId, null);
			}

			// Timer actions
			if (lobbyType != ELobbyType.Tutorial && lobbyType != ELobbyType.Local)
			{
				// The stopped actions are skipped while the respawn timer page is open.
				if (overlaySystem.IsPageOpen(OP_RespawnTimer.c_pageId) == false)
				{
					if (m_gameModeProperties != null)
					{
						if (m_gameModeProperties.TimerStoppedActions != null)
						{
							GDContext context = new GDContext();
							m_gameModeProperties.TimerStoppedActions.Execute(ref context);
						}
					}
				}
			}

			// Stop, unlink and clear each emote event, so the next Open starts with fresh ones.
			for (int i = 0; i < 4; i++)
			{
				if (m_emoteSoundEvent[i] != null)
				{
					m_emoteSoundEvent[i].Stop(true);
					m_emoteSoundEvent[i].Unlink();
					m_emoteSoundEvent[i] = null;
				}
			}

			// Mid-game path: penalty recovery is allowed again, and then the tutorial may force a
			// respawn.
			if (currentFlowState != ELevelFlowState.VehicleSelection)
			{
				if (localLeadEntrant != null)
				{
					// Allow auto-removal of penalties
					localLeadEntrant.Recovery.SetPreventRecovery(false);
				}

				// Do this AFTER the Entrant.Recovery stuff (so it goes through the Recovery logic and can be handled for Network games)
				if (lobbyType == ELobbyType.Tutorial)
				{
					bool refreshEnvironment = false;
					GDVehicleObject localEntrantVehicle = localLeadEntrant != null ? localLeadEntrant.Vehicle : null;
					if (localLeadPersona != null && localEntrantVehicle != null)
					{
						DAOLobby localLeadLobbyDao = localLeadPersona.GetDAO<DAOLobby>();
						// localEntrantVehicle is read here only when both a lead persona and a
						// vehicle exist.
						int selection = localEntrantVehicle.VehicleProperties.ComputeVehicleIndex();
						// A refresh is needed only when the vehicle's computed index differs from
						// the validated pick, for example index 2 driven with 5 validated.
						refreshEnvironment = (selection != localLeadLobbyDao.VehicleSelection.ValidatedIndex);
					}

					if (localEntrantVehicle != null && refreshEnvironment)
					{
						// To force a respawn which re-initialises the vehicle and resets the environment
						GDContext context = localEntrantVehicle.Context;
						// Destroying with InstantRespawn re-creates the vehicle from the new pick
						// and resets the environment.
						localEntrantVehicle.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.InstantRespawn, ref context);
					}
				}
			}

			// Hands the UI camera back to the game camera that Open replaced.
			EngineUiModule.Instance().SetCurrentCamera(CameraID.GameCamera0);
			m_lobby = null;
			Focus = false;
			base.Close(causativePage, force);
		}

		// ======================================================================
		// Virtual from OverlayPage
		// ======================================================================
		public override void GameHandleInput(Persona persona)
		{
			if (persona != null)
			{
				// Input is taken only while Selecting; Waiting clears the action set, and the
				// later stages ignore input here.
				if (m_stage == EStage.Selecting)
				{
					// Local mode routes each local human's pad to their own hovered button,
					// instead of the single focus the base page handles.
					if (m_useLocalSelection == true)
					{
						int playersCount = m_lobby.MemberCount;

						for (int i = 0; i < playersCount; ++i)
						{
							Persona memberPersona = m_lobby.GetMemberByArrayIndex(i);
							if ((memberPersona.IsLocal == true) && (memberPersona.IsNPC == false))
							{
								int lobbyIndex = memberPersona.LobbyIndex;
								if ((lobbyIndex >= 0) && (lobbyIndex < 4))
								{
									UiGamePad pad = memberPersona.InputCollector.UiGamePad;

									if (m_selectableList[lobbyIndex] != null)
									{
										// Allow their selectable to call methods of this object
										m_selectableList[lobbyIndex]._HandleInput(memberPersona);

										// HACK, Lock with selection UiSelectable here as this data will get lost in the LockSelected->HandleInput->Select flow
										if (pad._GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_A))
										{
											// A press while hovering locks that player; the
											// hovered button is passed in because Lock clears
											// m_selectableList for that player.
											Lock(lobbyIndex, memberPersona, m_selectableList[lobbyIndex]);
										}
									}
									else
									{
										// A null hover means this player is locked, so B unlocks
										// them and restores their previous button.
										if (pad._GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_B))
										{
											Unlock(lobbyIndex, memberPersona);
										}
									}
								}
							}
						}
					}
					else
					{
						base.GameHandleInput(persona);
					}
				}
			}
		}

		// ======================================================================
		// Virtual from OverlayPage
		// ======================================================================
		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);

			float gameTimeRemaining = 0.0f;

			ETextTimerState newTextTimerState = ETextTimerState.Off;
			ETextTimerTitleState newTextTimerTitleState = ETextTimerTitleState.Off;
			// Timer
			ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
			// Tutorial and Local games show no timer; the states stay Off, so the texts below are
			// cleared.
			if ((lobbyType == ELobbyType.Tutorial) || (lobbyType == ELobbyType.Local))
			{
				if (m_timerObject.activeSelf == true)
				{
					m_timerObject.SetActive(false);
				}
			}
			else
			{
				if (m_timerObject.activeSelf == false)
				{
					m_timerObject.SetActive(true);
				}

				// Pre-match: title "race starts in", with a countdown while Selecting and a status
				// text once the selection has ended.
				if (LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection)
				{
					if (m_textTimerTitle != null)
					{
						newTextTimerTitleState = ETextTimerTitleState.GameStart;
					}

					// Timer
					if (m_textTimer != null)
					{
						if (m_stage == EStage.Selecting)
						{
							newTextTimerState = ETextTimerState.TimeRemaining;
							// Whole seconds left plus one, floored at zero. With deadline 110 at
							// time 104.3 this gives 6, and at 110.2 it gives 0.
							gameTimeRemaining = (int)Mathf.Max((m_screenCloseDeadline - (float)GameTime.Time) + 1.0f, 0.0f);

							if (m_timeRemainingParameter != null)
							{
								m_timeRemainingParameter.Set(gameTimeRemaining);
							}
						}
						else
						{
							m_cachedTimeRemaining = -1.0f;
							if (LevelLoadingContext.Instance().LobbyType == ELobbyType.Local)
							{
								newTextTimerState = ETextTimerState.Loading;
							}
							else
							{
								newTextTimerState = ETextTimerState.WaitingForPlayers;
							}
						}
					}
				}
				else
				{
					GDEntrantObject localLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;

					// The game-time view is shown when there is no lead entrant or its recovery is
					// Off; otherwise the respawn countdown is shown.
					bool handlingPause = localLeadEntrant == null || localLeadEntrant.Recovery.State == VehicleRecoveryLogic.EState.Off;

					// Timer title
					if (m_textTimerTitle != null)
					{
						if (handlingPause)
						{
							newTextTimerTitleState = ETextTimerTitleState.PauseBattleEnds;
						}
						else
						{
							newTextTimerTitleState = ETextTimerTitleState.Respawn;
						}
					}

					// Timer
					if (m_textTimer != null)
					{
						if (handlingPause)
						{
							newTextTimerState = ETextTimerState.GameTime;
							gameTimeRemaining = TimeIndicator.GetGameTimeRemaining(m_isRace, m_timeLimit, m_overtimeDuration);
						}
						else
						{
							float respawnCountdownTimer = localLeadEntrant.Recovery.RecoveryLogic.RespawnCountdownTimer;
							// A negative countdown means the respawn can happen now, so "respawn
							// ready" is shown instead of a number.
							if (respawnCountdownTimer < 0.0f)
							{
								m_cachedTimeRemaining = -1.0f;
								newTextTimerState = ETextTimerState.RespawnReady;
							}
							else
							{
								newTextTimerState = ETextTimerState.TimeRemaining;
								// Shown rounded up: 2.4 seconds left displays 3, while the sound
								// parameter gets the raw 2.4.
								gameTimeRemaining = (int)respawnCountdownTimer + 1;
								if (m_timeRemainingParameter != null)
								{
									m_timeRemainingParameter.Set(respawnCountdownTimer);
								}
							}
						}
					}
				}
			}

			if (m_textTimerTitle != null)
			{
				// The title is translated only when its state changes, and Off clears it.
				if (m_textTimerTitleState != newTextTimerTitleState)
				{
					m_textTimerTitleState = newTextTimerTitleState;

					switch (newTextTimerTitleState)
					{
						case ETextTimerTitleState.GameStart:
						{
							m_textTimerTitle.SetTranslation(Localisation.GetTranslation("lng_race_starts_in"));
							break;
						}
						case ETextTimerTitleState.PauseBattleEnds:
						{
							m_textTimerTitle.SetTranslation(Localisation.GetTranslation("lng_pause_battle_ends"));
							break;
						}
						case ETextTimerTitleState.Respawn:
						{
							m_textTimerTitle.SetTranslation(Localisation.GetTranslation("lng_respawn_in"));
							break;
						}
						default:
						{
							m_textTimerTitle.text = string.Empty;
							break;
						}
					}
				}
			}

			if (m_textTimer != null)
			{
				switch (newTextTimerState)
				{
					// Covers Off: the text is cleared once, when the state changes.
					default:
					{
						if (m_textTimerState != newTextTimerState)
						{
							m_cachedTimeRemaining = -1.0f;
							m_textTimerState = newTextTimerState;
							m_textTimer.text = string.Empty;
						}
						break;
					}
					case ETextTimerState.Loading:
					{
						if (m_textTimerState != newTextTimerState)
						{
							m_cachedTimeRemaining = -1.0f;
							m_textTimerState = newTextTimerState;
							m_textTimer.SetTranslation(Localisation.GetTranslation("lng_loading"));
						}
						break;
					}
					case ETextTimerState.WaitingForPlayers:
					{
						if (m_textTimerState != newTextTimerState)
						{
							m_cachedTimeRemaining = -1.0f;
							m_textTimerState = newTextTimerState;
							m_textTimer.SetTranslation(Localisation.GetTranslation("lng_waiting_for_players"));
						}
						break;
					}
					case ETextTimerState.RespawnReady:
					{
						if (m_textTimerState != newTextTimerState)
						{
							m_cachedTimeRemaining = -1.0f;
							m_textTimerState = newTextTimerState;
							m_textTimer.SetTranslation(Localisation.GetTranslation("lng_respawn_ready"));
						}
						break;
					}
					case ETextTimerState.GameTime:
					{
						// Races redraw every frame; other modes redraw only when the whole-second
						// value changes.
						if (m_isRace || ((int)gameTimeRemaining != m_cachedTimeRemaining))
						{
							m_cachedTimeRemaining = (int)gameTimeRemaining;
							TimeIndicator.GetGameTimeText(gameTimeRemaining, m_isRace, m_timeLimit, m_overtimeDuration, m_gameTimeBuilder);
							m_textTimer.SetTranslation(m_gameTimeBuilder.ToString());
						}
						break;
					}
					case ETextTimerState.TimeRemaining:
					{
						// Redraws only when the number changes, writing it as, for example, "6s".
						if (gameTimeRemaining != m_cachedTimeRemaining)
						{
							m_cachedTimeRemaining = gameTimeRemaining;
							m_stringBuilder.Length = 0;
							m_stringBuilder.Append(m_cachedTimeRemaining);
							m_stringBuilder.Append("s");
							m_textTimer.SetTranslation(m_stringBuilder.ToString());
						}
						break;
					}
				}
			}

			// In single mode each button is told whether it is hovered and whether it is the
			// button locked in slot 0.
			if (m_useLocalSelection == false)
			{
				for (int i = 0; i < m_vehicleButtons.Length; ++i)
				{
					bool selected = CurrentSelectable == m_vehicleButtons[i];
					bool prev = m_lastSelectableList[0] == m_vehicleButtons[i];
					m_vehicleButtons[i].SetSelectable(selected, prev);
				}
			}

			// Per-frame refresh: the previews come first, so the pills and animations below see
			// this frame's m_currentVehicle.
			LoadVehicles();
			UpdateVehicleButtonsInteractibility();
			UpdateSelectableButtons();
			UpdatePlayerPills();
			UpdatePlayerVehicles();

			switch (m_stage)
			{
				case EStage.Selecting:
				{
					if (m_useLocalSelection == false)
					{
						// Single mode: the lead persona's debounce uses slot 0 and the base page's
						// m_currentSelected.
						UpdateHover(PersonaManager.Instance().LocalLeadPersona, 0, m_currentSelected);
					}
					else
					{
						int playersCount = m_lobby.MemberCount;
						for (int i = 0; i < playersCount; ++i)
						{
							Persona memberPersona = m_lobby.GetMemberByArrayIndex(i);
							if (memberPersona.IsLocal == true && memberPersona.IsNPC == false)
							{
								int lobbyIndex = memberPersona.LobbyIndex;
								if ((lobbyIndex >= 0) && (lobbyIndex < 4))
								{
									UpdateHover(memberPersona, lobbyIndex, m_selectableList[lobbyIndex]);
								}
							}
						}

						// Check if any local player has selected a vehicle, we do this as - we dont have multiple action sets to handle this
						if (m_useLocalSelection == true)
						{
							// Switches the prompts to the local set as soon as any local player
							// has locked, and back when none have.
							int totalLocalPlayers = m_lobby.MemberCount;
							bool fourthAction = false;
							for (int i = 0; i < totalLocalPlayers; ++i)
							{
								Persona memberPersona = m_lobby.GetMemberByArrayIndex(i);
								if (memberPersona.IsLocal == true && memberPersona.IsNPC == false)
								{
									int lobbyIndex = memberPersona.LobbyIndex;
									if ((lobbyIndex >= 0) && (lobbyIndex < 4))
									{
										if (m_hasSelectedList[lobbyIndex] == true)
										{
											fourthAction = true;
										}
									}
								}
							}

							if (fourthAction == true)
							{
								// At least one of the local players have made their vehicle selection
								SetActions(c_localActionHash);
							}
							else
							{
								// None of the local players have made a vehicle selection
								SetActions(c_localBeforeSelectionActionHash);
							}
						}
					}

					// Pre-match: once IsSelected holds, go to Waiting. During play a confirmed
					// pick goes straight to Fading, with a pending vehicle change queued first.
					if (LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection)
					{
						// Check if player has confirmed their choice
						if (IsSelected() == true)
						{
							SetStage(EStage.Waiting);
						}
					}
					else
					{
						// Check if player has confirmed their choice
						if (IsSelected() == true)
						{
							GDEntrantObject localLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
							if (localLeadEntrant != null)
							{
								Persona localLeadPersona = localLeadEntrant.Persona;
								DAOLobby localLeadLobbyDao = localLeadPersona.GetDAO<DAOLobby>();

								DAOPlayerCustomisation localPlayerCustomisationDao = localLeadPersona.GetDAO<DAOPlayerCustomisation>();
								DAOPlayerUnlocks localPlayerUnlocks = localLeadPersona.GetDAO<DAOPlayerUnlocks>();
								// Builds the customised vehicle from the lead persona's validated
								// index and queues it on the entrant's recovery, so the change is
								// applied through recovery.
								VehicleProperties vehicleProperties = VehicleLoaderModule.Instance().GetVehicleProperties(localLeadLobbyDao.VehicleSelection.ValidatedIndex);
								VehicleChoice vehicleChoice = localPlayerCustomisationDao.GetVehicleCustomisation(vehicleProperties, localPlayerUnlocks, false);
								localLeadEntrant.Recovery.SetPendingVehicleChange(vehicleChoice);
							}

							SetStage(EStage.Fading);
						}
					}
					break;
				}
				case EStage.Waiting:
				{
					// Uses Unity's frame delta, not the timeDelta passed in.
					m_timer += Time.deltaTime;
					if (m_timer >= m_minimumWaitAfterTimer)
					{
						bool waitComplete = true;

						if (LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection)
						{
							// Beyond the minimum wait, the pre-match flow state must also report
							// IsReady before fading starts.
							LevelFlowStateCommonVehicleSelection vehicleSelectState = LevelFlow.Instance().GetState(ELevelFlowState.VehicleSelection) as LevelFlowStateCommonVehicleSelection;
							if (vehicleSelectState != null)
							{
								if (vehicleSelectState.IsReady() == false)
								{
									waitComplete = false;
								}
							}
						}

						if (waitComplete == true)
						{
							SetStage(EStage.Fading);
						}
					}
					break;
				}
				case EStage.Fading:
				{
					// Finished is entered only once the UI fade fully covers the screen.
					if (EngineUiModule.Instance().IsUIFadeFullyOn() == true)
					{
						SetStage(EStage.Finished);
					}
					break;
				}
				case EStage.Finished:
				{
					break;
				}
			}
		}

		// ======================================================================
		// Virtual from OverlayPage
		// ======================================================================
		public override CameraID GetCameraId()
		{
			// Open points this camera at the scene camera, and Close switches the current camera
			// back to GameCamera0.
			return CameraID.UiCamera0;
		}

		// ======================================================================
		// Updates Hover
		// ======================================================================
		public void UpdateHover(Persona persona, int id, UiSelectable item)
		{
			// A null item does nothing. A new item resets the debounce and writes the hover into
			// the DAO at once, but LoadVehicles swaps the preview only after 0.25 s on the same
			// button.
			if (item != null)
			{
				if (m_lastVehicle[id] != item.gameObject)
				{
					m_cooldown[id] = 0.0f;
					m_triggered[id] = false;
					m_lastVehicle[id] = item.gameObject;

					SelectVehicle(persona, item);
				}
				else if (m_triggered[id] == false)
				{
					m_cooldown[id] += Time.deltaTime;
					if (m_cooldown[id] >= c_cooldownLength)
					{
						m_triggered[id] = true;
					}
				}
			}
		}

		
		// ======================================================================
		// Sets the Hovered Selectable
		// ======================================================================
		public bool SetHoveredSelectable(int id, UiSelectable item)
		{	if (m_useLocalSelection == false)
			{
				// Single mode uses the base page's selection; local mode uses the per-player
				// override below.
				return SetSelected(item, false);
			}
			
			return SetSelected(id, item, false);	
		}

		// ======================================================================
		// Virtual from OverlayPage
		// ======================================================================
		public override bool SetSelected(int id, UiSelectable item, bool force = true)
		{
			bool displayChanged = false;

			// Only a null item or one owned by this page is stored, but true is returned whenever
			// the item differs from the stored one.
			if (m_selectableList[id] != item)
			{
				if ((item == null) || (item.GetOwnerPage() == this))
				{
					UiSelectable lastSelection = m_selectableList[id];
					m_selectableList[id] = item;
					if (lastSelection != null)
					{
						// The old button is deselected before the new one is selected.
						lastSelection.OnDeselect(false);
					}
					if (m_selectableList[id] != null)
					{
						m_selectableList[id].OnSelect(false);
					}
				}

				displayChanged = true;
			}

			return displayChanged;
		}

		public bool IsSelected()
		{
			// With no local human members the loop never runs, so the result stays true.
			bool result = true;

			// Local lobbies and mid-game swaps end when every local human has a fully validated
			// pick; online pre-match selection ends only at the deadline.
			if ((LevelLoadingContext.Instance().LobbyType == ELobbyType.Local) || (LevelFlow.Instance().CurrentState != ELevelFlowState.VehicleSelection))
			{
				int playersCount = m_lobby.MemberCount;
				for (int i = 0; i < playersCount; ++i)
				{
					Persona persona = m_lobby.GetMemberByArrayIndex(i);
					if ((persona.IsLocal == true) && (persona.IsNPC == false))
					{
						DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
						VehicleSelectionDescription vehSelectionDesc = daoLobby.VehicleSelection;
						if (vehSelectionDesc.IsFullyValidated == false)
						{
							// Local player hasn't selected a valid local vehicle yet
							result = false;
							break;
						}
					}
				}
			}
			else
			{
				// Selection ends once the timer runs out
				result = GameTime.Time > m_screenCloseDeadline;
			}

			return result;
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public bool IsComplete()
		{
			return m_stage == EStage.Finished;
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void SetStage(EStage stage)
		{
			m_stage = stage;

			switch (m_stage)
			{
				case EStage.Selecting:
				{
					break;
				}
				case EStage.Waiting:
				{
					// Restarts the minimum wait counted in GameUpdate.
					m_timer = 0.0f;

					// disable input
					SetActions();

					break;
				}
				case EStage.Fading:
				{
					EngineUiModule.Instance().TriggerUIFadeOn();
					break;
				}
				case EStage.Finished:
				{
					// if ed sim then close the overlay now
					if (LevelFlow.Instance().CurrentState != ELevelFlowState.VehicleSelection)
					{
						OverlaySystem.Instance().Close(OP_CarSelect.c_pageId, null);
						EngineUiModule.Instance().TriggerUIFadeOff();
					}

					break;
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		[UiActionable]
		public void OnSelect()
		{
			if (m_useLocalSelection == false)
			{
				// Single mode only; a second select while locked is ignored.
				if (m_hasSelectedList[0] == false)
				{
					// Lock ourselves
					Lock(0, PersonaManager.Instance().LocalLeadPersona, CurrentSelectable);
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public void Lock(int id, Persona persona, UiSelectable selectable)
		{
			// Ids outside 0 to 3 are ignored because the per-player arrays hold four entries.
			if ((id >= 0) && (id < 4))
			{
				// Play the sound event for the local player
				SelectVehicle(persona, selectable);
				// Setting m_triggered lets LoadVehicles show the locked vehicle at once, without
				// waiting for the hover cooldown.
				m_triggered[id] = true;
				m_lastSelectableList[id] = selectable;

				SetSelectionLocked(persona, true);
				m_hasSelectedList[id] = true;
				// Clears the hover; in local mode a null entry is what lets GameHandleInput route
				// B to Unlock.
				SetHoveredSelectable(id, (UiSelectable)null);

				if (m_useLocalSelection == false)
				{
					// The prompts switch to the selected set only pre-match in single mode; local
					// mode switches them in GameUpdate.
					if (LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection)
					{
						// Normal selection on multiplayer lobby
						if (LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Battle)
						{
							SetActions(c_soloBattleSelectedActionHash);
						}
						else
						{
							SetActions(c_soloSelectedActionHash);
						}
					}
				}
				else
				{
					// Special case of selection on local select mode, trigger the button press sound as we're skipping the 
					// normal button press code path
					UiButton uiButton = selectable as UiButton;
					if (uiButton != null)
					{
						uiButton.TriggerPressAudio();
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		[UiActionable]
		public void OnCancel()
		{
			if (m_useLocalSelection == false)
			{
				// Single mode only, and only if slot 0 is locked.
				if (m_hasSelectedList[0] == true)
				{
					Unlock(0, PersonaManager.Instance().LocalLeadPersona);
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public void Unlock(int id, Persona persona)
		{
			if ((id >= 0) && (id < 4))
			{
				// Returns the DAO to Hovered with the current index, then hovers the saved button
				// again.
				m_hasSelectedList[id] = false;
				SetSelectionLocked(persona, false);

				UiSelectable newSelection = m_lastSelectableList[id];
				if (newSelection != null)
				{
					// If the saved button can no longer be chosen, the hover moves to the next
					// button on its right.
					if (newSelection.interactable == false)
					{
						UiButton uiButton = newSelection as UiButton;
						newSelection = uiButton.FindSelectableOnRight(false);
					}
				}
				SetHoveredSelectable(id, newSelection);
				m_lastSelectableList[id] = null;

				if (m_useLocalSelection == false)
				{
					// Unlocked selection on multiplayer lobby
					if (LevelLoadingContext.Instance().GameArchetype == EGameArchetype.Battle)
					{
						SetActions(c_soloBattleUnselectedActionHash);
					}
					else
					{
						SetActions(c_soloUnselectedActionHash);
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		[UiActionable]
		public void OnBack()
		{
			// Only a mid-game swap can be backed out of; Fading leads to Finished, which closes
			// the page.
			if(LevelFlow.Instance().CurrentState != ELevelFlowState.VehicleSelection)
			{
				SetStage(EStage.Fading);
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		[UiActionable]
		public void OnAbilitiesHelp()
		{
			OverlaySystem overlaySystem = OverlaySystem.Instance();

			// Opened once; Close shuts it if it is still open.
			if (overlaySystem.IsPageOpen(OP_AbilitiesHelp.c_pageId) == false)
			{
				overlaySystem.Open(OP_AbilitiesHelp.c_pageId, null);
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private UiSelectable GetCurrentSelectedFromPersonaVehicleIndex(Persona persona)
		{
			// Load the indicated temporary vehicle
			bool isSelf = persona.IsLocal && !persona.IsNPC;
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();

			VehicleSelectionDescription vehicleSelDesc = daoLobby.VehicleSelection;
			// A local human's UnsafeIndex includes an unconfirmed hover, while other members are
			// matched on their ValidatedIndex.
			int selectedVehicleIdx = isSelf ? vehicleSelDesc.UnsafeIndex : vehicleSelDesc.ValidatedIndex;
			VehicleProperties vehicleProperties = VehicleLoaderModule.Instance().GetVehicleProperties(selectedVehicleIdx);

			for (int i = 0; i < m_vehicleButtons.Length; ++i)
			{
				if (m_vehicleButtons[i] != null)
				{
					VehicleProperties buttonVehicle = m_vehicleButtons[i].GetVehicleProperties();
					// Buttons are matched by reference to the same VehicleProperties object, not
					// by name.
					if (buttonVehicle == vehicleProperties)
					{
						return m_vehicleButtons[i];
					}
				}
			}
			// Returns null when no button matches.
			return null;
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void SelectVehicle(Persona persona, UiSelectable selected)
		{
			if ((persona != null) && (selected != null))
			{
				// Anything that is not one of this page's vehicle buttons is ignored.
				UiButtonVehicle vehicleSelectable = GetButtonVehicle(selected);
				if (vehicleSelectable != null)
				{
					int vindex = 0;
					if (VehicleLoaderModule.Instance().GetVehicleIndex(vehicleSelectable.m_vehicleProperties, out vindex))
					{
						bool wantToUpDateEntireLobby = false;

						if (m_useLocalSelection == false)
						{
							// In a Local lobby with ECarSelection.Same the lead persona's hover is
							// written for every lobby member, so all of them share one vehicle.
							if ((persona == PersonaManager.Instance().LocalLeadPersona) && (LevelLoadingContext.Instance().LobbyType == ELobbyType.Local) && (LevelLoadingContext.Instance().CarSelection == ECarSelection.Same))
							{
								// Tell everyone
								wantToUpDateEntireLobby = true;
							}
						}

						if (wantToUpDateEntireLobby == true)
						{
							int count = m_lobby.MemberCount;
							for (int i = 0; i < count; i++)
							{
								Persona localPlayer = m_lobby.GetMemberByArrayIndex(i);
								SetHoveringSelection(localPlayer, vindex);
							}
						}
						else
						{
							// Tell one player
							SetHoveringSelection(persona, vindex);
						}
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void SelectVehicles()
		{
			if (m_useLocalSelection == false)
			{
				// Seeds the DAO from the initial hover and marks it triggered, so the first
				// LoadVehicles shows it without the cooldown.
				SelectVehicle(PersonaManager.Instance().LocalLeadPersona, m_currentSelected);
				m_triggered[0] = true;
			}
			else
			{
				int playersCount = m_lobby.MemberCount;
				for (int i = 0; i < playersCount; ++i)
				{
					Persona memberPersona = m_lobby.GetMemberByArrayIndex(i);
					if (memberPersona.IsLocal == true && memberPersona.IsNPC == false)
					{
						int lobbyIndex = memberPersona.LobbyIndex;
						if ((lobbyIndex >= 0) && (lobbyIndex < 4))
						{
							SelectVehicle(memberPersona, m_selectableList[lobbyIndex]);
							m_triggered[lobbyIndex] = true;
						}
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void LoadVehicles()
		{
			// Display slots are handed out in lobby order to local humans and, when teams are on,
			// to members on the lead persona's team. For example, with a remote opponent, a local
			// player and a teammate, the local player gets slot 0 and the teammate slot 1.
			TeamManager.TeamID localTeamID = PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOLobby>().TeamChoice;
			int pillIndex = 0;
			PersonaManager playerManager = PersonaManager.Instance();
			GameLobbyGroup lobby = playerManager.GameLobby;
			int playersCount = lobby.MemberCount;
			for (int i = 0; i < playersCount; ++i)
			{
				Persona gameLobbyLocalPlayer = lobby.GetMemberByArrayIndex(i);

				// Next update the vehicles
				if (pillIndex < m_numPlayers)
				{
					DAOLobby daoLobby = gameLobbyLocalPlayer.GetDAO<DAOLobby>();

					bool valid = false;
					int vehicleIndex = -1;

					if ((gameLobbyLocalPlayer.IsLocal == true) && (gameLobbyLocalPlayer.IsNPC == false))
					{
						valid = true;

						// Local player is trying to change her/his vehicle (be it a pending validation, pending swap or safe crossgame swap)
						if ((daoLobby.VehicleSelection.ValidatedIndex != -1) && (daoLobby.VehicleSelection.IsFullyValidated == true))
						{
							// SafeIndex is only trustworthy when this is a valid value and IsFullyValidated is true 
							// (this also allows us to skip the m_triggered[] accepted gating situation below in case there is no change to make)
							vehicleIndex = daoLobby.VehicleSelection.ValidatedIndex;
						}
						else
						{
							if (m_useLocalSelection == false)
							{
								// For single selection, do not change the selected vehicle until the 'trigger' callback happened 
								// (via SelectVehicle() on the selected widget [buttonvehicle])
								if (m_triggered[0] == true)
								{
									vehicleIndex = daoLobby.VehicleSelection.UnsafeIndex;
								}
							}
							else
							{
								// For multiple local players, do not change each vehicle until the 'trigger' callback happened 
								// (via SelectVehicle() on the selected widget [buttonvehicle])
								if ((daoLobby.LobbyIndex >= 0) && (daoLobby.LobbyIndex < 4))
								{
									if (m_triggered[daoLobby.LobbyIndex] == true)
									{
										vehicleIndex = daoLobby.VehicleSelection.UnsafeIndex;
									}
								}
							}
						}
					}
					else
					{
						if (LevelLoadingContext.Instance().TeamsEnabled && daoLobby.TeamChoice == localTeamID)
						{
							// Remote player (trusted data)
							valid = true;
							vehicleIndex = daoLobby.VehicleSelection.ValidatedIndex;
						}
					}

					if (valid == true)
					{
						// An index of -1 empties the slot, so that player's preview disappears
						// until they pick again.
						if (vehicleIndex != -1)
						{
							VehicleProperties properties = VehicleLoaderModule.Instance().GetVehicleProperties(vehicleIndex);
							LoadVehicle(pillIndex, properties, gameLobbyLocalPlayer);
						}
						else
						{
							if (m_currentVehicle[pillIndex] != null)
							{
								AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle[pillIndex]);
								m_currentVehicle[pillIndex] = null;
								m_currentVehicleAnimating[pillIndex] = false;
							}
						}
						// Only included members advance the slot; skipped members leave no gap.
						++pillIndex;
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void LoadVehicle(int slotIndex, VehicleProperties properties, Persona persona)
		{
			UiFrontendWorldScene scene = FrontendWorldSceneSystem.Instance().GetCurrentScene();
			if (scene != null)
			{
				DAOPlayerCustomisation customisationDao = persona.GetDAO<DAOPlayerCustomisation>();
				DAOPlayerUnlocks unlocksDao = persona.GetDAO<DAOPlayerUnlocks>();

				VehicleChoice vehicleClothing = customisationDao.GetVehicleCustomisation(properties, unlocksDao, false);

				bool create = false;

				// The preview is rebuilt only when the customised vehicle name differs, so
				// hovering the same vehicle again leaves it alone.
				if (m_currentVehicle[slotIndex] == null)
				{
					create = true;
				}
				else if (vehicleClothing.VehicleName != m_currentVehicle[slotIndex].VehicleChoice.VehicleName)
				{
					AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle[slotIndex]);
					m_currentVehicle[slotIndex] = null;
					m_currentVehicleAnimating[slotIndex] = false;
					create = true;
				}

				if (create == true)
				{
					// Parented under the scene's car anchor for the current layout and this slot.
					Transform sceneParent = scene.GetCarPosition(m_numObjects, slotIndex).transform;

					m_currentVehicle[slotIndex] = AvatarVehicleModule.Instance().CreateAvatarVehicle(properties.LocalisationTag, vehicleClothing, sceneParent);
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void SetHoveringSelection(Persona persona, int vehicleIndex)
		{
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();

			VehicleSelectionDescription vehSelectionDesc = daoLobby.VehicleSelection;
			// During the pre-match selection state the validation method forgets the confirmed pick; when swapping
			// mid-game it keeps it.
			bool preValidationLocked = LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection;
			// The -1 passed last is handed through unchanged to VehicleSelectionDescription.Set.
			vehSelectionDesc.Set(VehicleSelectionDescription.VehicleSelectionState.Hovered,
									vehicleIndex,
									preValidationLocked ? VehicleSelectionDescription.ValidationMethod.ForgetValidated : VehicleSelectionDescription.ValidationMethod.KeepValidated,
									-1);
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void SetSelectionLocked(Persona persona, bool locked)
		{
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();

			// Reuses the index already written by hovering, so SelectVehicle must run before this
			// when locking.
			int curSelected = daoLobby.VehicleSelection.UnsafeIndex;
			VehicleSelectionDescription.VehicleSelectionState newState = VehicleSelectionDescription.VehicleSelectionState.Hovered;
			bool preValidationLocked = LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection;
			// Unlocking writes Hovered; locking asks for Requested pre-match or RequestedForSwap
			// during play.
			if (locked == true)
			{
				if (LevelFlow.Instance().CurrentState != ELevelFlowState.VehicleSelection)
				{
					// If we're at the start of a game session, 'swaps' must be validated and result in a restart of the game session
					newState = VehicleSelectionDescription.VehicleSelectionState.RequestedForSwap;
				}
				else
				{
					newState = VehicleSelectionDescription.VehicleSelectionState.Requested;
				}
			}

			VehicleSelectionDescription vehSelectionDesc = daoLobby.VehicleSelection;
			vehSelectionDesc.Set(newState, curSelected,
									preValidationLocked ? VehicleSelectionDescription.ValidationMethod.ForgetValidated : VehicleSelectionDescription.ValidationMethod.KeepValidated,
									-1);
			// Signals the vehicle selection so the change is synced over the network.
			persona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_VehicleSelection, false);
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void SetPlayerPills()
		{
			PersonaManager playerManager = PersonaManager.Instance();

			TeamManager.TeamID localTeamID = playerManager.LocalLeadPersona.GetDAO<DAOLobby>().TeamChoice;

			// The layout's anchor count; slots beyond it are counted but get no position.
			int pillCount = m_pillPositions.Length;

			int pillIndex = 0;
			GameLobbyGroup lobby = playerManager.GameLobby;
			int playersCount = lobby.MemberCount;
			for (int i = 0; i < playersCount; ++i)
			{
				// Uses the same inclusion rules and order as LoadVehicles, so pill i and preview i
				// belong to the same persona.
				Persona gameLobbyLocalPlayer = lobby.GetMemberByArrayIndex(i);

				// Next update the vehicles
				if (pillIndex < m_numPlayers)
				{
					bool setupPill = false;

					DAOLobby daoLobby = gameLobbyLocalPlayer.GetDAO<DAOLobby>();
					if ((gameLobbyLocalPlayer.IsLocal == true) && (gameLobbyLocalPlayer.IsNPC == false))
					{
						setupPill = true;
					}
					else
					{
						if (LevelLoadingContext.Instance().TeamsEnabled && daoLobby.TeamChoice == localTeamID)
						{
							setupPill = true;
						}
					}

					if (setupPill == true)
					{
						if (pillIndex < (int)EConstants.MaxVehicles)
						{
							if (pillIndex < pillCount)
							{
								m_playerPills[pillIndex].transform.position = m_pillPositions[pillIndex].transform.position;
								m_playerPills[pillIndex]._SetActive(true);
								// Set gives the pill its persona, which UpdatePlayerVehicles later
								// reads back through the pill.
								m_playerPills[pillIndex].Set(gameLobbyLocalPlayer);

								m_playerReady[pillIndex].transform.position = m_readyPositions[pillIndex].transform.position;
								m_playerLoading[pillIndex].transform.position = m_loadingPositions[pillIndex].transform.position;
							}
						}

						++pillIndex;
					}
				}
			}

			// Hides every pill and indicator from the first unused slot up to six, so a smaller
			// layout leaves nothing visible.
			for (int i = pillIndex; i < (int)EConstants.MaxVehicles; ++i)
			{
				m_playerPills[i]._SetActive(false);
				if (m_playerReady[i].activeSelf == true)
				{
					m_playerReady[i].SetActive(false);
				}
				if (m_playerLoading[i].activeSelf == true)
				{
					m_playerLoading[i].SetActive(false);
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private void UnsetPlayerPills()
		{
			// Hides all six slots, whatever layout was in use.
			for (int i = 0; i < (int)EConstants.MaxVehicles; ++i)
			{
				m_playerPills[i]._SetActive(false);
				if (m_playerReady[i].activeSelf == true)
				{
					m_playerReady[i].SetActive(false);
				}
				if (m_playerLoading[i].activeSelf == true)
				{
					m_playerLoading[i].SetActive(false);
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		// Sets each player pill's vehicle name, also decides to hide/show the player's loading and ready indicators
		private void UpdatePlayerPills()
		{
			int pillCount = m_pillPositions.Length;

			int pillIndex = 0;
			PersonaManager playerManager = PersonaManager.Instance();


			TeamManager.TeamID localTeamId = playerManager.LocalLeadPersona.GetDAO<DAOLobby>().TeamChoice;

			GameLobbyGroup lobby = playerManager.GameLobby;
			int playersCount = lobby.MemberCount;
			for (int i = 0; i < playersCount; ++i)
			{
				Persona persona = lobby.GetMemberByArrayIndex(i);

				// Next update the vehicles
				if (pillIndex >= m_numPlayers || pillIndex >= (int)EConstants.MaxVehicles || pillIndex >= pillCount)
				{
					break;
				}

				DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
				bool localPlayer = persona.IsLocal && !persona.IsNPC;
				bool teamPlayer = LevelLoadingContext.Instance().TeamsEnabled && daoLobby.TeamChoice == localTeamId;

				if (!localPlayer && !teamPlayer)
				{
					continue;
				}

				{
					VehicleSelectionDescription vehSelDesc = daoLobby.VehicleSelection;

					bool bSelInvalid = vehSelDesc.ValidatedIndex == -1;
					// The name follows the hover for local humans, and the confirmed pick for
					// teammates.
					int vehicleIndex = localPlayer ? vehSelDesc.UnsafeIndex : vehSelDesc.ValidatedIndex;
					// Loading shows while a slot has no valid preview yet.
					bool vehicleNotLoading = m_currentVehicle[pillIndex] == null || !m_currentVehicle[pillIndex].IsValid;
					// Ready shows only pre-match, once a validated index exists;
					// m_currentVehicleReady below is set in either flow state.
					bool vehicleReady = !bSelInvalid && LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection;

					m_currentVehicleReady[pillIndex] = !bSelInvalid;

					if (vehicleIndex != -1)
					{
						VehicleProperties properties = VehicleLoaderModule.Instance().GetVehicleProperties(vehicleIndex);
						m_playerPills[pillIndex].SetVehicleName(Localisation.GetTranslation(properties.LocalisationTag));
					}
					else
					{
						// Shown when there is neither a hover nor a confirmed pick.
						m_playerPills[pillIndex].SetVehicleName("???");
					}

					if (m_playerLoading[pillIndex].activeSelf != vehicleNotLoading)
					{
						// The vehicle needs to be loaded so display the loading text
						m_playerLoading[pillIndex].SetActive(vehicleNotLoading);
					}

					if (m_playerReady[pillIndex].activeSelf != vehicleReady)
					{
						m_playerReady[pillIndex].SetActive(vehicleReady);
					}
					m_playerPills[pillIndex].SetReady(vehicleReady);

					++pillIndex;
				}
			}
		}

		// ----------------------------------------------------------------------
		// Loop all players and see if the vehicle is loaded and ready, if it is for any of them, then animate-in + tell UI
		// ----------------------------------------------------------------------
		public void UpdatePlayerVehicles()
		{
			for (int i = 0; i < (int)EConstants.MaxVehicles; ++i)
			{
				// Waits until the preview object is valid before animating it.
				if (m_currentVehicle[i] != null && m_currentVehicle[i].IsValid)
				{
					if (m_currentVehicleReady[i] && !m_currentVehicleAnimating[i])
					{
						m_currentVehicle[i].Animations.PlayIdleAnim();
						if (LevelFlow.Instance().CurrentState == ELevelFlowState.VehicleSelection)
						{
							// The persona comes from the pill, which uses the same slot order as
							// the previews.
							Persona persona = m_playerPills[i].Persona;
							if (persona != null)
							{
								if ((persona.IsNPC == false) && (persona.IsLocal == true))
								{
									if (m_useLocalSelection == false)
									{
										// Single mode plays through emote event 0; local mode uses
										// the player's lobby index.
										PlaySelectEmote(0, m_currentVehicle[i]);
									}
									else
									{
										int lobbyIndex = persona.LobbyIndex;
										PlaySelectEmote(lobbyIndex, m_currentVehicle[i]);
									}
								}
							}
						}
						m_currentVehicleAnimating[i] = true;
					}
					else if (m_currentVehicleReady[i] == false && m_currentVehicleAnimating[i] == true)
					{
						m_currentVehicle[i].Animations.StopIdleAnim();
						m_currentVehicleAnimating[i] = false;
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		private UiButtonVehicle GetButtonVehicle(UiSelectable selectable)
		{
			for (int i = 0; i < m_vehicleButtons.Length; ++i)
			{
				// Reference match against the page's vehicle buttons; returns null for anything
				// else.
				if (m_vehicleButtons[i] == selectable)
				{
					return m_vehicleButtons[i];
				}
			}

			return null;
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public void PlaySelectEmote(int id, GDObject vehicleObject)
		{
			// Play the hello emote on the vehicle
			if (vehicleObject != null && vehicleObject.IsValid)
			{
				SoundEventDescription soundEventDescription = GDEmoteInstance.ComputeSoundDescription(EmoteBespokeBehaviour.Reference, "comms_hello", null, vehicleObject, true, 0);
				// Plays only when the computed description differs from the one this player's
				// event already holds.
				if (!soundEventDescription.Equals(m_emoteSoundEvent[id].Description))
				{
					m_emoteSoundEvent[id].Description = soundEventDescription;
					m_emoteSoundEvent[id].Play();
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------

		public void UpdateSelectableButtons()
		{
			if (m_useLocalSelection == false)
			{
				Persona persona = PersonaManager.Instance().LocalLeadPersona;
				UpdateSelectableButton(0, persona);
			}
			else
			{
				int playersCount = m_lobby.MemberCount;
				for (int i = 0; i < playersCount; ++i)
				{
					Persona persona = m_lobby.GetMemberByArrayIndex(i);
					if ((persona.IsLocal == true) && (persona.IsNPC == false))
					{
						int lobbyIndex = persona.LobbyIndex;
						if ((lobbyIndex >= 0) && (lobbyIndex < 4))
						{
							UpdateSelectableButton(lobbyIndex, persona);
						}
					}
				}
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public void UpdateSelectableButton(int id, Persona persona)
		{
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
			VehicleSelectionDescription vehSelectionDesc = daoLobby.VehicleSelection;

			bool lock_selection = false;

			// If the DAO is back in Hovered while the page still counts this player as locked, the
			// page unlocks them too, so both agree.
			if (vehSelectionDesc.UnsafeState == VehicleSelectionDescription.VehicleSelectionState.Hovered)
			{
				if (m_hasSelectedList[id] == true)
				{
					lock_selection = true;
				}
			}

			if (lock_selection == true)
			{
				// Can't 'click' the vehicle buttons on local multiplayer select lobby so do it here
				Unlock(id, persona);
			}

			UiSelectable selection = null;
			if (m_useLocalSelection == false)
			{
				selection = m_currentSelected;
			}
			else
			{
				selection = m_selectableList[id];
			}

			// A hovered button that became unusable moves the hover to the next button on its
			// right.
			if (selection != null && selection.interactable == false)
			{
				UiButton uiButton = selection as UiButton;
				SetHoveredSelectable(id, uiButton.FindSelectableOnRight(false));
			}
		}

		// ----------------------------------------------------------------------
		// ----------------------------------------------------------------------
		public void UpdateVehicleButtonsInteractibility()
		{
			LevelLoadingContext lobbyLoadingContext = LevelLoadingContext.Instance();
			List<string> vehicles = lobbyLoadingContext.AllowedVehicles;
			int num_vehicles = vehicles.Count;

			PersonaManager personaManager = PersonaManager.Instance();
			TeamManager.TeamID localTeamID = personaManager.LocalLeadPersona.GetDAO<DAOLobby>().TeamChoice;

			for (int i = 0; i < m_vehicleButtons.Length; ++i)
			{
				int vehicleIndex = 0;
				VehicleLoaderModule.Instance().GetVehicleIndex(m_vehicleButtons[i].m_vehicleProperties, out vehicleIndex);
				string vehicleName = m_vehicleButtons[i].m_vehicleProperties.VehicleName;

				// An empty allowed list allows every vehicle; otherwise the button's vehicle name
				// must be in it.
				bool isAllowed = num_vehicles == 0 || vehicles.Contains(vehicleName);

				bool otherPlayerSelected = false;

				bool isExclusive = VehicleSelectionDescription.VehicleIsExclusivelyTaken(null, vehicleIndex, localTeamID, out otherPlayerSelected);
				bool enabled = isExclusive && !otherPlayerSelected;

				// The button can be chosen only when its vehicle is allowed and the exclusivity
				// check does not report the vehicle as taken with no other player on it.
				if (isAllowed && !enabled)
				{
					m_vehicleButtons[i].interactable = true;
				}
				else
				{
					m_vehicleButtons[i].interactable = false;
				}

				// Sets internal data object on sub scene objects
				if (m_vehicleButtons[i])
				{
					m_vehicleButtons[i].Set(true);
					if (m_useLocalSelection)
					{
						// In local mode each button gets the per-player hover and lock arrays; in
						// single mode it gets none.
						m_vehicleButtons[i].SetSelectableList(m_selectableList, m_lastSelectableList);
					}
					else
					{
						m_vehicleButtons[i].SetSelectableList(null, null);
					}
				}
			}
		}
	}
}
