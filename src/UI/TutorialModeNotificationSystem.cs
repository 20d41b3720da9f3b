/*
 * Turns tutorial game-mode events into pooled TutorialModeMessages built from the current tutorial
 * stage's prompt details. ParseEvent sends mode-specific GameModeMessage values to a race parser
 * or a battle parser, chosen by the current stage id. Both parsers read prompt details from the
 * stage properties and pass them to ConstructTutorialMessage, which fills in the text, icon,
 * blocking flag, dismiss prompt and action prompt. _Update drives only the first queued message in
 * the first control. Once that control reports the message finished, _Update releases it to the
 * pool, removes it from the queue and resets it.
 */
using UnityEngine;
using GameDesign;
using Engine.UI;
using Engine;

namespace UI
{
	// TutorialMode notification system for tutorial modes
	public class TutorialModeNotificationSystem : NotificationSystem
	{
		#region Embedded Classes

		// TutorialModeMessage parser
		protected class TutorialModeMessageFormatter : MessageFormatter
		{
            /// <summary>
            /// Reusable tutorial messages; ConstructTutorialMessage grows the pool when none is
            /// free.
            /// </summary>
            private GDObjectPool<TutorialModeMessage> m_tutorialMessagePool = new GDObjectPool<TutorialModeMessage>(1);

            public override NotificationMessage ParseEvent(ref GDEventData eventData)
            {
                NotificationMessage notification = null;
                switch (eventData.Type)
                {
                    case GDEventType.GameModeMessage:
                        // Only values from Last upward are tutorial-specific. Generic LevelFlow
                        // values go to the base formatter and produce null here.
                        if (eventData.EnumValue >= (int)Gameplay.LevelFlow.EUiNotification.Last)
                        {
                            // Stage ids below 8 are parsed with the race extension enum and the
                            // rest with the battle one, so id 7 goes to the race parser and id 8
                            // to the battle parser.
                            if ((int)Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() < 8)
                            {
                                notification = ParseTutorialRaceEventEvent(ref eventData);
                            }
                            else
                            {
                                notification = ParseTutorialBattleEventEvent(ref eventData);
                            }
                        }
                        else
                        {
                            base.ParseEvent(ref eventData);
                        }
                        break;
                    default:
                        base.ParseEvent(ref eventData);
                        break;
                }
                return notification;
            }
            private NotificationMessage ParseTutorialRaceEventEvent(ref GDEventData eventData)
            {
                bool    bBlockingMessageTriggered=false;
                bool    bStopBlocking           =false;
                TutorialModeMessage tutorialMessage = null;
                m_textBuilder.Length = 0;
                
                Tutorials.TutorialProperties.TutorialPromptDetails promptDetails = null;

                Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension eTutorialNotification = (Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension)eventData.EnumValue;
                switch (eTutorialNotification)
                {
                    case Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.WeaponUse:
                        // If the stage properties are missing, ?. yields null details and no
                        // message is built.
                        promptDetails       =   GetCurrentTutorialStageProperties()?.GetPromptDetails();
                        var weaponsTutorial =   GetTutorialStage<Tutorials.TutorialStageWeaponTutorial>();
                        if (weaponsTutorial != null)
                        {
                            // On the first WeaponUse, MessageTriggered is false, so
                            // BlockingMessage keeps the value the prompt sets. On any later one it
                            // is true, which forces BlockingMessage to false, so repeated prompts
                            // do not block.
                            bBlockingMessageTriggered =  weaponsTutorial.MessageTriggered;
                            bStopBlocking             = !weaponsTutorial.MessageTriggered;

                            // Marks the stage so that the next WeaponUse event is treated as a
                            // repeat.
                            weaponsTutorial.MessageTriggered = true;
                            weaponsTutorial.MessageVisible   = true;
                        }
                    break;
                    // The final lap shows no tutorial prompt, so the method returns null.
                    case Gameplay.LevelFlowTutorialRace.EUiNotificationTutorialRaceExtension.FinalLap:
                        break;
                    default:
                        promptDetails = GetCurrentTutorialStageProperties()?.GetPromptDetails();
                        break;
                }
                if (promptDetails != null)
                {
                    tutorialMessage = ConstructTutorialMessage((int)eTutorialNotification, promptDetails);
                    if (bBlockingMessageTriggered)
                      tutorialMessage.BlockingMessage = bStopBlocking;
                }
                return tutorialMessage;
            }
            private NotificationMessage ParseTutorialBattleEventEvent(ref GDEventData eventData)
            {
                m_textBuilder.Length = 0;
                TutorialModeMessage tutorialMessage = null;
                
                Tutorials.TutorialProperties.TutorialPromptDetails promptDetails = null;

                Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension eTutorialNotification = (Gameplay.LevelFlowTutorialBattle.EUiNotificationTutorialBattleExtension)eventData.EnumValue;
                // Every battle notification value uses the current stage's prompt.
                switch (eTutorialNotification)
                {
                    default:
                        promptDetails = GetCurrentTutorialStageProperties()?.GetPromptDetails();
                        break;
                }
                if (promptDetails != null)
                {
                    tutorialMessage = ConstructTutorialMessage((int)eTutorialNotification, promptDetails);
                }
                return tutorialMessage;
            }
            private T GetTutorialStage<T>() where T : Tutorials.TutorialStage
            {
                Tutorials.TutorialStage currentStage = Tutorials.TutorialModule.Instance().GetCurrentTutorialStage();

                // Null when the current stage is not a T; callers then skip the stage-specific
                // updates.
                return currentStage as T;
            }

