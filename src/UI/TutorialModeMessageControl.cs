/*
 * Runs a tutorial popup through a four-state cycle each frame. When idle, UpdateMessage fills the
 * widgets from a TutorialModeMessage, plays the open audio, focuses the owner page and tells the
 * current tutorial stage the popup opened; it then animates progress up over Duration. While open,
 * InternalUpdate polls the local lead's pads for the dismiss and action prompts and asks the stage
 * whether to close. Closing animates progress back down, then ShutdownMessage reports either an
 * action or a dismissal to the stage, plays the close audio and returns to the idle state. Timing
 * uses unscaled time, so the popup still animates when the game's time scale is zero.
 */
using System;
using System.Linq;
using Engine;
using Engine.UI;
using GameDesign;
using Tutorials;
using UnityEngine;

namespace UI
{
	public class TutorialModeMessageControl : NotificationMessageControl
	{
		[SerializeField]
		private UiText m_dismissPromptText = null;

		[SerializeField]
		private UiImage m_dismissPromptImage = null;

		[SerializeField]
		private UiText m_dismissPromptImageText = null;

		[SerializeField]
		private UiText m_actionPromptText = null;

		[SerializeField]
		private UiImage m_actionPromptImage = null;

		[SerializeField]
		private UiText m_actionPromptImageText = null;

		[SerializeField]
		private UiImage m_mainImage = null;


		[Serializable]
		private class AnimationProperties
		{
			/// <summary>
			/// Off → TransitionOn → On → TransitionOff → Off; On has no timer and lasts until input
			/// or the stage closes it.
			/// </summary>
			public enum EState
			{
				Off,
				TransitionOn,
				On,
				TransitionOff
			}

			[SerializeField]
			private Animator m_animator = null;

			[SerializeField]
			private float m_duration = 0.5f;


			public Animator StateAnimator { get { return m_animator; } }
			public float Duration { get { return m_duration; } }
		}
		[SerializeField]
		private AnimationProperties m_animationProperties = null;
		private AnimationProperties.EState m_animState = AnimationProperties.EState.Off;
		private GDAnimationBehaviourProgressBar m_manualAnimator = null;
		/// <summary>
		/// Seconds spent in the current transition; reset to 0 on each state change, or mirrored
		/// when a close interrupts an opening.
		/// </summary>
		private float m_animTimer = 0.0f;

		/// <summary>
		/// Latched once the action input is seen and cleared when a message opens; at shutdown it
		/// picks OnNotificationAction over OnNotificationDismissed.
		/// </summary>
		private bool m_actionTriggered = false;

		private GDContext m_defaultContext = new GDContext();


		/// <summary>
		/// Also true before any message has been shown.
		/// </summary>
		public bool IsMessageFinished()
		{
			return m_animState == AnimationProperties.EState.Off;
		}

