/*
 * Reads one joystick each frame through Unity's Input class and exposes its buttons and axes. Each
 * Update first copies the last frame's button states, then polls the KeyCodes bound from the pad
 * number, so held, pressed and released queries compare two frames. Axes are read from named input
 * axes taken from this pad's list in InputAxesNames.JoyAxes. Any held button or any axis past the
 * deadzone raises a per-frame activity flag, and ZeroInput clears every state.
 */
using UnityEngine;

namespace Engine
{
	//////////////////////////////////////////////////////////////////////////
	// UNITY INPUT HANDLING
	//////////////////////////////////////////////////////////////////////////
	public class UnityPad : InputProvider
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

		/// <summary>
		/// Used only to decide whether an axis counts as activity; GetAxisValue returns values
		/// without clipping them to it.
		/// </summary>
		protected const float			c_deadzoneValue = 0.2f;
		/// <summary>
		/// Counts come from the last member of each enum, giving 10 buttons and 8 axes, so a member
		/// added after those would fall outside the arrays.
		/// </summary>
		protected const int				kNumKnownButtons = (int)UnityPad.KnownButtons.BUTTON_RIGHT_STICK + 1;
		protected const int				kNumKnownAxes = (int)UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER + 1;

		bool							m_activatedThisFrame = false;
		protected bool[]				m_buttonsDown = new bool[kNumKnownButtons];
		protected bool[]				m_oldButtonsDown = new bool[kNumKnownButtons];
		/// <summary>
		/// Unity KeyCode per button, filled once from the pad number by the constructor.
		/// </summary>
		KeyCode[]						m_mappedKeyCodes = new KeyCode[kNumKnownButtons];
		protected float[]				m_axisValues = new float[kNumKnownAxes];
		/// <summary>
		/// Input axis name per axis; a null entry reads as 0.
		/// </summary>
		string[]						m_mappedAxisNames = new string[kNumKnownAxes];
		protected int					m_padNum = -1;

		//////////////////////////////////////////////////////////////////////////
		public UnityPad(int padNum)
			:base(GameInputModule.eDeviceType.UnityPad)
		{
			// Set before binding because both bind methods choose their codes and axis names from
			// it.
			m_padNum = padNum;

			BindDefaultKeyCodes();
			BindDefaultAxisNames();
		}

		//////////////////////////////////////////////////////////////////////////
		public override void Update()
		{
			base.Update();

			m_activatedThisFrame = false;
			for(int i=0; i<kNumKnownButtons; i++)
			{
				// Saving the previous state first lets GetButtonPressed and GetButtonReleased
				// detect a change between two Updates.
				m_oldButtonsDown[i] = m_buttonsDown[i];

				m_buttonsDown[i] = Input.GetKey(m_mappedKeyCodes[i]);
				if(m_buttonsDown[i])
				{
					m_activatedThisFrame = true;
				}
			}

			for(int i=0; i<kNumKnownAxes; i++)
			{
				if(m_mappedAxisNames[i] == null)
				{
					m_axisValues[i] = 0.0f;
				}
				else
				{
					m_axisValues[i] = Input.GetAxisRaw(m_mappedAxisNames[i]);
				}

				// Runs before the Y flips below, so sign does not matter: -0.3 counts as activity,
				// -0.1 does not.
				if(m_axisValues[i] > c_deadzoneValue ||
					m_axisValues[i] < -c_deadzoneValue)
				{
					m_activatedThisFrame = true;
				}
			}

			// Both Y axes are negated after reading, so a raw 0.5 is returned as -0.5.
			m_axisValues[(int)UnityPad.KnownAxes.AXIS_LEFT_STICK_Y] = -m_axisValues[(int)UnityPad.KnownAxes.AXIS_LEFT_STICK_Y];
			m_axisValues[(int)UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y] = -m_axisValues[(int)UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y];
		}

