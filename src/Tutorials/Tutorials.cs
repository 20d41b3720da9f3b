/*
 * Holds the tutorial's authored settings and the runtime stages that act on them.
 * TutorialProperties is a ScriptableObject asset with one serialized settings object per stage,
 * and GetStageProperties maps an ETutorialStage value to that object. Each TutorialStage subclass
 * fetches its settings from the module's properties in Initialise and polls game or UI state in
 * Update. It reacts to notification open, dismiss and action callbacks, drops its references in
 * Shutdown, and moves the tutorial forward only through RequestStageChange. The base class keeps
 * one pause flag so that a stage which paused the game for a blocking message also resumes it.
 * Indicator-detail objects give the HUD a target and a live score for each stage.
 */
using RestSharp;
using System;
using XInputDotNetPure;

namespace Tutorials
{
	//
	// Quit Or Continue section
	//

	[System.Serializable]
	public class TutorialStagePropertiesQuitOrContinue : TutorialProperties.TutorialStageProperties
	{
		/// <summary>
		/// Prompt for the quit-or-continue stage. GetPromptDetails returns it, so generic code can
		/// show the prompt without knowing this subclass.
		/// </summary>
		[UnityEngine.SerializeField]
		private TutorialProperties.TutorialPromptDetails m_introMessageDetails = new TutorialProperties.TutorialPromptDetails();

		public TutorialProperties.TutorialPromptDetails IntroMessageDetails
		{
			get { return m_introMessageDetails; }
		}

		/// <summary>
		/// Exposes the intro message as this stage's prompt through the base-class hook.
		/// </summary>
		public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
		{
			return m_introMessageDetails;
		}
	}


	//
	// Race Restart section
	//

	[System.Serializable]
	public class TutorialStagePropertiesRaceRestart : TutorialProperties.TutorialStageProperties
	{
		// Lap limit for the Tutorial
		[UnityEngine.SerializeField]
		private int m_lapLimit = 3;

		/// <summary>
		/// Message shown when the race restarts. It is also what GetPromptDetails returns for this
		/// stage.
		/// </summary>
		[UnityEngine.SerializeField]
		private TutorialProperties.TutorialPromptDetails m_restartMessageDetails = new TutorialProperties.TutorialPromptDetails();

		//
		// Public Methods
		//

		public int LapLimit
		{
			get { return m_lapLimit; }
		}

		public TutorialProperties.TutorialPromptDetails RestartMessageDetails
		{
			get { return m_restartMessageDetails; }
		}

		public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
		{
			return m_restartMessageDetails;
		}
	}


	//
	// Race Setup section
	//

	[System.Serializable]
	public class TutorialStagePropertiesRaceSetup : TutorialProperties.TutorialStageProperties
	{
		/// <summary>
		/// Sets how many entries the default AI vehicle choice array is built with.
		/// </summary>
		public const int c_expectedAiCount = 11;

		[UnityEngine.SerializeField]
		private TutorialProperties.TutorialPromptDetails m_welcomeMessageDetails = new TutorialProperties.TutorialPromptDetails();

		[UnityEngine.SerializeField]
		private Gameplay.Progression.VehicleChoice       m_playerVehicleChoice = new Gameplay.Progression.VehicleChoice();

		/// <summary>
		/// Built with c_expectedAiCount entries, so a fresh asset starts with one slot per expected
		/// AI racer.
		/// </summary>
		[UnityEngine.SerializeField]
		private Gameplay.Progression.VehicleChoiceArray  m_aiVehicleChoices = new Gameplay.Progression.VehicleChoiceArray(TutorialStagePropertiesRaceSetup.c_expectedAiCount);

		//
		// Public Methods
		//

		public TutorialProperties.TutorialPromptDetails WelcomeMessageDetails
		{
			get { return m_welcomeMessageDetails; }
		}

		public Gameplay.Progression.VehicleChoice PlayerVehicleChoice
		{
			get { return m_playerVehicleChoice; }
		}

		public Gameplay.Progression.VehicleChoiceArray AiVehicleChoices
		{
			get { return m_aiVehicleChoices; }
		}

		/// <summary>
		/// The welcome message is this stage's prompt.
		/// </summary>
		public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
		{
			return m_welcomeMessageDetails;
		}
	}


	//
	// Weapon Tutorial section
	//

	[System.Serializable]
	public class TutorialStagePropertiesWeaponTutorial : TutorialProperties.TutorialStageProperties
	{
		/// <summary>
		/// Float delay read through SubsequentMessageDelay. It defaults to 5.0 unless the asset
		/// overrides it.
		/// </summary>
		[UnityEngine.SerializeField]
		private float m_subsequentMessageDelay = 5.0f;

		[UnityEngine.SerializeField]
		private TutorialProperties.TutorialPromptDetails m_weaponMessageDetails = new TutorialProperties.TutorialPromptDetails();

		public float SubsequentMessageDelay
		{
			get { return m_subsequentMessageDelay; }
		}

		public TutorialProperties.TutorialPromptDetails WeaponMessageDetails
		{
			get { return m_weaponMessageDetails; }
		}

		public override TutorialProperties.TutorialPromptDetails GetPromptDetails()
		{
			return m_weaponMessageDetails;
		}
	}


