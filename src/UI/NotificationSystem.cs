using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Engine;
using Engine.UI;
using GameDesign;
using Gameplay;
using UnityEngine;

namespace UI
{
	public class NotificationSystem : UiControl
	{
		[SerializeField]
		private UiCanvas m_canvas = null;

		private bool m_active = false;

		//== Cached Text Resources
		protected class MessageFormatter
		{
			private const int c_lapTextCapacity = 128;
			protected System.Text.StringBuilder m_textBuilder = new System.Text.StringBuilder(c_lapTextCapacity);

			public virtual NotificationMessage ParseEvent(ref GDEventData eventData) { return null; }
			public virtual void ReleaseMessage(NotificationMessage message) {}
		}
		protected MessageFormatter m_messageFormatter = null;

		//== Messages
		protected List<NotificationMessage> m_messages = null;

		private int m_firstMessageIndex = 0;

		//== Configuration
		[ShowInUiEditor]
		public NotificationMessageControl[] m_messageControls = new NotificationMessageControl[1];

		[ShowInUiEditor]
		public GDEventType[] m_registeredEventTypes = new GDEventType[1];

		[ShowInUiEditor]
		public int m_maxQueueSize = 10;

		[ShowInUiEditor]
		public float m_messageFadeOnDuration = 0.5f;

		[ShowInUiEditor]
		public float m_messageFadeOffDuration = 0.5f;

		[ShowInUiEditor]
		public float m_messageDisplayDuration = 2.5f;

		[ShowInUiEditor]
		public float m_messageTransitionSpeed = 1.0f;


		public void OnGDEvent(ref GDEventData eventData)
		{
			if (m_maxQueueSize <= 0 || !m_active)
				return;

			int eventIndex = 0;
			int eventTypeCount = m_registeredEventTypes.Length;
			for (; eventIndex != eventTypeCount; ++eventIndex)
			{
				if (m_registeredEventTypes[eventIndex] == eventData.Type)
					break;
			}
			if (eventIndex != eventTypeCount)
			{
				if (m_messages != null)
				{
					int numMessages = m_messages.Count;

					if (numMessages < m_maxQueueSize)
					{
						NotificationMessage newMessage = m_messageFormatter.ParseEvent(ref eventData);
						if (newMessage != null && newMessage.Valid)
						{
							m_messages.Add(newMessage);
						}
					}
				}
			}
		}

		public override void Awake()
		{
			base.Awake();

			if (m_canvas != null)
			{
				m_canvas.gameObject.layer = GDConstants.HiddenObjectsLayer;
			}

			m_messageFormatter = GetmessageFormatter();

			if (m_messageControls == null || m_messageControls.Length == 0)
			{
#if DEBUG
				DebugLog.LogWarningChannel("notifications", "Trying to use message notification without any message controls - may be other issues resulting from incorrect setup.");
#endif
			}
			else
			{
				for (int messageControlIter = 0, messageControlCount = m_messageControls.Length; messageControlIter != messageControlCount; ++messageControlIter)
				{
					if (m_messageControls[messageControlIter] != null)
						m_messageControls[messageControlIter].ResetControl();
				}
			}

			if (m_registeredEventTypes != null && m_registeredEventTypes.Length == 0)
			{
#if DEBUG
				DebugLog.LogWarningChannel("notifications", "No registered messages for this notification system - not even sure why it exists. You really don't have to be using one of these now.");
#endif
			}

			if (m_maxQueueSize <= 0)
			{
#if DEBUG
				DebugLog.LogWarningChannel("notifications", "Invalid queue size. You'll be using a circular zero length queue.");
#endif
				return;
			}
			else
			{
				m_messages = new List<NotificationMessage>(m_maxQueueSize);
			}
		}

		public override void _SetActive(bool active)
		{
			m_active = active;

			if (m_canvas != null)
			{
				int newLayer = active ? GDConstants.OsdLayer : GDConstants.HiddenObjectsLayer;
				if (m_canvas.gameObject.layer != newLayer)
				{
					m_canvas.gameObject.layer = newLayer;
				}
			}
			else
			{
				base._SetActive(active);
			}
		}