		//////////////////////////////////////////////////////////////////////////
		public override void ZeroInput()
		{
			// Current and previous states are both cleared, so a button still held at the next
			// Update reports as newly pressed.
			m_activatedThisFrame = false;
			for(int i=0; i<kNumKnownButtons; i++)
			{
				m_oldButtonsDown[i] = false;
				m_buttonsDown[i] = false;
			}
			for(int i=0; i<kNumKnownAxes; i++)
			{
				m_axisValues[i] = 0.0f;
			}
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool ActivatedThisFrame()
		{
			return (m_activatedThisFrame);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsStartPressed()
		{
			// True while either Start or A is held, not only on the frame it goes down.
			return (m_buttonsDown[(int)UnityPad.KnownButtons.BUTTON_START_BUTTON] ||
						m_buttonsDown[(int)UnityPad.KnownButtons.BUTTON_A]);
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonHeld( UnityPad.KnownButtons button )
		{
			return (m_buttonsDown[(int)button]);
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonPressed( UnityPad.KnownButtons button )
		{
			// Example: a button up, then held across two Updates, gives true only after the first
			// of them.
			return ( ( m_buttonsDown[(int)button] == true ) &&
					  (m_oldButtonsDown[(int)button] == false) );
		}

		//////////////////////////////////////////////////////////////////////////
		public bool GetButtonReleased( UnityPad.KnownButtons button )
		{
			// True only after the first Update in which a previously held button reads as up.
			return ( ( m_buttonsDown[(int)button] == false ) &&
					  (m_oldButtonsDown[(int)button] == true) );
		}

		//////////////////////////////////////////////////////////////////////////
		public float GetAxisValue( UnityPad.KnownAxes axis )
		{
			return (m_axisValues[(int)axis]);
		}

		//////////////////////////////////////////////////////////////////////////
		public override bool IsConnected()
		{
			/// Always connected
			return (true);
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

		//////////////////////////////////////////////////////////////////////////
		void BindDefaultKeyCodes()
		{
			// Each pad's buttons sit 20 key codes after the previous pad's, so pad 2 button A is
			// JoystickButton0 plus 60. Any other pad number falls back to the codes shared by all joysticks.
			int padOffset = 0;
			switch(m_padNum)
			{
				case 0: padOffset = 20; break;
				case 1: padOffset = 40; break;
				case 2: padOffset = 60; break;
				case 3: padOffset = 80; break;
				default: padOffset = 0; break;
			}

			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_A] = (KeyCode)(KeyCode.JoystickButton0 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_B] = (KeyCode)(KeyCode.JoystickButton1 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_X] = (KeyCode)(KeyCode.JoystickButton2 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_Y] = (KeyCode)(KeyCode.JoystickButton3 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_LEFT_BUMPER] = (KeyCode)(KeyCode.JoystickButton4 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER] = (KeyCode)(KeyCode.JoystickButton5 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_BACK_BUTTON] = (KeyCode)(KeyCode.JoystickButton6 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_START_BUTTON] = (KeyCode)(KeyCode.JoystickButton7 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_LEFT_STICK] = (KeyCode)(KeyCode.JoystickButton8 + padOffset);
			m_mappedKeyCodes[(int)UnityPad.KnownButtons.BUTTON_RIGHT_STICK] = (KeyCode)(KeyCode.JoystickButton9 + padOffset);
		}

		//////////////////////////////////////////////////////////////////////////
		void BindDefaultAxisNames()
		{
			int idx = m_padNum;
			// Takes entries 0, 1, 3, 4, 5, 6, 8 and 9 of the list indexed by this pad's number;
			// entries 2 and 7 are not bound.
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_LEFT_STICK_X] = InputAxesNames.JoyAxes[idx][0];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_LEFT_STICK_Y] = InputAxesNames.JoyAxes[idx][1];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_RIGHT_STICK_X] = InputAxesNames.JoyAxes[idx][3];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y] = InputAxesNames.JoyAxes[idx][4];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_DPAD_X] = InputAxesNames.JoyAxes[idx][5];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_DPAD_Y] = InputAxesNames.JoyAxes[idx][6];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_LEFT_TRIGGER] = InputAxesNames.JoyAxes[idx][8];
			m_mappedAxisNames[(int)UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER] = InputAxesNames.JoyAxes[idx][9];
		}
	};
}