            private Tutorials.TutorialProperties.TutorialStageProperties GetCurrentTutorialStageProperties()
            {
                Tutorials.TutorialModule.ETutorialStage currentStageId = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();

                Tutorials.TutorialProperties tutorialProperties = Tutorials.TutorialModule.Instance().GetProperties();

                // Stage properties are looked up by the current stage id.
                return tutorialProperties.GetStageProperties(currentStageId);
            }

            private TutorialModeMessage ConstructTutorialMessage(int notificationTypeEnumValue, Tutorials.TutorialProperties.TutorialPromptDetails promptDetails)
            {
                // Local allocations
                TutorialModeMessage                             tutorialModeMessage     = m_tutorialMessagePool.GetAvailableObject();
                if (tutorialModeMessage == null)
                {
                    m_tutorialMessagePool.Add(new TutorialModeMessage());
                    tutorialModeMessage = m_tutorialMessagePool.GetAvailableObject();
                }

                tutorialModeMessage.Valid = true;
                tutorialModeMessage.MessageVisible = true;
                tutorialModeMessage.EnumValue = notificationTypeEnumValue;
                // Message receives the prompt's loctag exactly as given.
                tutorialModeMessage.Message = promptDetails.MessageLoctag;
                tutorialModeMessage.MainIcon = promptDetails.MessageIcon;
                // Taken from the prompt; the race parser may overwrite it afterwards for repeated
                // weapon prompts.
                tutorialModeMessage.BlockingMessage = promptDetails.IsBlockingMessage;

                // BUTTON_MAX means no button, so the axis is tried next. If both the button and
                // the axis are at their MAX values, DismissPrompt is left as it was.
                if (promptDetails.DismissPrompt.Button != CommonGamePad.CommonButtons.BUTTON_MAX)
                {
                    UiKeyIconData iconData = UiInputProperties.GetButtonIcon((Player.Persona)null, promptDetails.DismissPrompt.Button, promptDetails.DismissPrompt.UseInGameIcon);
                    // The icon sprite and icon text are copied only when an icon with a sprite was
                    // found; the prompt text and the input are copied either way.
                    if (iconData != null && iconData.IconSprite != null)
                    {
                        tutorialModeMessage.DismissPrompt.PromptIcon = iconData.IconSprite;
                        tutorialModeMessage.DismissPrompt.PromptIconText = iconData.ButtonString;
                    }
                    tutorialModeMessage.DismissPrompt.UsesInGameIcon = promptDetails.DismissPrompt.UseInGameIcon;
                    tutorialModeMessage.DismissPrompt.PromptText = promptDetails.DismissPrompt.PromptText;
                    tutorialModeMessage.DismissPrompt.Button = promptDetails.DismissPrompt.Button;
                }
                else if (promptDetails.DismissPrompt.Axis != CommonGamePad.CommonAxes.AXIS_MAX)
                {
                    UiKeyIconData iconData = UiInputProperties.GetButtonIcon((Player.Persona)null, promptDetails.DismissPrompt.Axis, promptDetails.DismissPrompt.AxisDirection, promptDetails.DismissPrompt.UseInGameIcon);
                    if (iconData != null && iconData.IconSprite != null)
                    {
                        tutorialModeMessage.DismissPrompt.PromptIcon = iconData.IconSprite;
                        tutorialModeMessage.DismissPrompt.PromptIconText = iconData.ButtonString;
                    }
                    tutorialModeMessage.DismissPrompt.UsesInGameIcon = promptDetails.DismissPrompt.UseInGameIcon;
                    tutorialModeMessage.DismissPrompt.PromptText = promptDetails.DismissPrompt.PromptText;
                    tutorialModeMessage.DismissPrompt.Axis = promptDetails.DismissPrompt.Axis;
                }

                // The action prompt follows the same order as the dismiss prompt: button first,
                // then axis.
                if (promptDetails.ActionPrompt.Button != CommonGamePad.CommonButtons.BUTTON_MAX)
                {
                    UiKeyIconData iconData = UiInputProperties.GetButtonIcon((Player.Persona)null, promptDetails.ActionPrompt.Button, promptDetails.ActionPrompt.UseInGameIcon);
                    if (iconData != null && iconData.IconSprite != null)
                    {
                        tutorialModeMessage.ActionPrompt.PromptIcon = iconData.IconSprite;
                        tutorialModeMessage.ActionPrompt.PromptIconText = iconData.ButtonString;
                    }
                    tutorialModeMessage.ActionPrompt.UsesInGameIcon = promptDetails.ActionPrompt.UseInGameIcon;
                    tutorialModeMessage.ActionPrompt.PromptText = promptDetails.ActionPrompt.PromptText;
                    tutorialModeMessage.ActionPrompt.Button = promptDetails.ActionPrompt.Button;
                }
                else if (promptDetails.ActionPrompt.Axis != CommonGamePad.CommonAxes.AXIS_MAX)
                {
                    UiKeyIconData iconData = UiInputProperties.GetButtonIcon((Player.Persona)null, promptDetails.ActionPrompt.Axis, promptDetails.ActionPrompt.AxisDirection, promptDetails.ActionPrompt.UseInGameIcon);
                    if (iconData != null && iconData.IconSprite != null)
                    {
                        tutorialModeMessage.ActionPrompt.PromptIcon = iconData.IconSprite;
                        tutorialModeMessage.ActionPrompt.PromptIconText = iconData.ButtonString;
                    }
                    tutorialModeMessage.ActionPrompt.UsesInGameIcon = promptDetails.ActionPrompt.UseInGameIcon;
                    tutorialModeMessage.ActionPrompt.PromptText = promptDetails.ActionPrompt.PromptText;
                    tutorialModeMessage.ActionPrompt.Axis = promptDetails.ActionPrompt.Axis;
                }

                return tutorialModeMessage;
            }
        }