	/// <summary>
	/// Registers the asset as a game property that is loaded at startup, so the tutorial stages can
	/// read it through the module at any time.
	/// </summary>
	[Engine.GameAsset(GameAssetType.GameProperty, FriendlyName = "Tutorial Properties", LoadAtStartup = true)]
	public class TutorialProperties : UnityEngine.ScriptableObject
	{
		/// <summary>
		/// One on-screen input prompt: text plus either a gamepad button or an axis with a
		/// direction, and a flag for using the in-game icon. The button and axis default to the MAX
		/// members of their enums rather than to a real input.
		/// </summary>
		[System.Serializable]
		public class ButtonPromptDetails
		{
			[UnityEngine.SerializeField]
			private Engine.UI.CommonAxisDirections          m_buttonPromptAxisDirection;

			[UnityEngine.SerializeField]
			private bool                                    m_useInGameIcon;

			// Displayed to the player
			[UnityEngine.SerializeField]
			private string                                  m_buttonPromptText = string.Empty;

			// Button or Axis Gamepad buttons
			[UnityEngine.SerializeField]
			private Engine.CommonGamePad.CommonButtons      m_buttonPrompt = Engine.CommonGamePad.CommonButtons.BUTTON_MAX;

			/// <summary>
			/// Axis alternative to m_buttonPrompt, read through the Axis property together with
			/// AxisDirection.
			/// </summary>
			[UnityEngine.SerializeField]
			private Engine.CommonGamePad.CommonAxes         m_buttonPromptAlt = Engine.CommonGamePad.CommonAxes.AXIS_MAX;

			//
			// Public Methods
			//

			public string PromptText
			{
				get { return m_buttonPromptText; }
			}

			public Engine.CommonGamePad.CommonButtons Button
			{
				get { return m_buttonPrompt; }
			}

			public Engine.CommonGamePad.CommonAxes Axis
			{
				get { return m_buttonPromptAlt; }
			}

			public Engine.UI.CommonAxisDirections AxisDirection
			{
				get { return m_buttonPromptAxisDirection; }
			}

			public bool UseInGameIcon
			{
				get { return m_useInGameIcon; }
			}
		}

		/// <summary>
		/// One tutorial message: icon, localisation tag for the body, a blocking flag, and separate
		/// prompts for dismissing it and for performing the action.
		/// </summary>
		[System.Serializable]
		public class TutorialPromptDetails
		{
			//
			// Message body icon
			//
			[UnityEngine.SerializeField]
			private UnityEngine.Sprite              m_messageIcon;

			/// <summary>
			/// Defaults to true, so a new message is blocking unless the asset clears it.
			/// </summary>
			[UnityEngine.SerializeField]
			private bool                            m_isBlockingMessage = true;

			// Message body text
			[UnityEngine.SerializeField]
			private string                          m_messageLoctag = string.Empty;

			[UnityEngine.SerializeField]
			// Button prompt to dismiss the MessageLoctag
			private ButtonPromptDetails             m_dismissPrompt = new TutorialProperties.ButtonPromptDetails();

			[UnityEngine.SerializeField]
			// Button prompt to perform the action
			private ButtonPromptDetails             m_actionPrompt = new TutorialProperties.ButtonPromptDetails();

			//
			// Public Methods
			//

			public bool IsBlockingMessage
			{
				get { return m_isBlockingMessage; }
			}

			public string MessageLoctag
			{
				get { return m_messageLoctag; }
			}

			public UnityEngine.Sprite MessageIcon
			{
				get { return m_messageIcon; }
			}

			public ButtonPromptDetails DismissPrompt
			{
				get { return m_dismissPrompt; }
			}

			public ButtonPromptDetails ActionPrompt
			{
				get { return m_actionPrompt; }
			}
		}

		/// <summary>
		/// Authored data for a HUD indicator. Stages turn it into an OsdIndicatorDetails by passing
		/// GetMessageText(), TargetScore and Icon.
		/// </summary>
		[System.Serializable]
		public class OsdIndicatortProperties
		{
			//
			// Indicator icon
			//
			[UnityEngine.SerializeField]
			private UnityEngine.Sprite m_icon;

			/// <summary>
			/// Authored target count. The battle-zones indicator replaces it at runtime with the
			/// level's zone count.
			/// </summary>
			[UnityEngine.SerializeField]
			private int m_targetScore;

			// Indicator text
			[UnityEngine.SerializeField]
			private string m_messageLoctag = string.Empty;

			// If the body of text has a placeholder, it will be replaced with this text or value
			[UnityEngine.SerializeField]
			private string m_messageReplaceText = string.Empty;

			[UnityEngine.SerializeField]
			private string m_messageReplaceValue = string.Empty;

			//
			// Public Methods
			//

			public UnityEngine.Sprite Icon
			{
				get { return m_icon; }
			}

			public int TargetScore
			{
				get { return m_targetScore; }
			}

			/// <summary>
			/// Translates the tag, then swaps every occurrence of the placeholder for the
			/// replacement value. For example, a translation "Complete {0} laps" with replace text
			/// "{0}" and value "3" gives "Complete 3 laps".
			/// </summary>
			public string GetMessageText()
			{
				string messageText = Engine.Localisation.GetTranslation(m_messageLoctag);
				// The replacement is skipped when the placeholder is null or empty, because
				// string.Replace throws on an empty search string.
				if (m_messageReplaceText != null && m_messageReplaceText.Length > 0)
				{
					messageText = messageText.Replace(m_messageReplaceText, m_messageReplaceValue);
				}
				return messageText;
			}
		}

		// Base class used to group all TutorialStageProperties
		[System.Serializable]
		public abstract class TutorialStageProperties
		{
			/// <summary>
			/// Protected because the class is abstract; only stage-specific subclasses are
			/// instantiated.
			/// </summary>
			protected TutorialStageProperties()
			{
			}

