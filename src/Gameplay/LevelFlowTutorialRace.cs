/*
 * Runs the tutorial race level flow. It registers the tutorial race Init, Intro, Playing,
 * Finishing and Outro states, and initialises the Racing and TutorialRace subsystem groups. It
 * reports racing positions from each vehicle's progress component. Countdown lights are shown only
 * from the RaceSetup tutorial stage onward, and the Go light is hidden once the flow has moved
 * past Intro.
 */
using GameDesign;
using Player;
using System.Runtime.CompilerServices;
using Tutorials;
using UnityEngine;
using Engine;

namespace Gameplay
{
	public class LevelFlowTutorialRace : LevelFlow
	{
		public enum EUiNotificationTutorialRaceExtension
		{
			FinalLap = 1,
			WelcomeMessage,
			AccelerationMessage,
			WeaponUse,
		}

		public LevelFlowTutorialRace(LevelFlowSystem system) : base (system)
		{
			GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties ();
			m_raceProperties = properties as GameModeTutorialRaceProperties;
		}

		public GameModeTutorialRaceProperties RaceProperties { get { return m_raceProperties; } }

		/// <summary>
		/// Returns -1 for a null entrant or one without a valid vehicle. Otherwise it returns the
		/// RacingPosition of the vehicle's progress component.
		/// </summary>
		public override int GetEntrantRank (GDEntrantObject entrant)
		{
			int rank = -1;

			if (entrant != null && entrant.Vehicle != null && entrant.Vehicle.IsValid)
			{
				GDProgressComponent progressComponent = entrant.Vehicle.GetGameplayComponent<GDProgressComponent> ();
				rank = progressComponent.RacingPosition;
			}
			
			return rank;
		}

		public override EStartSequenceLights GetCountdownState ()
		{
			EStartSequenceLights lightState = EStartSequenceLights.Hidden;

			Tutorials.TutorialModule.ETutorialStage stage = Tutorials.TutorialModule.Instance ().GetCurrentTutorialStageId ();
			// For any stage ordered before RaceSetup the result stays Hidden.
			if (stage >= Tutorials.TutorialModule.ETutorialStage.RaceSetup)
			{
				lightState = base.GetCountdownState();

				// Make sure the lights are hidden if the go is removed and we're playing
				if (lightState == EStartSequenceLights.Go && CurrentState > ELevelFlowState.Intro )
				{
					lightState = EStartSequenceLights.Hidden;
				}
			}

			return lightState;
		}

		public override PlayerFlow CreatePlayerFlow (GDPlayerFlowComponent component)
		{
			return new PlayerFlowTutorialRace (component);
		}

		public override void Initialise ()
		{
			base.Initialise ();
			GameSubsystemManager.Instance ().InitGroup (GameSubsystemGroup.Racing);
			GameSubsystemManager.Instance().InitGroup ( GameSubsystemGroup.TutorialRace);
		}

		public override void OnDestroy ()
		{
			// Subsystem groups are torn down in the reverse order of Initialise.
			GameSubsystemManager.Instance().DestroyGroup ( GameSubsystemGroup.TutorialRace);
			GameSubsystemManager.Instance ().DestroyGroup (GameSubsystemGroup.Racing);
			base.OnDestroy ();
		}

		protected override void RegisterLevelFlowStates ()
		{
			RegisterState(ELevelFlowState.Init, new LevelFlowStateTutorialRaceInit( this ));
			IntroSequencePropertiesEntry introSequenceEntry = GameAssetSystem.GetAsset<Gameplay.IntroSequenceProperties> ().FirstTutorialRace;
			RegisterState(ELevelFlowState.Intro, new LevelFlowStateTutorialRaceIntro( this, introSequenceEntry ));
			RegisterState(ELevelFlowState.Playing, new LevelFlowStateTutorialRacePlaying( this ));
			RegisterState(ELevelFlowState.Finishing, new LevelFlowStateTutorialRaceFinishing( this ));
			RegisterState(ELevelFlowState.Outro, new LevelFlowStateTutorialRaceOutro( this ));
		}

		/// <summary>
		/// Entering Intro installs the main playing camera and, if available, the local lead's
		/// post-process on GameCamera0. Playing and Outro keep them, and every other state uses the
		/// base handling.
		/// </summary>
		protected override void UpdateCameraForStateChange (ELevelFlowState previousState, ELevelFlowState newState)
		{
			switch (newState)
			{
			case ELevelFlowState.Intro:
				{
					CameraLogic cameraLogic = SelectMainPlayingCamera ();
					CameraManager cameraManager = CameraManager.Instance ();
					cameraManager.SetCameraLogic (CameraID.GameCamera0, cameraLogic);

					Engine.Graphics.PostProcessLogic ppl = SelectLocalLeadPostProcessLogic ();
					if (ppl != null)
					{
						cameraManager.SetPostProcessLogic (CameraID.GameCamera0, ppl);
					}
				}
				break;
			
			case ELevelFlowState.Playing:
			case ELevelFlowState.Outro:
				break;

			default:
				base.UpdateCameraForStateChange (previousState, newState);
				break;
			}
		}

		protected override void UpdateCameraForState (ELevelFlowState state)
		{
		}

		private GameModeTutorialRaceProperties m_raceProperties;
	}
}