		public override void UpdateMessage(int index, NotificationMessage message)
		{
			TutorialModeMessage tutorialMessage = message as TutorialModeMessage;
			if (tutorialMessage != null)
			{
				switch (m_animState)
				{
					case AnimationProperties.EState.Off:
					{
						InitialiseMessage(tutorialMessage);
					}
					break;
					case AnimationProperties.EState.TransitionOn:
					{
						m_animTimer += Time.unscaledDeltaTime;
						// Progress rises from 0 to 1; with Duration 0.5 and 0.2 s elapsed the
						// animator shows 0.4.
						float animAlpha = GenericUtils.Clamp(m_animTimer / m_animationProperties.Duration, 0.0f, 1.0f);
						if (m_manualAnimator != null)
							m_manualAnimator.Progress = animAlpha;
						if (animAlpha >= 1.0f)
						{
							m_animState = AnimationProperties.EState.On;
							m_animTimer = 0.0f;
						}
					}
					break;
					case AnimationProperties.EState.TransitionOff:
					{
						m_animTimer += Time.unscaledDeltaTime;
						float animAlpha = GenericUtils.Clamp(m_animTimer / m_animationProperties.Duration, 0.0f, 1.0f);
						if (m_manualAnimator != null)
							m_manualAnimator.Progress = 1.0f - animAlpha;
						if (animAlpha >= 1.0f)
						{
							ShutdownMessage(tutorialMessage);
						}
					}
					break;
				}

				// Input is polled while opening and while on; during TransitionOff InternalUpdate
				// returns at once, and after shutdown this is skipped.
				if (m_animState != AnimationProperties.EState.Off)
				{
					InternalUpdate(tutorialMessage);
				}
			}
		}
		private void InitialiseMessage(TutorialModeMessage message)
		{
			m_actionTriggered = false;
			if (m_mainImage != null)
			{
				// The main image is hidden rather than shown empty when the message has no icon.
				m_mainImage._SetActive(message.MainIcon != null);
				m_mainImage.sprite = message.MainIcon;
			}
			if (m_textControl != null)
			{
				m_textControl.text = message.Message;
			}
			if (m_dismissPromptText != null)
			{
				m_dismissPromptText.text = message.DismissPrompt.PromptText;
			}
			if (m_dismissPromptImage != null)
			{
				// A missing prompt icon is hidden by scaling to zero rather than deactivating the
				// image.
				m_dismissPromptImage.transform.localScale = message.DismissPrompt.PromptIcon != null ? Vector3.one : Vector3.zero;
				m_dismissPromptImage.sprite = message.DismissPrompt.PromptIcon;
			}
			if (m_dismissPromptImageText != null)
			{
				m_dismissPromptImageText.text = message.DismissPrompt.PromptIconText;
			}
			if (m_actionPromptText != null)
			{
				m_actionPromptText.text = message.ActionPrompt.PromptText;
			}
			if (m_actionPromptImage != null)
			{
				m_actionPromptImage.transform.localScale = message.ActionPrompt.PromptIcon != null ? Vector3.one : Vector3.zero;
				m_actionPromptImage.sprite = message.ActionPrompt.PromptIcon;
			}
			if (m_actionPromptImageText != null)
			{
				m_actionPromptImageText.text = message.ActionPrompt.PromptIconText;
			}


			TutorialProperties tutorialProperties = TutorialModule.Instance().GetProperties();
			tutorialProperties.GameModeAudioEvents.OnOpenMessageActions.Execute(ref m_defaultContext);


			m_animTimer = 0.0f;
			m_animState = AnimationProperties.EState.TransitionOn;

			// The progress behaviour is looked up on the Animator once per message and dropped at
			// shutdown, so it is fetched again for the next one.
			if (m_manualAnimator == null)
				m_manualAnimator = m_animationProperties.StateAnimator.GetBehaviour<GDAnimationBehaviourProgressBar>();
			if (m_manualAnimator != null)
				m_manualAnimator.Progress = 0.0f;

			if (m_ownerPage != null)
				m_ownerPage.Focus = true;


			// Unlike InternalUpdate, this does not null-check the stage, so a current tutorial
			// stage must exist when a message opens.
			TutorialStage tutorialStage = TutorialModule.Instance().GetCurrentTutorialStage();
			tutorialStage.OnNotificationOpened(message);
		}
		private void ShutdownMessage(TutorialModeMessage message)
		{
			if (m_ownerPage != null)
				m_ownerPage.Focus = false;

			TutorialStage tutorialStage = TutorialModule.Instance().GetCurrentTutorialStage();
			if (!m_actionTriggered)
			{
				tutorialStage.OnNotificationDismissed();
			}
			else
			{
				tutorialStage.OnNotificationAction();
			}

			TutorialProperties tutorialProperties = TutorialModule.Instance().GetProperties();
			tutorialProperties.GameModeAudioEvents.OnCloseMessageActions.Execute(ref m_defaultContext);

			m_animTimer = 0.0f;
			m_animState = AnimationProperties.EState.Off;

			if (m_manualAnimator != null)
			{
				m_manualAnimator.Progress = 0.0f;
				m_manualAnimator = null;
			}
		}
		private void InternalUpdate(TutorialModeMessage message)
		{
			if (m_animState != AnimationProperties.EState.TransitionOff)
			{
				bool closeMessage = false;

				// While a popup is open or queued, or there is no local lead with both pads, no
				// input is read and the stage is not asked to close.
				bool popupUp = PopupSystem.Instance().IsPopupOpenOrQueued();

				Player.Persona localFireteamLead = Player.PersonaManager.Instance().LocalLeadPersona;
				UiGamePad uiGamePad = localFireteamLead != null ? localFireteamLead.InputCollector.UiGamePad : null;
				GameplayGamePad gameplayGamepad = localFireteamLead != null ? localFireteamLead.InputCollector.GameplayGamePad : null;
				if (uiGamePad != null && gameplayGamepad != null && !popupUp)
				{
					TutorialStage stageInfo = TutorialModule.Instance().GetCurrentTutorialStage();
					if(stageInfo != null)
					{
						closeMessage |= stageInfo.ShouldCloseNotification();
					}
					// A button binding takes precedence over an axis; BUTTON_MAX and AXIS_MAX mean
					// no binding. An axis counts once its magnitude passes 0.5 in either
					// direction.
					if (message.DismissPrompt.Button != CommonGamePad.CommonButtons.BUTTON_MAX)
					{
						if (message.DismissPrompt.UsesInGameIcon)
							closeMessage |= gameplayGamepad.GetButtonPressedIgnorePause(message.DismissPrompt.Button);
						else
							closeMessage |= uiGamePad.GetButtonPressedIgnorePause(message.DismissPrompt.Button);
					}
					else if (message.DismissPrompt.Axis != CommonGamePad.CommonAxes.AXIS_MAX)
					{
						if (message.DismissPrompt.UsesInGameIcon)
							closeMessage |= Mathf.Abs(gameplayGamepad.GetAxisValueIgnorePause(message.DismissPrompt.Axis)) > 0.5f;
						else
							closeMessage |= Mathf.Abs(uiGamePad.GetAxisValueIgnorePause(message.DismissPrompt.Axis)) > 0.5f;
					}

					if (message.ActionPrompt.Button != CommonGamePad.CommonButtons.BUTTON_MAX)
					{
						if (message.DismissPrompt.UsesInGameIcon)
							m_actionTriggered |= gameplayGamepad.GetButtonPressedIgnorePause(message.ActionPrompt.Button);
						else
							m_actionTriggered |= uiGamePad.GetButtonPressedIgnorePause(message.ActionPrompt.Button);
					}
					else if (message.ActionPrompt.Axis != CommonGamePad.CommonAxes.AXIS_MAX)
					{
						if (message.DismissPrompt.UsesInGameIcon)
							m_actionTriggered |= Mathf.Abs(gameplayGamepad.GetAxisValueIgnorePause(message.ActionPrompt.Axis)) > 0.5f;
						else
							m_actionTriggered |= Mathf.Abs(uiGamePad.GetAxisValueIgnorePause(message.ActionPrompt.Axis)) > 0.5f;
					}
				}


				// Example with Duration 0.5: closing at timer 0.2 during TransitionOn (progress
				// 0.4) sets the timer to 0.3, and TransitionOff shows 1 − 0.3/0.5 = 0.4, so the
				// animation reverses from where it was.
				if (closeMessage || m_actionTriggered)
				{
					// invert timer, so the transition off continues from the current transition progress
					if (m_animState != AnimationProperties.EState.On)
						m_animTimer = m_animationProperties.Duration - m_animTimer;
					else
						m_animTimer = 0.0f;

					m_animState = AnimationProperties.EState.TransitionOff;


					// Consuming the UI pad stops the same press from also reaching other UI this
					// frame; in-game-icon prompts leave it unconsumed.
					if (!message.DismissPrompt.UsesInGameIcon)
						uiGamePad.Consume = true;
				}
			}
		}