			/// <summary>
			/// Returns null by default, so stages without a prompt hand back null and callers must
			/// allow for it.
			/// </summary>
			public virtual TutorialPromptDetails GetPromptDetails()
			{
				return null;
			}
		}


		/// <summary>
		/// Groups the action lists run on message open and close and on new or final laps. Each is
		/// a GDActionArray, not raw audio.
		/// </summary>
		[System.Serializable]
		public class AudioEvents
		{
			[UnityEngine.SerializeField]
			private GameDesign.GDActionArray m_onOpenMessage = new GameDesign.GDActionArray();

			[UnityEngine.SerializeField]
			private GameDesign.GDActionArray m_onCloseMessage = new GameDesign.GDActionArray();

			[UnityEngine.SerializeField]
			private GameDesign.GDActionArray m_onFinalLap = new GameDesign.GDActionArray();

			[UnityEngine.SerializeField]
			private GameDesign.GDActionArray m_onNewLap = new GameDesign.GDActionArray();

			//
			// Public Methods
			//

			public GameDesign.GDActionArray OnOpenMessageActions
			{
				get { return m_onOpenMessage; }
			}

			public GameDesign.GDActionArray OnCloseMessageActions
			{
				get { return m_onCloseMessage; }
			}

			public GameDesign.GDActionArray OnFinalLap
			{
				get { return m_onFinalLap; }
			}

			public GameDesign.GDActionArray OnNewLap
			{
				get { return m_onNewLap; }
			}
		}

		//
		// Serialised Data
		//

		[UnityEngine.SerializeField]
		private bool                                  m_tutorialsEnabled = true;

		// Track/Arena used during the tutorial, referenced by tag
		[UnityEngine.SerializeField]
		private string                                m_raceTrack = "track_tyrm_a";

		/// <summary>
		/// Tag of the arena used for the battle part of the tutorial, read through BattleArena.
		/// </summary>
		[UnityEngine.SerializeField]
		private string                                m_battleArena = "arena_grdn_a";

		//
		// Tutorial Events for common lap interactions
		//
		[UnityEngine.SerializeField]
		private AudioEvents                           m_audioEvents = new AudioEvents();

		//
		// Define all Tutorial Stages here
		//
		[UnityEngine.SerializeField]
		private TutorialStagePropertiesRaceSetup      m_stageRaceSetupProperties = new TutorialStagePropertiesRaceSetup();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesAccelerationMessage m_stageAccelerationMessageProperties = new TutorialStagePropertiesAccelerationMessage();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesFirstLapComplete m_stageFirstLapCompleteProperties = new TutorialStagePropertiesFirstLapComplete();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesFirstRaceComplete m_stageFirstRaceCompleteProperties = new TutorialStagePropertiesFirstRaceComplete();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesRaceRestart    m_stageRaceRestartProperties = new TutorialStagePropertiesRaceRestart();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesWeaponTutorial m_stageWeaponTutorialProperties = new TutorialStagePropertiesWeaponTutorial();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesBattleSetup    m_stageBattleSetupProperties = new TutorialStagePropertiesBattleSetup();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesBattleZones    m_stageBattleZonesProperties = new TutorialStagePropertiesBattleZones();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesBattleWithAI   m_stageBattleWithAIProperties = new TutorialStagePropertiesBattleWithAI();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesAbilitiesOverview m_stageAbilitiesOverviewProperties = new TutorialStagePropertiesAbilitiesOverview();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesMegaTutorial   m_stageMegaTutorialProperties = new TutorialStagePropertiesMegaTutorial();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesQuitOrContinue m_stageQuitOrContinueProperties = new TutorialStagePropertiesQuitOrContinue();

		[UnityEngine.SerializeField]
		private TutorialStagePropertiesHaveFun        m_stageHaveFunProperties = new TutorialStagePropertiesHaveFun();

		//
		// Public Methods
		//

		public bool TutorialsEnabled
		{
			get { return m_tutorialsEnabled; }
		}

		public string RaceTrack
		{
			get { return m_raceTrack; }
		}

		public string BattleArena
		{
			get { return m_battleArena; }
		}

		public AudioEvents GameModeAudioEvents
		{
			get { return m_audioEvents; }
		}

		/// <summary>
		/// Maps a stage id to its settings object with a switch. Stage ids not listed, such as
		/// Complete and Completing, return null. Callers cast the result with "as", so a wrong type
		/// also comes back as null.
		/// </summary>
		public TutorialStageProperties GetStageProperties(TutorialModule.ETutorialStage stageId)
		{
			TutorialStageProperties stagePropertyReference = null;

			switch (stageId)
			{
				case TutorialModule.ETutorialStage.RaceSetup:
					stagePropertyReference = m_stageRaceSetupProperties;
					break;

				case TutorialModule.ETutorialStage.AccelerationMessage:
					stagePropertyReference = m_stageAccelerationMessageProperties;
					break;

				case TutorialModule.ETutorialStage.FirstLapComplete:
					stagePropertyReference = m_stageFirstLapCompleteProperties;
					break;

				case TutorialModule.ETutorialStage.RaceRestart:
					stagePropertyReference = m_stageRaceRestartProperties;
					break;

				case TutorialModule.ETutorialStage.WeaponTutorial:
					stagePropertyReference = m_stageWeaponTutorialProperties;
					break;

				// FirstRaceFinished is served by the field named for the first race being
				// complete.
				case TutorialModule.ETutorialStage.FirstRaceFinished:
					stagePropertyReference = m_stageFirstRaceCompleteProperties;
					break;

				case TutorialModule.ETutorialStage.BattleSetup:
					stagePropertyReference = m_stageBattleSetupProperties;
					break;

				case TutorialModule.ETutorialStage.BattleZones:
					stagePropertyReference = m_stageBattleZonesProperties;
					break;

				case TutorialModule.ETutorialStage.BattleWithAI:
					stagePropertyReference = m_stageBattleWithAIProperties;
					break;

				case TutorialModule.ETutorialStage.AbilitiesOverview:
					stagePropertyReference = m_stageAbilitiesOverviewProperties;
					break;

				case TutorialModule.ETutorialStage.MegaTutorial:
					stagePropertyReference = m_stageMegaTutorialProperties;
					break;

				case TutorialModule.ETutorialStage.QuitOrContinue:
					stagePropertyReference = m_stageQuitOrContinueProperties;
					break;

				case TutorialModule.ETutorialStage.HaveFun:
					stagePropertyReference = m_stageHaveFunProperties;
					break;

				// Unlisted stages leave the reference null.
				default:
					break;
			}
			return stagePropertyReference;
		}
	}


