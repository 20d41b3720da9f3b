/*
 * Shows feedback for actions the local lead player performs on another entrant, plus an animated
 * icon for the newest message that has a control. The formatter turns ActionFeedback events into
 * pooled PlayerActionMessages that carry the target's name, the target's team colour, and a
 * per-action loctag and icon from the UI properties. Each frame, _Update runs a four-state icon
 * machine: it picks up the current message, animates in, stays on until the current message
 * changes, then animates out before picking up the next one. The animator's Visible parameter is
 * true only while the icon is transitioning on or is on.
 */
using System;
using Player;
using Engine.UI;
using UnityEngine;
using GameDesign;


namespace UI
{
	public class PlayerActionNotificationSystem : NotificationSystem
	{
		#region Embedded Classes

		[Serializable]
		protected class ActionIconStateAnimator
		{
			[SerializeField]
			private Animator	m_animator;
			[SerializeField]
			private UiImage		m_background;
			[SerializeField]
			private UiImage		m_dynamicIcon;
			[SerializeField]
			private float		m_duration	= 0.2f;

			private bool	m_cachedVisible;

			/// <summary>
			/// Valid only once the assigned animator is initialised; until then _Update does not
			/// touch the animator's visibility.
			/// </summary>
			public bool IsValid { get { return m_animator != null && m_animator.isInitialized; } }
			public UiImage BackgroundImage { get { return m_background; } }
			public UiImage DynamicIcon { get { return m_dynamicIcon; } }
			public float AnimDuration { get { return m_duration; } }

			private const string c_parameterVisible = "Visible";

			/// <summary>
			/// Sets Visible false first, then Rebind re-binds the animator. Because m_cachedVisible
			/// is left false, the next UpdateVisibility(true) writes the parameter again.
			/// </summary>
			public void Reset()
			{
				UpdateVisibility(false);

				m_animator.Rebind();
			}

			public void UpdateVisibility(bool visible)
			{
				// Writes the animator parameter only when the value changes, so calling this every
				// frame does nothing while the state holds.
				if(m_cachedVisible != visible)
				{
					m_cachedVisible = visible;
					m_animator.SetBool(c_parameterVisible, visible);
				}
			}
		}

		protected class PlayerActionMessageFormatter : MessageFormatter
		{
			private GDObjectPool<PlayerActionMessage> m_playerActionMessagePool = new GDObjectPool<PlayerActionMessage>(3);

			public override NotificationMessage ParseEvent( ref GDEventData eventData )
			{
				NotificationMessage notification = null;

				switch(eventData.Type)
				{
					case GDEventType.ActionFeedback:
					{
						notification = ParseActionFeedbackEvent(ref eventData);
						break;
					}
					default : 
						base.ParseEvent( ref eventData );
						break;
				}
				return notification;
			}

			private NotificationMessage ParseActionFeedbackEvent(ref GDEventData eventData)
			{
				// Local allocations
				m_textBuilder.Length									= 0;
				PlayerActionMessage playerActionMessage		= null;
				GDObject self = eventData.Context.Self;
				if (self != null)
				{
					GDEntrantObject owner = self.Context.Owner;
					GDEntrantObject targetEntrant = eventData.Context.CurrentTarget as GDEntrantObject;

					// Feedback is built only for the local lead player's own actions on an
					// entrant; in every other case the method returns null.
					if(owner != null && owner.Persona.IsLocalLead && targetEntrant != null)
					{
						UiProperties uiProperties = GameUiModule.Instance().UIProperties;
                
						// Try to obtain an available message object (so we don't force a heap allocation)
						playerActionMessage = m_playerActionMessagePool.GetAvailableObject();

						if (playerActionMessage == null)
						{
							m_playerActionMessagePool.Add(new PlayerActionMessage());
							playerActionMessage = m_playerActionMessagePool.GetAvailableObject();
						}
                        
						playerActionMessage.Valid				= true;
						playerActionMessage.MessageVisible	    = true;
                        playerActionMessage.TargetName          = targetEntrant.Persona.GetName();
                        playerActionMessage.TeamColor           = targetEntrant.Team.GetColor();

						// EnumValue indexes the per-action table directly, so it has to lie within
						// PlayerActionPropertiesArray.
						UiProperties.PlayerActionEntry entry = uiProperties.PlayerActionPropertiesArray[eventData.EnumValue];

						playerActionMessage.ActionName = entry.Loctag;
						playerActionMessage.ActionIcon = entry.Icon;
					}
				}
				
				return playerActionMessage;
			}
		}