		public override void _Update()
		{
			base._Update();

			int messageRemovalCount = 0;
			float deltaTime = Time.deltaTime;


			int currentMessageCount = m_messages != null ? m_messages.Count : 0;
			int messageControlCount = m_messageControls != null ? m_messageControls.Length : 0;
			for (int messageControlIter = 0; messageControlIter != messageControlCount; ++messageControlIter)
			{
				int messageControlIndex = (m_firstMessageIndex + messageControlIter) % messageControlCount;

				NotificationMessageControl messageControl = m_messageControls[messageControlIndex];
				if (messageControlIter < currentMessageCount)
				{
					NotificationMessage message = m_messages[messageControlIter];

					// Notify open
					if (message.MessageTimer == 0.0f)
					{
						OnMessageOpened(message, messageControl);
					}

					message.MessageTimer += deltaTime;

					// Find which message key to use when setting the new data into the message control
					int numMessagesActive = Math.Min(messageControlCount, currentMessageCount);
					int tempIndex = (numMessagesActive - messageControlIter - 1);
					messageControl.UpdateMessage(tempIndex, message);


					if (message.MessageTimer >= m_messageFadeOnDuration + m_messageDisplayDuration + m_messageFadeOffDuration)
					{
						// Notify closed
						OnMessageClosed(message, messageControl);

						messageControl.ResetControl();
						++messageRemovalCount;
					}
					else if (message.MessageTimer >= m_messageFadeOnDuration + m_messageDisplayDuration)
					{
						message.MessageVisible = false;
					}
				}
				else if (messageControl.RequiresReset)
				{
					messageControl.ResetControl();
				}
			}


			if (messageRemovalCount > 0)
			{
				m_firstMessageIndex = (m_firstMessageIndex + messageRemovalCount) % messageControlCount;

				for (int removalIter = 0; removalIter != messageRemovalCount; ++removalIter)
				{
					NotificationMessage removedMessage = m_messages[0];
					removedMessage.Reset();
					m_messageFormatter.ReleaseMessage(removedMessage);

					m_messages.RemoveAt(0);
				}
			}
		}

		protected virtual void OnMessageOpened(NotificationMessage message, NotificationMessageControl control) {}
		protected virtual void OnMessageClosed(NotificationMessage message, NotificationMessageControl control) {}

		protected virtual float GetMessageAlpha(float messageTimer)
		{
			float messageAlpha = 1.0f;
			if (messageTimer < m_messageFadeOnDuration)
			{
				messageAlpha = GenericUtils.Clamp(
					messageTimer / m_messageFadeOnDuration,
					0.0f, 
					1.0f);
			}
			else if (messageTimer > (m_messageFadeOnDuration + m_messageDisplayDuration))
			{
				messageAlpha = GenericUtils.Clamp(
					1.0f - ((messageTimer - m_messageFadeOnDuration - m_messageDisplayDuration) / m_messageFadeOffDuration),
					0.0f, 
					1.0f);
			}
			return messageAlpha;
		}

		protected virtual MessageFormatter GetmessageFormatter() { return new MessageFormatter(); }
	}

	public class EmoteFeedNotificationSystem : NotificationSystem
	{
		protected class EmoteFeedMessageFormatter : MessageFormatter
		{
			protected GDObjectPool<EmoteFeedMessage> m_emoteMessageCache = new GDObjectPool<EmoteFeedMessage>(5);

			public override NotificationMessage ParseEvent(ref GDEventData eventData)
			{
				NotificationMessage newMessage = null;

				switch(eventData.Type)
				{
					case GDEventType.Emote:
						{
							newMessage = ParseEmoteChatEvent(ref eventData);
						}
						break;
					case GDEventType.Deserter:
						{
							newMessage = ParseDeserterEvent(ref eventData);
						}
						break;
				}

				return newMessage;
			}