	//
	// Base class to allow generic calls this code on OsdNotifications
	//

	public abstract class TutorialStage
	{
		//
		// General members
		//

		private bool m_timeScaleActive;
		/// <summary>
		/// Set once in the constructor, read through Stage, and used by subclasses to look up their
		/// own settings.
		/// </summary>
		private TutorialModule.ETutorialStage m_tutorialStage;

		/// <summary>
		/// Built by subclasses in Initialise and set to null in Shutdown. Some subclasses return it
		/// only after their message is dismissed.
		/// </summary>
		protected TutorialStage.OsdIndicatorDetails m_indicatorDetails;

		//
		// Public Methods
		//

		public TutorialStage( TutorialModule.ETutorialStage stage )
		{
			m_tutorialStage = stage;
		}
		
		public TutorialModule.ETutorialStage Stage
		{
			get { return m_tutorialStage; }
		}

		/// <summary>
		/// Clears the pause flag so a new run of the stage does not resume a pause it never made.
		/// Overrides call this first.
		/// </summary>
		public virtual void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			m_timeScaleActive = false;
		}

		/// <summary>
		/// Drops the indicator and clears the pause flag. It does not call SetGamePaused itself.
		/// </summary>
		public virtual void Shutdown(TutorialModule.ETutorialStage nextStageId)
		{
			m_indicatorDetails = null;

			m_timeScaleActive = false;
		}

		/// <summary>
		/// Acts only if this stage set the pause flag. It calls SetGamePaused(false, true) and
		/// clears the flag; if no GameStateLevel instance exists, the flag stays set.
		/// </summary>
		public virtual void OnCancelled(TutorialModule.ETutorialStage nextStageId)
		{
			if (m_timeScaleActive)
			{
				GameStateLevel levelState = GameStateLevel.Instance();
				if (levelState != null)
				{
					// Do not allow the game to be unpaused
					bool pauseGame = false;
					bool updatePauseState = true;
					levelState.SetGamePaused(pauseGame, updatePauseState);
					m_timeScaleActive = false;
				}
			}
		}

		/// <summary>
		/// Does nothing here. Subclasses call it first and then poll for their own exit conditions.
		/// </summary>
		public virtual void Update(float timeStep)
		{
		}

		/// <summary>
		/// Returns the stage's indicator, or null if none was built. Several subclasses override
		/// this to hide it until their message is dismissed.
		/// </summary>
		public virtual OsdIndicatorDetails GetOsdIndicatorDetails()
		{
			return m_indicatorDetails;
		}

		/// <summary>
		/// No stage closes its notification early by default.
		/// </summary>
		public virtual bool ShouldCloseNotification()
		{
			return false;
		}

		/// <summary>
		/// Only blocking messages pause the game. The flag records that this stage made the pause,
		/// so the dismiss and action handlers know to undo it. Without a level state nothing is
		/// paused and the flag stays false.
		/// </summary>
		public virtual void OnNotificationOpened( UI.TutorialModeMessage messageDetails )
		{
			if (messageDetails.BlockingMessage)
			{
				GameStateLevel levelState = GameStateLevel.Instance();
				if (levelState != null)
				{
					levelState.SetGamePaused(true, true);
					m_timeScaleActive = true;
				}
			}
		}

		/// <summary>
		/// Resumes the game only if this stage paused it. Because the flag is cleared, a second
		/// call does nothing.
		/// </summary>
		public virtual void OnNotificationDismissed()
		{
			if (m_timeScaleActive)
			{
				GameStateLevel levelState = GameStateLevel.Instance();
				if (levelState != null)
				{
					levelState.SetGamePaused(false, true);
					m_timeScaleActive = false;
				}
			}
		}

		/// <summary>
		/// Same resume rule as dismissal. Taking the prompt's action also lifts a pause this stage
		/// made.
		/// </summary>
		public virtual void OnNotificationAction()
		{
			if (m_timeScaleActive)
			{
				GameStateLevel levelState = GameStateLevel.Instance();
				if (levelState != null)
				{
					levelState.SetGamePaused(false, true);
					m_timeScaleActive = false;
				}
			}
		}

		//
		// Protected methods
		//