		private enum EIconState
		{
			Off				= 0,
			TransitionOn	= 1,
			On				= 2,
			TransitionOff	= 3,
		}

		#endregion

		#region Fields

		[SerializeField]
		protected ActionIconStateAnimator	m_actionIconStateAnimator;
		
		/// <summary>
		/// Seconds spent in the current transition; set back to zero on each state change.
		/// </summary>
		private float						m_iconStateTimer;
		private EIconState					m_iconState;
		/// <summary>
		/// The message the icon was last set up from; the On state compares against it to detect a
		/// newer message.
		/// </summary>
		private PlayerActionMessage			m_cachedIconMessage;

		#endregion

		#region Runtime Functions

		public override void _Update()
		{
			base._Update();
			
			bool visible = false;
			switch(m_iconState)
			{
				case EIconState.Off:
				{
					// The icon starts only when the current message is a PlayerActionMessage;
					// otherwise the state stays Off.
					PlayerActionMessage iconMessage = GetCurrentMessage();
					if(iconMessage != null)
					{
						m_iconState			= EIconState.TransitionOn;

						InitialiseIconFromMessage(iconMessage);

						m_cachedIconMessage	= iconMessage;
						m_iconStateTimer	= 0.0f;
					}
					break;
				}
				
				case EIconState.On:
				{
					visible			= true;

					// Force another transition-off if we have a different message to show
					NotificationMessage currentMessage = GetCurrentMessage();
					// A different current message, or none at all, starts TransitionOff; the new
					// message is picked up once the state is back to Off.
					if(currentMessage != m_cachedIconMessage)
					{
						m_iconState		= EIconState.TransitionOff;
						m_iconStateTimer= 0.0f;
					}
					break;
				}
				
				case EIconState.TransitionOn:
				{
					visible = true;
					m_iconStateTimer += Time.deltaTime;
					// With the default duration of 0.2 s at 60 fps, about 12 frames pass before
					// the state becomes On.
					if(m_iconStateTimer >= m_actionIconStateAnimator.AnimDuration)
					{
						m_iconState			= EIconState.On;
						m_iconStateTimer	= 0.0f;
					}
					break;
				}
				
				case EIconState.TransitionOff:
				{
					// Visible stays false here, so the animator plays its hide transition while
					// the timer runs out.
					m_iconStateTimer += Time.deltaTime;
					if(m_iconStateTimer >= m_actionIconStateAnimator.AnimDuration)
					{
						m_iconState			= EIconState.Off;
						m_iconStateTimer	= 0.0f;
					}
					break;
				}
				
				default: break;
			}

			if(m_actionIconStateAnimator.IsValid)
			{
				m_actionIconStateAnimator.UpdateVisibility(visible);
			}
		}

		#endregion

		#region Public Functions

		protected override MessageFormatter GetmessageFormatter()
		{
			return new PlayerActionMessageFormatter();
		}

		#endregion

		#region Private Functions

		private PlayerActionMessage GetCurrentMessage()
		{
			// Picks the last message that fits in the controls. With 5 messages and 3 controls it
			// reads index 2; with 2 messages it reads index 1; with none it returns null. It also
			// returns null when that entry is not a PlayerActionMessage.
			int messageCount				= m_messages.Count;
			int activePlayerActionMessages	= Math.Min(messageCount, m_messageControls.Length);
			NotificationMessage message		= messageCount > 0 ? m_messages[activePlayerActionMessages - 1] : (null);
			PlayerActionMessage actionMessage = message as PlayerActionMessage;
			return actionMessage;
		}

		private void InitialiseIconFromMessage(PlayerActionMessage message)
		{
			// The icon sprite comes from the action entry, and the background is tinted with the
			// target's team colour.
			m_actionIconStateAnimator.DynamicIcon.sprite	= message.ActionIcon;
            m_actionIconStateAnimator.BackgroundImage.color = message.TeamColor;
        }

		#endregion
	}
}
