/*
 * Shows a player action notification as two text lines, the target's name and the action's name.
 * Also defines the message type that carries them, whose Reset empties every field so the object
 * can be reused.
 */
using System;
using Engine.UI;
using UnityEngine;

namespace UI
{
	public class PlayerActionMessageControl : NotificationMessageControl
	{
		[Serializable]
		private class ActionTextAnimation
		{
			[SerializeField]
			private UiText m_primaryText = null;

			[SerializeField]
			private UiText m_secondaryText = null;


			public UiText PrimaryText { get { return m_primaryText; } }
			public UiText SecondaryText { get { return m_secondaryText; } }
		}
		[SerializeField]
		private ActionTextAnimation m_textAnimations = null;


		public override void ResetControl()
		{
			base.ResetControl();

			// m_textAnimations and both texts are dereferenced without checks, so they must be
			// assigned in the inspector.
			m_textAnimations.PrimaryText.text = string.Empty;
			m_textAnimations.SecondaryText.text = string.Empty;
		}

		public override void UpdateMessage(int index, NotificationMessage message)
		{
			base.UpdateMessage(index, message);


			PlayerActionMessage actionMessage = message as PlayerActionMessage;
			if (actionMessage != null)
			{
				m_textAnimations.PrimaryText.text = actionMessage.TargetName;
				m_textAnimations.SecondaryText.text = actionMessage.ActionName;
			}
			else
			{
				// Any other message type blanks both lines instead of showing stale text.
				ResetControl();
			}
		}
	}

	public class PlayerActionMessage : NotificationMessage
	{
		public string TargetName;
		public string ActionName;
		public Sprite ActionIcon;
		public Color TeamColor = new Color();


		public override void Reset()
		{
			base.Reset();

			TargetName = null;
			ActionName = null;
			ActionIcon = null;
			TeamColor = new Color();
		}
	}
}