		protected virtual void RequestStageChange(TutorialModule.ETutorialStage nextStageId)
		{
			TutorialModule tutorialManager = TutorialModule.Instance();
			// Stages below HaveFun (free play) can move anywhere; once the current stage
			// is at or past that mark, a request to go back below it is silently ignored, so later
			// stages cannot fall back into earlier ones.
			if (((int)tutorialManager.GetCurrentTutorialStageId() < (int)TutorialModule.ETutorialStage.HaveFun) ||
				((int)nextStageId >= (int)TutorialModule.ETutorialStage.HaveFun))
			{
				// For example, from RaceSetup any stage may be requested; from HaveFun, a request
				// for RaceSetup is dropped.
				tutorialManager.SetCurrentTutorialStageId(nextStageId);
			}
		}

		/// <summary>
		/// Value holder for the HUD indicator. It keeps the text, target and icon given to the
		/// constructor, and its base current score is always 0 until a subclass supplies a live
		/// count.
		/// </summary>
		public class OsdIndicatorDetails
		{
			protected UnityEngine.Sprite m_targetIcon;
			protected string m_messageText = string.Empty;
			protected int m_targetScore = -1;

			//
			// Public Methods
			//
			public OsdIndicatorDetails(string messageText, int targetScore, UnityEngine.Sprite targetIcon)
			{
				m_messageText = messageText;
				m_targetScore = targetScore;
				m_targetIcon = targetIcon;
			}

			/// <summary>
			/// Returns the text passed to the constructor. The stages in this file pass
			/// already-translated text from GetMessageText.
			/// </summary>
			public virtual string GetMessageLoctag()
			{
				return m_messageText;
			}
			
			public virtual int GetTargetScore()
			{
				return m_targetScore;
			}
			
			public virtual UnityEngine.Sprite GetTargetIcon()
			{
				return m_targetIcon;
			}
			
			public virtual int GetCurrentScore()
			{
				return 0;
			}
		}

		/// <summary>
		/// Counts finished laps of the local lead entrant's vehicle.
		/// </summary>
		protected class RaceIndicatorDetails : TutorialStage.OsdIndicatorDetails
		{
			public RaceIndicatorDetails(string messageLoctag, int targetScore, UnityEngine.Sprite targetIcon) : base(messageLoctag, targetScore, targetIcon)
			{
			}

