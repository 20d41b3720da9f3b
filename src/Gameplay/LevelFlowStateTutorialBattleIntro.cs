/*
 * Intro state for tutorial battles, shown through the countdown service with its lights hidden. In
 * the HaveFun stage, entering triggers that stage's intro message. The state requests Playing only
 * after the current stage, BattleZones or HaveFun, reports that its message was dismissed; any
 * other stage leaves the state as it is. Elapsed and remaining time come from the timer and the
 * deadline set on entry.
 */
using UnityEngine;
using NetworkUtils;
using Engine;
using Player;
using Tutorials;

namespace Gameplay
{
	public class LevelFlowStateTutorialBattleIntro : LevelFlowState, Gameplay.CountdownService.ILevelFlowStateCountdownService
	{
		public LevelFlowStateTutorialBattleIntro(LevelFlow levelFlow, IntroSequencePropertiesEntry introSequenceEntry) : base(levelFlow)
		{
			m_introSequenceEntry = introSequenceEntry;
			m_tutorialModule = TutorialModule.Instance ();
		}

		public IntroSequencePropertiesEntry IntroSequenceEntry
		{
			get { return m_introSequenceEntry; }
		}

		public double ElapsedTime
		{
			get { return m_timer; }
		}

		public double RemainingTime
		{
			// Clamped at zero so it never goes negative, e.g. a 4.5 second duration with the timer
			// at 6 reports 0.
			get { return Mathf.Max((float)(m_deadline - m_timer), 0.0f); }
		}

		public override void OnEnter(Reader activationParameters)
		{
			// The deadline is reset from the intro sequence's total duration on every entry.
			m_deadline = m_introSequenceEntry.TotalDuration;

			TutorialModule.ETutorialStage currentStageId = m_tutorialModule.GetCurrentTutorialStageId ();

			if (currentStageId == TutorialModule.ETutorialStage.HaveFun)
			{
				TutorialStage tutStage = m_tutorialModule.GetCurrentTutorialStage ();
				TutorialStageHaveFun activeStage = tutStage as TutorialStageHaveFun;

				if (activeStage != null) {
					activeStage.TriggerIntroMessage ();
				}
			}
		}

		public override void OnUpdate()
		{
			TutorialStage activeStage = m_tutorialModule.GetCurrentTutorialStage ();

			if (activeStage != null) {

				switch (activeStage.Stage) {

				case TutorialModule.ETutorialStage.BattleZones:
					{
						TutorialStageBattleZones battleZoneStage = activeStage as TutorialStageBattleZones;

						if (battleZoneStage != null && battleZoneStage.MessageDismissed) {
							m_levelFlow.RequestStateChange (ELevelFlowState.Playing);
						}
					}
					break;

				case TutorialModule.ETutorialStage.HaveFun:
					{
						TutorialStageHaveFun battleZoneStage = activeStage as TutorialStageHaveFun;

						if (battleZoneStage != null && battleZoneStage.MessageDismissed) {
							m_levelFlow.RequestStateChange (ELevelFlowState.Playing);
						}
					}
					break;
				}
			}
		}

		public EStartSequenceLights GetCountdownState()
		{
			// Hidden lights mean no countdown is shown during the tutorial intro.
			return EStartSequenceLights.Hidden;
		}

		double m_deadline;
		double m_timer;
		IntroSequencePropertiesEntry m_introSequenceEntry;
		TutorialModule m_tutorialModule;
	}
}