        #endregion

        #region Runtime Functions

        public override void _Update()
		{
			// Null lists count as empty, so nothing happens until they exist.
			int numNotifications	= m_messages != null ? m_messages.Count : 0;
			int numControls			= m_messageControls != null ? m_messageControls.Length : 0;

			// Kind of a hack here, as we only show / update the closest message in a tutorial mode
			// This means that while any messages are coming down way too fast, we can just constantly iterate over an always-different first message in the list
			if (numControls > 0)
			{
				TutorialModeMessageControl tutorialModeMessageControl = m_messageControls[0] as TutorialModeMessageControl;

				if (numNotifications > 0)
				{
					// Perform notification setup on the first message in the list
					NotificationMessage notification = m_messages[0];
					tutorialModeMessageControl.UpdateMessage(0, notification);

					// If the control has finished iteratively displaying the message, we can now release it to the pool ready for re-use
					if (tutorialModeMessageControl.IsMessageFinished())
					{
						// Releases the message to the formatter's pool, removes it from the queue,
						// then resets it so the next parse starts from a cleared object.
						m_messageFormatter.ReleaseMessage(notification);
						m_messages.RemoveAt(0);

						notification.Reset();
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Each call creates a new TutorialModeMessageFormatter with its own pool.
		/// </summary>
		protected override MessageFormatter GetmessageFormatter()
		{
			return new TutorialModeMessageFormatter();
		}
	}
}
