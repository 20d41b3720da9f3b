/*
 * Polls an XInput controller through XInputDotNetPure and offers the same button and axis queries
 * as UnityPad. Update reads the GamePadState for this pad's player index and zeroes everything if
 * the pad is disconnected. Otherwise it keeps last frame's buttons for edge detection, turns the
 * d-pad into two -1/0/1 axes, and copies stick and trigger values directly. It then sets the
 * activity flag from held buttons or axes past the deadzone, while SetRumble drives vibration on
 * the same player index.
 */
using XInputDotNetPure;

namespace Engine
{
	public class XInputPad : InputProvider
	{
		public enum KnownButtons
		{
			BUTTON_A,
			BUTTON_B,
			BUTTON_X,
			BUTTON_Y,
			BUTTON_LEFT_BUMPER,
			BUTTON_RIGHT_BUMPER,
			BUTTON_BACK_BUTTON,
			BUTTON_START_BUTTON,
			BUTTON_LEFT_STICK,
			BUTTON_RIGHT_STICK,
		};

		public enum KnownAxes
		{
			AXIS_LEFT_STICK_X,
			AXIS_LEFT_STICK_Y,
			AXIS_RIGHT_STICK_X,
			AXIS_RIGHT_STICK_Y,
			AXIS_DPAD_X,
			AXIS_DPAD_Y,
			AXIS_LEFT_TRIGGER,
			AXIS_RIGHT_TRIGGER,
		};

		protected const float			c_deadzoneValue = 0.2f;
		protected const int				kNumKnownButtons = (int)XInputPad.KnownButtons.BUTTON_RIGHT_STICK + 1;
		protected const int				kNumKnownAxes = (int)XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER + 1;

		/// <summary>
		/// Snapshot taken by the last Update; IsConnected reports it, so a connection change shows
		/// up only after the next Update.
		/// </summary>
		GamePadState					m_gamePadState;
		bool							m_activatedThisFrame = false;
		protected bool[]				m_buttonsDown = new bool[kNumKnownButtons];
		protected bool[]				m_oldButtonsDown = new bool[kNumKnownButtons];
		protected float[]				m_axisValues = new float[kNumKnownAxes];
		protected int					m_padNum = -1;

		//////////////////////////////////////////////////////////////////////////
		public XInputPad(int padNum)
			:base(GameInputModule.eDeviceType.XInputPad)
		{
			m_padNum = padNum;
		}

		//////////////////////////////////////////////////////////////////////////
		public override void Update()
		{
			base.Update();

			// Pad 0 maps to PlayerIndex.One, pad 1 to Two, and so on.
			PlayerIndex playerIndex = (PlayerIndex)(PlayerIndex.One + m_padNum);
			m_gamePadState = GamePad.GetState(playerIndex);

			m_activatedThisFrame = false;

			if(m_gamePadState.IsConnected == false)
			{
				// A disconnected pad reads as all released and centred, with previous button
				// states cleared as well.
				ZeroInput();
			}
			else
			{
				for(int i=0; i<kNumKnownButtons; i++)
				{
					// Copied before the new reads so pressed and released compare this Update with
					// the last.
					m_oldButtonsDown[i] = m_buttonsDown[i];
				}

				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_A] = (m_gamePadState.Buttons.A == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_B] = (m_gamePadState.Buttons.B == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_X] = (m_gamePadState.Buttons.X == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_Y] = (m_gamePadState.Buttons.Y == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_LEFT_BUMPER] = (m_gamePadState.Buttons.LeftShoulder == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER] = (m_gamePadState.Buttons.RightShoulder == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_BACK_BUTTON] = (m_gamePadState.Buttons.Back == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_START_BUTTON] = (m_gamePadState.Buttons.Start == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_LEFT_STICK] = (m_gamePadState.Buttons.LeftStick == ButtonState.Pressed);
				m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_RIGHT_STICK] = (m_gamePadState.Buttons.RightStick == ButtonState.Pressed);