			public override void ReleaseMessage(NotificationMessage message)
			{
				EmoteFeedMessage emoteMessage = message as EmoteFeedMessage;
				if (emoteMessage != null)
				{
					m_emoteMessageCache.ReleaseObject(emoteMessage);
				}
			}

			private NotificationMessage ParseEmoteChatEvent(ref GDEventData eventData)
			{
				m_textBuilder.Length = 0;

				EmoteFeedMessage newMessage = null;
				Color messageColor = TeamManager.Instance().GetNeutralColor();
				GDEmoteInstance emoteInstance = EmoteSystem.Instance().GetEmoteInstanceInQueueByIndex(eventData.IntValue);

				if (emoteInstance != null && !string.IsNullOrEmpty(emoteInstance.ChatLocTag))
				{
					string infoText = Localisation.GetTranslation(emoteInstance.ChatLocTag);

					if( (emoteInstance.Entry.Behaviour & EmoteBehaviour.Announcer) != 0 )
					{
						m_textBuilder.Append(infoText);
					}
					else if ((emoteInstance.EmoteComponent != null) &&
						(emoteInstance.Entry.Behaviour & EmoteBehaviour.Chat) != 0)
					{
						GDObject emoteObject = emoteInstance.EmoteComponent.Object;
						GDVehicleObject vehicle = emoteObject as GDVehicleObject;
						GDEntrantObject entrant = vehicle != null ? vehicle.Entrant : null;
						if (entrant != null)
						{
							Team team = TeamManager.Instance().GetTeam(entrant.Team.ID);
							messageColor = team.GetColor();

							infoText = infoText.Replace("[x]", emoteInstance.AdditionalParameter.ToString());

							m_textBuilder.AppendFormat("<b>{0}:</b> {1}", entrant.Persona.GetName(), infoText);
						}
					}
				}

				if (m_textBuilder.Length > 0)
				{
					newMessage = m_emoteMessageCache.GetAvailableObject();
					if (newMessage == null)
					{
						m_emoteMessageCache.Add(new EmoteFeedMessage());
						newMessage = m_emoteMessageCache.GetAvailableObject();
					}

					newMessage.Valid = true;
					newMessage.MessageVisible = true;
					newMessage.Message = m_textBuilder.ToString();
					newMessage.TeamColor = messageColor;
				}

				return newMessage;
			}
			private NotificationMessage ParseDeserterEvent(ref GDEventData eventData)
			{
				m_textBuilder.Length = 0;

				GDEntrantObject entrant = null;
				EmoteFeedMessage newMessage = null;
				Color messageColor = TeamManager.Instance().GetNeutralColor();

				uint personaID = (uint)eventData.IntValue;
				EntrantSystem entrantSystem = EntrantSystem.Instance();
				int numEntrants = entrantSystem.GetEntrantCount();
				int iter = 0;
				for (; iter < numEntrants; ++iter)
				{
					GDEntrantObject currEntrant = entrantSystem.GetEntrant(iter);
					if (currEntrant.Persona.PersonaID == personaID)
					{
						entrant = currEntrant;
						break;
					}
				}

				if (entrant != null)
				{
					Team team = TeamManager.Instance().GetTeam(entrant.Team.ID);
					messageColor = team.GetColor();

					string infoText = Localisation.GetTranslation("lng_deserter_message");
					infoText = infoText.Replace("[name]", entrant.Persona.GetName());

					m_textBuilder.Append(infoText);
				}

				if (m_textBuilder.Length > 0)
				{
					newMessage = m_emoteMessageCache.GetAvailableObject();
					if (newMessage == null)
					{
						m_emoteMessageCache.Add(new EmoteFeedMessage());
						newMessage = m_emoteMessageCache.GetAvailableObject();
					}

					newMessage.Valid = true;
					newMessage.MessageVisible = true;
					newMessage.Message = m_textBuilder.ToString();
					newMessage.TeamColor = messageColor;
				}

				return newMessage;
			}
		}

		protected override MessageFormatter GetmessageFormatter() { return new EmoteFeedMessageFormatter(); }
	}
}
