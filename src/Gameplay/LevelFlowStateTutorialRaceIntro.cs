/*
 * Runs the tutorial race intro. On entry it loads the current intro sequence from the
 * IntroSequenceProperties asset, resets the timer, and sets the deadline to that sequence's total
 * duration. At RaceSetup it also posts the welcome notification. Each update tracks countdown
 * light changes and fires the countdown notification when Light1 is reached. It then leaves for
 * Playing once the acceleration message is dismissed, or, in the weapon tutorial stage, once the
 * timer reaches the deadline.
 */
using GameDesign;
using Engine;
using Player;
using UnityEngine;
using Rendering;

namespace Gameplay
{
	public class LevelFlowStateTutorialRaceIntro : LevelFlowState, CountdownService.ILevelFlowStateCountdownService
	{
		public LevelFlowStateTutorialRaceIntro (LevelFlow levelFlow, IntroSequencePropertiesEntry introSequenceEntry) : base (levelFlow)
		{
			m_introSequenceEntry = introSequenceEntry;
			m_tutorialModule = Tutorials.TutorialModule.Instance ();
		}

		public IntroSequencePropertiesEntry IntroSequenceEntry { get { return m_introSequenceEntry; } }

		public double ElapsedTime { get { return m_timer; } }
		/// <summary>
		/// This is clamped at zero. With a deadline of 5 and a timer of 6.2 it returns 0, not -1.2.
		/// </summary>
		public double RemainingTime { get { return Mathf.Max((float)(m_deadline - m_timer),0.0f); } }

		public override void OnEnter (NetworkUtils.Reader activationParameters)
		{
			IntroSequenceProperties introSequenceProperties = GameAssetSystem.GetAsset<IntroSequenceProperties> ();

			// This replaces the entry given to the constructor, so the deadline and the lights
			// follow the current intro sequence.
			m_introSequenceEntry = introSequenceProperties.GetCurrentIntroSequence();
			m_deadline = m_introSequenceEntry.TotalDuration;
			m_timer = 0.0;
			m_previousLightState = EStartSequenceLights.Hidden;

			Tutorials.TutorialModule.ETutorialStage tutorialStage = Tutorials.TutorialModule.Instance ().GetCurrentTutorialStageId ();

			// if in tutorial race
			if (tutorialStage == Tutorials.TutorialModule.ETutorialStage.RaceSetup)
			{
				GDEventSystem.Instance ().RegisterGameModeNotification ((int)LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.WelcomeMessage, 0, null);
			}
		}

		public override void OnUpdate ()
		{
			// This relies on ETutorialStage ordering: every stage at or after RaceSetup drives the
			// countdown lights.
			if ( m_tutorialModule.GetCurrentTutorialStageId() >= Tutorials.TutorialModule.ETutorialStage.RaceSetup)
			{
				EStartSequenceLights lightState = GetCountdownState ();
				// Only a change of state is acted on, so the countdown notification fires once on
				// entering Light1 rather than on every frame.
				if (m_previousLightState != lightState)
				{
					// Light transition
					m_previousLightState = lightState;
					if (lightState == EStartSequenceLights.Light1)
					{
						// First light => play sounds.
						GDEventSystem.Instance().RegisterLevelFlowNotification((int)LevelFlowNotification.Countdown);
					}
				}
			}

			// End of intro with automatic switch to playing
			Tutorials.TutorialStage stage = m_tutorialModule.GetCurrentTutorialStage();
			if (stage != null)
			{
				Tutorials.TutorialModule.ETutorialStage stageId = stage.Stage;
				switch (stageId)
				{
				case Tutorials.TutorialModule.ETutorialStage.AccelerationMessage:
					{
						
						Tutorials.TutorialStageAccelerationMessage accelStage = stage as Tutorials.TutorialStageAccelerationMessage;	
						if ( accelStage != null && accelStage.MessageDismissed )
						{
							m_levelFlow.RequestStateChange(ELevelFlowState.Playing, null);
						}
					}
					break;
					case Tutorials.TutorialModule.ETutorialStage.WeaponTutorial:
					{
						// The timer only advances in this stage. In other stages ElapsedTime stays
						// at 0, and GetCountdownState reports the light state at time 0.
						m_timer += Time.deltaTime;
						if(m_timer >= m_deadline)
						{
							
							m_levelFlow.RequestStateChange(ELevelFlowState.Playing, null);
						}
					}
						break;
				}
			}
		}

		public EStartSequenceLights GetCountdownState ()
		{
			EStartSequenceLights lightState = EStartSequenceLights.Hidden;

			if (m_introSequenceEntry != null)
			{
				var time = (float)ElapsedTime;
				lightState = (EStartSequenceLights)m_introSequenceEntry.LightTimes.GetStateAtTime (time);
			}

			return lightState;
		}

		private IntroSequencePropertiesEntry m_introSequenceEntry;

		private double m_deadline;
		private double m_timer;
		private Tutorials.TutorialModule m_tutorialModule;
		private EStartSequenceLights m_previousLightState;
	}
}