				// Each d-pad axis is built in two steps, the second overriding the first. With
				// Left and Right both held X is 1; with Up and Down both held Y is -1.
				m_axisValues[(int)KnownAxes.AXIS_DPAD_X]		= (m_gamePadState.DPad.Left	== ButtonState.Pressed) ? -1.0f : 0.0f;
				m_axisValues[(int)KnownAxes.AXIS_DPAD_X]		= (m_gamePadState.DPad.Right== ButtonState.Pressed) ? 1.0f : m_axisValues[(int)KnownAxes.AXIS_DPAD_X];
				m_axisValues[(int)KnownAxes.AXIS_DPAD_Y]		= (m_gamePadState.DPad.Up	== ButtonState.Pressed) ? 1.0f : 0.0f;
				m_axisValues[(int)KnownAxes.AXIS_DPAD_Y]		= (m_gamePadState.DPad.Down	== ButtonState.Pressed) ? -1.0f : m_axisValues[(int)KnownAxes.AXIS_DPAD_Y];
				// Stick Y values are stored as read, without the negation UnityPad applies.
				m_axisValues[(int)KnownAxes.AXIS_LEFT_STICK_X]	= m_gamePadState.ThumbSticks.Left.X;
				m_axisValues[(int)KnownAxes.AXIS_LEFT_STICK_Y]	= m_gamePadState.ThumbSticks.Left.Y;
				m_axisValues[(int)KnownAxes.AXIS_RIGHT_STICK_X]	= m_gamePadState.ThumbSticks.Right.X;
				m_axisValues[(int)KnownAxes.AXIS_RIGHT_STICK_Y]	= m_gamePadState.ThumbSticks.Right.Y;
				m_axisValues[(int)KnownAxes.AXIS_LEFT_TRIGGER]	= m_gamePadState.Triggers.Left;
				m_axisValues[(int)KnownAxes.AXIS_RIGHT_TRIGGER]	= m_gamePadState.Triggers.Right;

				// Each loop stops at the first active input, since one is enough to set the flag.
				for(int i=0; i<kNumKnownButtons; i++)
				{
					if(m_buttonsDown[i])
					{
						m_activatedThisFrame = true;
						break;
					}
				}

				for(int i=0; i<kNumKnownAxes; i++)
				{
					// Same 0.2 threshold as UnityPad, used only for the activity flag and never
					// applied to the stored values.
					if(m_axisValues[i] > c_deadzoneValue ||
						m_axisValues[i] < -c_deadzoneValue)
					{
						m_activatedThisFrame = true;
						break;
					}
				}
			}
		}
		
		//////////////////////////////////////////////////////////////////////////
		public override void ZeroInput()
		{
			// Also run by Update when the pad is disconnected, so a held button seen again after
			// reconnecting reports as newly pressed.
			m_activatedThisFrame = false;

			for(int i=0; i<kNumKnownAxes; i++)
			{
				m_axisValues[i] = 0.0f;
			}
			for(int i=0; i<kNumKnownButtons; i++)
			{
				m_oldButtonsDown[i] = false;
				m_buttonsDown[i] = false;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		public override void SetRumble(float leftMotor, float rightMotor)
		{
			PlayerIndex playerIndex = (PlayerIndex)(PlayerIndex.One + m_padNum);
			// Sends vibration straight to this pad's player index, independent of Update and of
			// the stored state.
			GamePad.SetVibration(playerIndex, leftMotor, rightMotor);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool ActivatedThisFrame()
		{
			return (m_activatedThisFrame);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsStartPressed()
		{
			// Held Start or held A both count, on every frame they are down.
			return (m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_START_BUTTON] ||
						m_buttonsDown[(int)XInputPad.KnownButtons.BUTTON_A]);
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonHeld( XInputPad.KnownButtons button )
		{
			return (m_buttonsDown[(int)button]);
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonPressed( XInputPad.KnownButtons button )
		{
			// True only on the first Update in which the button is down after being up.
			return ( ( m_buttonsDown[(int)button] == true ) &&
					  (m_oldButtonsDown[(int)button] == false) );
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonReleased( XInputPad.KnownButtons button )
		{
			// True only on the first Update after a held button is let go.
			return ( ( m_buttonsDown[(int)button] == false ) &&
					  (m_oldButtonsDown[(int)button] == true) );
		}

		//////////////////////////////////////////////////////////////////////////
		public float GetAxisValue( XInputPad.KnownAxes axis )
		{
			return (m_axisValues[(int)axis]);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsConnected()
		{
			// Reflects the state captured by the last Update, not a fresh query.
			return (m_gamePadState.IsConnected);
		}

		//////////////////////////////////////////////////////////////////////////
		public override int GetPadNum()
		{
			return (m_padNum);
		}

		//////////////////////////////////////////////////////////////////////////
		public override void GetPlayerName(out string playerName)
		{
			playerName = "invalid";
		}
	}
}