			public override int GetCurrentScore()
			{
				int currentLameCount = 0;

				GameDesign.GDVehicleObject vehicle = Gameplay.EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
				if ((vehicle != null) && vehicle.IsValid)
				{
					GameDesign.GDProgressComponent progress = vehicle.GetGameplayComponent<GameDesign.GDProgressComponent>();
					// Lap is one-based and the clamp keeps the result between 0 and the target.
					// With a target of 3, Lap 1 gives 0, Lap 3 gives 2, and Lap 5 gives 3.
					if (progress != null)
					{
						//[TUTORIAL.LAP_COUNT]
						//Current Lap - 1 : Player is 0 indexed, even though tag is 1 indexed
						currentLameCount = Engine.GenericUtils.Clamp(progress.Lap - 1, 0, m_targetScore);
					}
				}
				// Returns 0 when the vehicle is missing or invalid or has no progress component.
				return currentLameCount;
			}
		}
	}


	//
	// Defines what happens during the Abilities Overview stage
	//
	public class TutorialStageAbilitiesOverview : TutorialStage
	{
		/// <summary>
		/// True while the abilities help page was seen open, so that closing it can be detected as
		/// a change from open to closed.
		/// </summary>
		private bool m_wasOnOverviewPage;
		/// <summary>
		/// Counts time up to MessageDelay. Once it reaches the delay, the notification has been
		/// sent and the timer no longer advances.
		/// </summary>
		private float m_delayedMessageTimer;
		private TutorialStagePropertiesAbilitiesOverview m_properties;

		public TutorialStageAbilitiesOverview() : base(TutorialModule.ETutorialStage.AbilitiesOverview)
		{
		}

		/// <summary>
		/// Gives the player every ability and presets the mega charge from InitialMegaCharge, while
		/// keeping mega charge disabled for this stage.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			m_delayedMessageTimer = 0.0f;
			m_wasOnOverviewPage = false;

			// Enable abilities
			TutorialProperties properties = TutorialModule.Instance().GetProperties();
			// Kept for Update, which reads MessageDelay every frame.
			m_properties = properties.GetStageProperties(this.Stage) as TutorialStagePropertiesAbilitiesOverview;

			GameDesign.GDEntrantObject leadEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;

			if (leadEntrant != null && leadEntrant.PlayerFlow != null)
			{
				GameDesign.PlayerFlowTutorialBattle flow = leadEntrant.PlayerFlow.PlayerFlow as GameDesign.PlayerFlowTutorialBattle;
				if (flow != null)
				{
					flow.EnableAllAbilities();
					flow.SetMegaChargeRatio(m_properties.InitialMegaCharge);
					flow.SetMegaChargeEnabled(false);
				}
				else
				{
					//[TUTORIAL.CODE] Warning, could not get the PlayerFlow
				}
			}
			else
			{
				//[TUTORIAL.CODE] Warning, could not get the local lead entrant
			}
		}

		/// <summary>
		/// Drops the settings reference and resets the timer so a later Initialise starts clean.
		/// </summary>
		public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
		{
			base.Shutdown(nextStageId);

			m_properties = null;

			m_delayedMessageTimer = 0.0f;
		}

		/// <summary>
		/// With MessageDelay 2.0 and steps of 0.5, the fourth frame brings the timer to 2.0, the
		/// notification is registered, and later frames skip the block. With a delay of zero or
		/// less the first check already fails, so nothing is registered here.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			//
			// Message delay
			//
			if (m_delayedMessageTimer < m_properties.MessageDelay)
			{
				m_delayedMessageTimer += timeStep;
				if (m_delayedMessageTimer >= m_properties.MessageDelay)
				{
					GameDesign.GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension.AbilitiesOverview);
				}
			}

			//
			// Check if Overview page has been closed
			//
			bool isOnOverviewPage = false;
			// The page counts as open in any state except off, which also covers pages that are
			// still animating.
			Engine.UI.OverlaySystem ui = Engine.UI.OverlaySystem.Instance();
			if (ui != null)
			{
				Engine.UI.UiPage page = ui.GetPageById(UI.OP_AbilitiesHelp.c_pageId);
				if (page != null && page.State != Engine.UI.UiPage.EState.eState_Off)
				{
					isOnOverviewPage = true;
				}
			}
			// The stage advances to MegaTutorial only on the frame the page goes from open to
			// closed. Before the page first opens, nothing changes.
			if (isOnOverviewPage)
			{
				m_wasOnOverviewPage = true;
			}
			else if (m_wasOnOverviewPage)
			{
				m_wasOnOverviewPage = false;
				RequestStageChange(TutorialModule.ETutorialStage.MegaTutorial);
			}
		}


		/// <summary>
		/// The base call resumes the game first. Opening the help page then starts the
		/// open-to-closed watch in Update.
		/// </summary>
		public override void OnNotificationDismissed()
		{
			base.OnNotificationDismissed();
			
			// Can immediately open the page because the notification is closed.
			Engine.UI.OverlaySystem.Instance().Open(UI.OP_AbilitiesHelp.c_pageId, null);
		}
	}


	//
	// Defines what happens during the Acceleration Message stage
	//
	public class TutorialStageAccelerationMessage : TutorialStage
	{
		/// <summary>
		/// Set on dismissal. It gates both the indicator and the move to the next stage.
		/// </summary>
		private bool m_messageDismissed;

		public TutorialStageAccelerationMessage() : base (TutorialModule.ETutorialStage.AccelerationMessage)
		{
		}

		public bool MessageDismissed
		{
			get { return m_messageDismissed; }
		}

		/// <summary>
		/// Builds the lap indicator from the stage settings and then raises the acceleration
		/// message. If the settings are missing, no indicator is built.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			m_messageDismissed = false;

			//
			// Setup indicator
			//

			TutorialProperties properties = TutorialModule.Instance().GetProperties();
			TutorialStagePropertiesAccelerationMessage stageProperties = properties.GetStageProperties(this.Stage) as TutorialStagePropertiesAccelerationMessage;
			if (stageProperties != null)
			{
				TutorialProperties.OsdIndicatortProperties indicatorProperties = stageProperties.IndicatorProperties;

				m_indicatorDetails = new RaceIndicatorDetails(indicatorProperties.GetMessageText(), indicatorProperties.TargetScore, indicatorProperties.Icon);
			}
			else
			{
			}

			// Trigger HUD notification
			GameDesign.GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.AccelerationMessage);
		}

		/// <summary>
		/// Waits until the message is dismissed and the level flow reaches Finishing, then asks for
		/// FirstLapComplete. The request repeats on each frame that both hold.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			if (m_messageDismissed)
			{
				Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();
				if (levelFlow != null && levelFlow.CurrentState == Gameplay.ELevelFlowState.Finishing)
				{
					RequestStageChange(TutorialModule.ETutorialStage.FirstLapComplete);
				}
			}
		}

		public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
		{
			base.Shutdown(nextStageId);

			m_indicatorDetails = null;
		}

		/// <summary>
		/// Keeps the lap counter off the HUD until the player has read the message.
		/// </summary>
		public override OsdIndicatorDetails GetOsdIndicatorDetails()
		{
			OsdIndicatorDetails indicatorDetails = null;

			if (m_messageDismissed)
			{
				indicatorDetails = base.GetOsdIndicatorDetails();
			}

			return indicatorDetails;
		}

		/// <summary>
		/// Resumes the game through the base call, then unlocks the indicator and the finish check.
		/// </summary>
		public override void OnNotificationDismissed()
		{
			base.OnNotificationDismissed();
			m_messageDismissed = true;
		}
	}


	//
	// Defines what happens during the Battle Setup stage
	//
	public class TutorialStageBattleSetup : TutorialStage
	{
		public TutorialStageBattleSetup() : base (TutorialModule.ETutorialStage.BattleSetup)
		{
		}

		/// <summary>
		/// Starts the tutorial battle setup with the first-time flag set.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			// First time in the tutorial sequence to battle, need to setup players
			bool isFTUE = true;
			LevelLoadingContext.Instance().LaunchTutorialBattleContext(isFTUE);
		}

		/// <summary>
		/// Advances to BattleZones once the battle level reaches its Intro state, which is after
		/// the context launched in Initialise has loaded.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();
			if (levelFlow != null && levelFlow.CurrentState == Gameplay.ELevelFlowState.Intro)
			{
				RequestStageChange(TutorialModule.ETutorialStage.BattleZones);
			}
		}
	}


	//
	// Defines what happens during the battle with AI stage
	//
	public class TutorialStageBattleWithAI : TutorialStage
	{
		//
		// Private Classes
		//

		private class BattleWithAiIndicatorDetails : OsdIndicatorDetails
		{
			/// <summary>
			/// Current score is the battle level's count of killed AI, or 0 if the level flow is
			/// not the tutorial battle flow.
			/// </summary>
			public BattleWithAiIndicatorDetails(string messageLoctag, int targetScore, UnityEngine.Sprite targetIcon) : base(messageLoctag, targetScore, targetIcon)
			{
			}

			public override int GetCurrentScore()
			{
				int enemiesKilledCount = 0;

				Gameplay.LevelFlowTutorialBattle levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowTutorialBattle;
				if (levelFlow != null)
				{
					enemiesKilledCount = levelFlow.GetAiKilledCount();
				}

				return enemiesKilledCount;
			}
		}


		//
		// Private Member Variables
		//

		private bool                                  m_messageDismissed;


		//
		// Public methods
		//

		public TutorialStageBattleWithAI() : base (TutorialModule.ETutorialStage.BattleWithAI)
		{
		}

		public bool MessageDismissed
		{
			get { return m_messageDismissed; }
			set { m_messageDismissed = value; }
		}

		/// <summary>
		/// Builds the kill-count indicator, grants only the primary ability, and raises the
		/// abilities-activated message.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			m_messageDismissed = false;

			//
			// Setup indicator
			//

			TutorialProperties properties = TutorialModule.Instance().GetProperties();
			TutorialStagePropertiesBattleWithAI stageProperties = properties.GetStageProperties(this.Stage) as TutorialStagePropertiesBattleWithAI;
			if (stageProperties != null)
			{
				TutorialProperties.OsdIndicatortProperties indicatorProperties = stageProperties.IndicatorProperties;

				m_indicatorDetails = new BattleWithAiIndicatorDetails(indicatorProperties.GetMessageText(), indicatorProperties.TargetScore, indicatorProperties.Icon);
			}
			else
			{
			}

			// Only enable primary ability, not all abilities
			GameDesign.GDEntrantObject leadEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
			if (leadEntrant != null && leadEntrant.PlayerFlow != null)
			{
				GameDesign.PlayerFlowTutorialBattle flow = leadEntrant.PlayerFlow.PlayerFlow as GameDesign.PlayerFlowTutorialBattle;
				if (flow != null)
				{
					flow.EnablePrimaryAbility();
				}
				else
				{
					//[TUTORIAL.CODE] Warning, could not get the PlayerFlow
				}
			}
			else
			{
				//[TUTORIAL.CODE] Warning, could not get the local lead entrant
			}

			// Trigger HUD notification
			GameDesign.GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension.AbilitiesActivated);
		}

		/// <summary>
		/// Relies on Initialise having built m_indicatorDetails. With a target of 3, the third kill
		/// triggers the request for AbilitiesOverview. Dismissal of the message is not checked
		/// here.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			// If enough enemies have been killed, complete the stage and go to next
			if (m_indicatorDetails.GetCurrentScore() >= m_indicatorDetails.GetTargetScore())
			{
				RequestStageChange(TutorialModule.ETutorialStage.AbilitiesOverview);
			}
		}

		public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
		{
			base.Shutdown(nextStageId);

			m_indicatorDetails = null;
		}
	}


	//
	// Defines what happens during the battle zones stage
	//
	public class TutorialStageBattleZones : TutorialStage
	{
		//
		// Private Classes
		//

		private class BattleZonesIndicatorDetails : OsdIndicatorDetails
		{
			/// <summary>
			/// When the tutorial battle flow is present, the level's zone count replaces the
			/// authored target, so the asset's TargetScore is used only otherwise.
			/// </summary>
			public BattleZonesIndicatorDetails(string messageLoctag, int targetScore, UnityEngine.Sprite targetIcon) : base(messageLoctag, targetScore, targetIcon)
			{
				Gameplay.LevelFlowTutorialBattle levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowTutorialBattle;
				if (levelFlow != null)
				{
					m_targetScore = levelFlow.GetBattleZoneCount();
				}
				else
				{
				}
			}

			public override int GetCurrentScore()
			{
				return GetVisitedZoneCount();
			}

			/// <summary>
			/// Returns the number of zones visited, or 0 when the level flow is not the tutorial
			/// battle flow.
			/// </summary>
			private static int GetVisitedZoneCount()
			{
				int visitedZoneCount = 0;
				Gameplay.LevelFlowTutorialBattle levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowTutorialBattle;

				if (levelFlow != null)
				{
					visitedZoneCount = levelFlow.GetVisitedBattleZoneCount();
				}

				return visitedZoneCount;
			}
		}

		//
		// Private Member Variables
		//

		private bool                                  m_messageDismissed;


		//
		// Public methods
		//

		public TutorialStageBattleZones() : base (TutorialModule.ETutorialStage.BattleZones)
		{
		}

		public bool MessageDismissed
		{
			get { return m_messageDismissed; }
		}

		/// <summary>
		/// Builds the zone indicator, raises the battle explanation, and activates the first zone
		/// so the player has somewhere to go.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			m_messageDismissed = false;

			//
			// Setup indicator
			//

			TutorialProperties properties = TutorialModule.Instance().GetProperties();
			TutorialStagePropertiesBattleZones stageProperties = properties.GetStageProperties(this.Stage) as TutorialStagePropertiesBattleZones;
			if (stageProperties != null)
			{
				TutorialProperties.OsdIndicatortProperties indicatorProperties = stageProperties.IndicatorProperties;

				m_indicatorDetails = new BattleZonesIndicatorDetails(indicatorProperties.GetMessageText(), indicatorProperties.TargetScore, indicatorProperties.Icon);
			}
			else
			{
			}

			// Trigger HUD notification
			GameDesign.GDEventSystem.Instance().RegisterGameModeNotification((int)Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension.BattleExplanation);

			// Activate the first safezone
			Gameplay.LevelFlowTutorialBattle levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowTutorialBattle;
			if (levelFlow != null)
			{
				levelFlow.ActiveFirstBattleZone();
			}
		}

		/// <summary>
		/// Advances to BattleWithAI only when the message is dismissed and every zone has been
		/// visited.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			// If all battle zones activated, complete the stage and go to next
			Gameplay.LevelFlowTutorialBattle levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowTutorialBattle;
			if (levelFlow != null && m_messageDismissed && levelFlow.AllBattleZonesVisited())
			{
				RequestStageChange(TutorialModule.ETutorialStage.BattleWithAI);
			}
		}

		public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
		{
			base.Shutdown(nextStageId);

			m_indicatorDetails = null;
		}

		/// <summary>
		/// Hides the zone counter until the explanation has been dismissed.
		/// </summary>
		public override OsdIndicatorDetails GetOsdIndicatorDetails()
		{
			OsdIndicatorDetails indicatorDetails = null;

			if (m_messageDismissed)
			{
				indicatorDetails = base.GetOsdIndicatorDetails();
			}

			return indicatorDetails;
		}

		/// <summary>
		/// Resumes the game, then allows the zone counter and the stage exit.
		/// </summary>
		public override void OnNotificationDismissed()
		{
			base.OnNotificationDismissed();
			m_messageDismissed = true;
		}
	}


	/// <summary>
	/// Has no behaviour of its own. GetStageProperties has no case for it and returns null.
	/// </summary>
	public class TutorialStageComplete : TutorialStage
	{
		public TutorialStageComplete() : base (TutorialModule.ETutorialStage.Complete)
		{
		}
	}

	public class TutorialStageCompleting : TutorialStage
	{
		public TutorialStageCompleting() : base (TutorialModule.ETutorialStage.Completing)
		{
		}

		/// <summary>
		/// Leaves the game for the main menu as soon as this stage starts.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			// Quit straight to main menu
			Engine.GameStateManager.Instance().TriggerFromGame(Engine.GameStateManager.Error.Quit);
		}

		/// <summary>
		/// Calls the base Update, then requests Complete on every frame.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);
			RequestStageChange(TutorialModule.ETutorialStage.Complete);
		}
	}


	public class TutorialStageFirstLapComplete : TutorialStage
	{
		/// <summary>
		/// Default context passed by reference to the finish actions in Initialise.
		/// </summary>
		private GameDesign.GDContext m_defaultContext = default(GameDesign.GDContext);

		private bool m_messageDismissed;
		private bool m_fadeTriggered;

		private UI.MP_Game m_gamePage;
		private TutorialStagePropertiesFirstLapComplete m_properties;

		public TutorialStageFirstLapComplete() : base (TutorialModule.ETutorialStage.FirstLapComplete)
		{
		}

		/// <summary>
		/// Shows the finish panel on the game page, fills it from the restart message settings, and
		/// runs the race mode's finished actions. All of this is skipped if the game page is not
		/// found.
		/// </summary>
		public override void Initialise(TutorialModule.ETutorialStage previousStageId)
		{
			base.Initialise(previousStageId);

			m_fadeTriggered = false;
			m_messageDismissed = false;

			TutorialProperties properties = TutorialModule.Instance().GetProperties();

			TutorialProperties.TutorialStageProperties stageProperties = properties.GetStageProperties(this.Stage);
			m_properties = stageProperties as TutorialStagePropertiesFirstLapComplete;


			m_gamePage = Engine.UI.MenuSystem.Instance().GetPageById(UI.MP_Game.c_pageId) as UI.MP_Game;
			if (m_gamePage != null)
			{
				m_gamePage.m_tutorialFinishElements.Visible = true;
				m_gamePage.m_tutorialFinishElements.MessageLoctag = m_properties.RestartMessageDetails.MessageLoctag;
				m_gamePage.m_tutorialFinishElements.PromptLoctag = m_properties.RestartMessageDetails.DismissPrompt.PromptText;
				m_gamePage.m_tutorialFinishElements.PromptButton = m_properties.RestartMessageDetails.DismissPrompt.Button;

				Gameplay.GameModeTutorialRaceProperties currentGameModeProperties = (Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties() as Gameplay.GameModeTutorialRaceProperties);
				if (currentGameModeProperties != null)
				{
					currentGameModeProperties.EventFinishedActions.Execute(ref m_defaultContext);
				}
			}
		}

		public override void Shutdown(TutorialModule.ETutorialStage nextStageId)
		{
			base.Shutdown(nextStageId);

			m_gamePage = null;
			m_properties = null;
		}

		/// <summary>
		/// Runs in three steps. It waits for dismissal, starts the UI fade once, and when the fade
		/// is fully on it hides the panel behind it and asks for RaceRestart.
		/// </summary>
		public override void Update(float timeStep)
		{
			base.Update(timeStep);

			if (!m_fadeTriggered)
			{
				if (m_messageDismissed)
				{
					m_fadeTriggered = true;
					Engine.UI.EngineUiModule.Instance().TriggerUIFadeOn();
				}
			}
			else if (Engine.UI.EngineUiModule.Instance().IsUIFadeFullyOn())
			{
				m_gamePage.m_tutorialFinishElements.Visible = false;

				// Restart the tutorial track
				RequestStageChange(TutorialModule.ETutorialStage.RaceRestart);
			}
		}

		/// <summary>
		/// Resumes the game through the base call and lets Update start the fade.
		/// </summary>
		public override void OnNotificationDismissed()
		{
			base.OnNotificationDismissed();
			m_messageDismissed = true;
		}
	}
}