		private T GetTutorialStage<T>() where T : TutorialStage
		{
			// Returns null when there is no current stage or it is not of type T.
			TutorialStage stageInfo = TutorialModule.Instance().GetCurrentTutorialStage();
			return stageInfo as T;
		}
	}

	public class TutorialModeMessage : NotificationMessage
	{
		public class PromptDescription
		{
			public string PromptText = string.Empty;
			public Sprite PromptIcon = null;
			public string PromptIconText = string.Empty;
			/// <summary>
			/// BUTTON_MAX and AXIS_MAX act as "no binding" for the prompt.
			/// </summary>
			public CommonGamePad.CommonButtons Button = CommonGamePad.CommonButtons.BUTTON_MAX;
			public CommonGamePad.CommonAxes Axis = CommonGamePad.CommonAxes.AXIS_MAX;

			/// <summary>
			/// Chooses which pad is polled: the gameplay pad when true, the UI pad when false,
			/// which also gets consumed on close.
			/// </summary>
			public bool UsesInGameIcon = false;
		}

		public PromptDescription DismissPrompt = new PromptDescription();
		public PromptDescription ActionPrompt = new PromptDescription();
		public Sprite MainIcon = null;
		public bool BlockingMessage = false;

		public int EnumValue = -1;

		public override void Reset()
		{
			base.Reset();

			DismissPrompt.PromptText = string.Empty;
			DismissPrompt.PromptIcon = null;
			DismissPrompt.Button = CommonGamePad.CommonButtons.BUTTON_MAX;
			DismissPrompt.Axis = CommonGamePad.CommonAxes.AXIS_MAX;

			ActionPrompt.PromptText = string.Empty;
			ActionPrompt.PromptIcon = null;
			ActionPrompt.Button = CommonGamePad.CommonButtons.BUTTON_MAX;
			ActionPrompt.Axis = CommonGamePad.CommonAxes.AXIS_MAX;

			MainIcon = null;
			BlockingMessage = false;

			EnumValue = -1;
		}
	}
}
