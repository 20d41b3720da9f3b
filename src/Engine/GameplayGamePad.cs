using System.Collections.Generic;
using Engine.UI;

namespace Engine
{
	public class GameplayGamePad : CommonGamePad
	{
		protected bool[] m_pausedButtonsDown = new bool[24];

		protected bool[] m_buttonsDownIgnorePause = new bool[24];

		protected bool[] m_oldButtonsDownIgnorePause = new bool[24];

		protected float[] m_axisValuesIgnorePause = new float[8];

		/// <summary>
		/// Clear the suppression flags too. Otherwise a button held through a pause before the
		/// reset would stay swallowed afterwards until it was released.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			for (int i = 0; i < 24; i++)
			{
				m_pausedButtonsDown[i] = false;
			}
		}

		/// <summary>
		/// Base.Transform fills m_buttonsDown, m_oldButtonsDown and m_axisValues from the providers
		/// first. The copies below must be taken after that and before the pause check blanks them,
		/// so the IgnorePause getters always see the untouched state for this frame.
		/// </summary>
		public override void Transform(List<InputProvider> list, int mappingId)
		{
			base.Transform(list, mappingId);
			int i;
			for (i = 0; i < 24; i++)
			{
				m_oldButtonsDownIgnorePause[i] = m_oldButtonsDown[i];
				m_buttonsDownIgnorePause[i] = m_buttonsDown[i];
			}
			for (i = 0; i < 8; i++)
			{
				m_axisValuesIgnorePause[i] = m_axisValues[i];
			}
			// Any one of these three conditions blocks gameplay input for the whole frame. The
			// IgnorePause arrays were already copied above, so menus and overlays can still read
			// the real input.
			if (GameStateLevel.Instance().IsGamePaused || EngineUiModule.Instance().IsConsumingInput() || GameManager.Instance().GetGameModule<PauseOnFocus>().IsOverlayActive)
			{
				for (i = 0; i < 24; i++)
				{
					// Remember every button held while blocked so it can be suppressed after the
					// block ends. Old and current are both cleared, so gameplay sees no press or
					// release edge during the pause, not even on its first frame.
					m_pausedButtonsDown[i] = m_buttonsDown[i];
					m_oldButtonsDown[i] = false;
					m_buttonsDown[i] = false;
				}
				for (i = 0; i < 8; i++)
				{
					m_axisValues[i] = 0f;
				}
			}
			else
			{
				// After a block, a button that was held through it stays reported as up until the
				// player lets go once. For example, if A is held when the pause closes, A reads
				// false on every following frame while it is still down. On the first frame it is
				// up, its flag clears, and the next real press shows as a normal press. Without
				// this, closing a menu with a held button would fire that button in gameplay.
				for (i = 0; i < 24; i++)
				{
					if (!m_pausedButtonsDown[i])
					{
						continue;
					}
					// Clearing only the current state lets the held button read as neither pressed
					// nor held. The flag stays set until a frame arrives with the button up.
					if (m_buttonsDown[i])
					{
						m_buttonsDown[i] = false;
					}
					else
					{
						m_pausedButtonsDown[i] = false;
					}
				}
			}
		}

		protected override void ExtractUnityPad(InputProvider provider, int mappingId)
		{
			bool held = true;
			UnityPad unityPad = provider as UnityPad;
			// Mappings 2 and 3 swap the sticks, so the right stick drives axes 0 and 1 and the
			// left stick drives axes 2 and 3. Buttons 14 to 21 below are derived from these slots,
			// so they follow the swap.
			if (mappingId == 2 || mappingId == 3)
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[0]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[1]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[2]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[3]);
			}
			else
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[0]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[1]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[2]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[3]);
			}
			// In mappings 2 and 3 the face buttons stand in for the D-pad on axes 4 and 5. When
			// both buttons of a pair are held, B wins over X and Y wins over A. For example, B and
			// X held together give +1, not 0.
			if (mappingId == 2 || mappingId == 3)
			{
				float dpadX = 0f;
				float dpadY = 0f;
				if (unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_B))
				{
					dpadX = 1f;
				}
				else if (unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_X))
				{
					dpadX = -1f;
				}
				if (unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_Y))
				{
					dpadY = 1f;
				}
				else if (unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_A))
				{
					dpadY = -1f;
				}
				SetAxisValue(dpadX, ref m_axisValues[4]);
				SetAxisValue(dpadY, ref m_axisValues[5]);
			}
			else
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X), ref m_axisValues[4]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y), ref m_axisValues[5]);
			}
			// Mapping 1 turns the A and B buttons into digital triggers: B sets axis 6 and A sets
			// axis 7, each either 0 or 1.
			if (mappingId == 1)
			{
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				if (unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_A))
				{
					rightTrigger = 1f;
				}
				if (unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_B))
				{
					leftTrigger = 1f;
				}
				SetAxisValue(leftTrigger, ref m_axisValues[6]);
				SetAxisValue(rightTrigger, ref m_axisValues[7]);
			}
			else if (mappingId == 3)
			{
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				if (unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) > 0f)
				{
					rightTrigger = unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y);
				}
				else if (unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) < 0f)
				{
					leftTrigger = 0f - unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y);
				}
				SetAxisValue(leftTrigger, ref m_axisValues[6]);
				SetAxisValue(rightTrigger, ref m_axisValues[7]);
			}
			else
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER), ref m_axisValues[6]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER), ref m_axisValues[7]);
			}
			// Buttons are OR-ed in with |=, so a button stays down if any provider set it earlier
			// this frame. Nothing here clears them.
			if (mappingId == 2)
			{
				// Negative directions are tested against a fixed -0.2, while positive ones use
				// c_deadzoneValue. The two sides only match when c_deadzoneValue is 0.2.
				m_buttonsDown[0] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) < -0.2f;
				m_buttonsDown[3] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) > c_deadzoneValue;
				m_buttonsDown[2] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) < -0.2f;
				m_buttonsDown[1] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue;
			}
			else if (mappingId == 1 || mappingId == 3)
			{
				m_buttonsDown[0] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[3] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[1] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER);
				m_buttonsDown[2] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_BUMPER);
			}
			else
			{
				m_buttonsDown[0] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_A);
				m_buttonsDown[1] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_B);
				m_buttonsDown[2] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_X);
				m_buttonsDown[3] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_Y);
			}
			if (mappingId == 1)
			{
				m_buttonsDown[4] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_X);
				m_buttonsDown[5] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_Y);
			}
			else if (mappingId == 3)
			{
				if (unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) < -0.2f)
				{
					m_buttonsDown[4] |= held;
				}
				else if (unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue)
				{
					m_buttonsDown[5] |= held;
				}
			}
			else
			{
				m_buttonsDown[4] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_BUMPER);
				m_buttonsDown[5] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER);
			}
			m_buttonsDown[6] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_BACK_BUTTON);
			m_buttonsDown[7] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_START_BUTTON);
			m_buttonsDown[8] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_STICK);
			m_buttonsDown[9] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_STICK);
			// Buttons 10 to 23 are derived from the axis values already written above. They
			// therefore reflect the mapping-specific axes, not the raw sticks or D-pad, and must
			// stay after the axis assignments.
			m_buttonsDown[10] |= m_axisValues[4] < -0.2f;
			m_buttonsDown[11] |= m_axisValues[4] > c_deadzoneValue;
			m_buttonsDown[12] |= m_axisValues[5] > c_deadzoneValue;
			m_buttonsDown[13] |= m_axisValues[5] < -0.2f;
			m_buttonsDown[14] |= m_axisValues[0] < -0.2f;
			m_buttonsDown[15] |= m_axisValues[0] > c_deadzoneValue;
			m_buttonsDown[16] |= m_axisValues[1] > c_deadzoneValue;
			m_buttonsDown[17] |= m_axisValues[1] < -0.2f;
			m_buttonsDown[18] |= m_axisValues[2] < -0.2f;
			m_buttonsDown[19] |= m_axisValues[2] > c_deadzoneValue;
			m_buttonsDown[20] |= m_axisValues[3] > c_deadzoneValue;
			m_buttonsDown[21] |= m_axisValues[3] < -0.2f;
			m_buttonsDown[22] |= m_axisValues[6] > c_deadzoneValue;
			m_buttonsDown[23] |= m_axisValues[7] > c_deadzoneValue;
		}

		protected override void ExtractXInputPad(InputProvider provider, int mappingId)
		{
			bool held = true;
			XInputPad xInputPad = provider as XInputPad;
			if (mappingId == 2 || mappingId == 3)
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[0]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[1]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[2]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[3]);
			}
			else
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[0]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[1]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[2]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[3]);
			}
			if (mappingId == 2 || mappingId == 3)
			{
				float dpadX = 0f;
				float dpadY = 0f;
				if (xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_B))
				{
					dpadX = 1f;
				}
				else if (xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_X))
				{
					dpadX = -1f;
				}
				if (xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_Y))
				{
					dpadY = 1f;
				}
				else if (xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_A))
				{
					dpadY = -1f;
				}
				SetAxisValue(dpadX, ref m_axisValues[4]);
				SetAxisValue(dpadY, ref m_axisValues[5]);
			}
			else
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X), ref m_axisValues[4]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y), ref m_axisValues[5]);
			}
			if (mappingId == 1)
			{
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				if (xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_A))
				{
					rightTrigger = 1f;
				}
				if (xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_B))
				{
					leftTrigger = 1f;
				}
				SetAxisValue(leftTrigger, ref m_axisValues[6]);
				SetAxisValue(rightTrigger, ref m_axisValues[7]);
			}
			else if (mappingId == 3)
			{
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				if (xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) > 0f)
				{
					rightTrigger = xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y);
				}
				else if (xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) < 0f)
				{
					leftTrigger = 0f - xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y);
				}
				SetAxisValue(leftTrigger, ref m_axisValues[6]);
				SetAxisValue(rightTrigger, ref m_axisValues[7]);
			}
			else
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER), ref m_axisValues[6]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER), ref m_axisValues[7]);
			}
			if (mappingId == 2)
			{
				m_buttonsDown[0] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) < -0.2f;
				m_buttonsDown[3] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) > c_deadzoneValue;
				m_buttonsDown[2] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) < -0.2f;
				m_buttonsDown[1] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue;
			}
			else if (mappingId == 1 || mappingId == 3)
			{
				m_buttonsDown[0] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[3] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[1] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER);
				m_buttonsDown[2] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_BUMPER);
			}
			else
			{
				m_buttonsDown[0] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_A);
				m_buttonsDown[1] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_B);
				m_buttonsDown[2] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_X);
				m_buttonsDown[3] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_Y);
			}
			if (mappingId == 1)
			{
				m_buttonsDown[4] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_X);
				m_buttonsDown[5] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_Y);
			}
			else if (mappingId == 3)
			{
				if (xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) < -0.2f)
				{
					m_buttonsDown[4] |= held;
				}
				else if (xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue)
				{
					m_buttonsDown[5] |= held;
				}
			}
			else
			{
				m_buttonsDown[4] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_BUMPER);
				m_buttonsDown[5] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER);
			}
			m_buttonsDown[6] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_BACK_BUTTON);
			m_buttonsDown[7] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_START_BUTTON);
			m_buttonsDown[8] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_STICK);
			m_buttonsDown[9] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_STICK);
			m_buttonsDown[10] |= m_axisValues[4] < -0.2f;
			m_buttonsDown[11] |= m_axisValues[4] > c_deadzoneValue;
			m_buttonsDown[12] |= m_axisValues[5] > c_deadzoneValue;
			m_buttonsDown[13] |= m_axisValues[5] < -0.2f;
			m_buttonsDown[14] |= m_axisValues[0] < -0.2f;
			m_buttonsDown[15] |= m_axisValues[0] > c_deadzoneValue;
			m_buttonsDown[16] |= m_axisValues[1] > c_deadzoneValue;
			m_buttonsDown[17] |= m_axisValues[1] < -0.2f;
			m_buttonsDown[18] |= m_axisValues[2] < -0.2f;
			m_buttonsDown[19] |= m_axisValues[2] > c_deadzoneValue;
			m_buttonsDown[20] |= m_axisValues[3] > c_deadzoneValue;
			m_buttonsDown[21] |= m_axisValues[3] < -0.2f;
			m_buttonsDown[22] |= m_axisValues[6] > c_deadzoneValue;
			m_buttonsDown[23] |= m_axisValues[7] > c_deadzoneValue;
		}

		protected override void ExtractSteamPad(InputProvider provider, int mappingId)
		{
			bool held = true;
			SteamController steamController = provider as SteamController;
			if (mappingId == 2 || mappingId == 3)
			{
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickX), ref m_axisValues[0]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickY), ref m_axisValues[1]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickX), ref m_axisValues[2]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickY), ref m_axisValues[3]);
			}
			else
			{
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickX), ref m_axisValues[0]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickY), ref m_axisValues[1]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickX), ref m_axisValues[2]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickY), ref m_axisValues[3]);
			}
			if (mappingId == 2 || mappingId == 3)
			{
				float dpadX = 0f;
				float dpadY = 0f;
				if (steamController.GetButtonHeld(SteamController.ButtonType.ButtonB))
				{
					dpadX = 1f;
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.ButtonX))
				{
					dpadX = -1f;
				}
				if (steamController.GetButtonHeld(SteamController.ButtonType.ButtonY))
				{
					dpadY = 1f;
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.ButtonA))
				{
					dpadY = -1f;
				}
				SetAxisValue(dpadX, ref m_axisValues[4]);
				SetAxisValue(dpadY, ref m_axisValues[5]);
			}
			else
			{
				// The Steam D-pad writes axes 4 and 5 only while a direction is held. When nothing
				// is held, SetAxisValue is not called and the slot keeps whatever value it had
				// before this call. Left beats right, and down beats up.
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft))
				{
					SetAxisValue(-1f, ref m_axisValues[4]);
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadRight))
				{
					SetAxisValue(1f, ref m_axisValues[4]);
				}
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadDown))
				{
					SetAxisValue(-1f, ref m_axisValues[5]);
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadUp))
				{
					SetAxisValue(1f, ref m_axisValues[5]);
				}
			}
			if (mappingId == 1)
			{
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				if (steamController.GetButtonHeld(SteamController.ButtonType.ButtonA))
				{
					rightTrigger = 1f;
				}
				if (steamController.GetButtonHeld(SteamController.ButtonType.ButtonB))
				{
					leftTrigger = 1f;
				}
				SetAxisValue(leftTrigger, ref m_axisValues[6]);
				SetAxisValue(rightTrigger, ref m_axisValues[7]);
			}
			else if (mappingId == 3)
			{
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				// The Steam D-pad gives only 0 or 1 here. Up has priority over down when both are
				// held.
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadUp))
				{
					rightTrigger = 1f;
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadDown))
				{
					leftTrigger = 1f;
				}
				SetAxisValue(leftTrigger, ref m_axisValues[6]);
				SetAxisValue(rightTrigger, ref m_axisValues[7]);
			}
			else
			{
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftTrigger), ref m_axisValues[6]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightTrigger), ref m_axisValues[7]);
			}
			// Mapping 2 moves buttons 0 to 3 onto the D-pad. Down maps to 0, right to 1, left to 2
			// and up to 3.
			if (mappingId == 2)
			{
				m_buttonsDown[0] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadDown);
				m_buttonsDown[3] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadUp);
				m_buttonsDown[1] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadRight);
				m_buttonsDown[2] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft);
			}
			else if (mappingId == 1 || mappingId == 3)
			{
				m_buttonsDown[0] |= steamController.GetAxisValue(SteamController.AxisType.RightTrigger) > c_deadzoneValue;
				m_buttonsDown[3] |= steamController.GetAxisValue(SteamController.AxisType.LeftTrigger) > c_deadzoneValue;
				m_buttonsDown[1] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightBumper);
				m_buttonsDown[2] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftBumper);
			}
			else
			{
				m_buttonsDown[0] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonA);
				m_buttonsDown[1] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonB);
				m_buttonsDown[2] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonX);
				m_buttonsDown[3] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonY);
			}
			if (mappingId == 1)
			{
				m_buttonsDown[4] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonX);
				m_buttonsDown[5] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonY);
			}
			else if (mappingId == 3)
			{
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft))
				{
					m_buttonsDown[4] |= held;
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadRight))
				{
					m_buttonsDown[5] |= held;
				}
			}
			else
			{
				m_buttonsDown[4] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftBumper);
				m_buttonsDown[5] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightBumper);
			}
			m_buttonsDown[6] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonBack);
			m_buttonsDown[7] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonStart);
			m_buttonsDown[8] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftStickPress);
			m_buttonsDown[9] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightStickPress);
			m_buttonsDown[10] |= m_axisValues[4] < -0.2f;
			m_buttonsDown[11] |= m_axisValues[4] > c_deadzoneValue;
			m_buttonsDown[12] |= m_axisValues[5] > c_deadzoneValue;
			m_buttonsDown[13] |= m_axisValues[5] < -0.2f;
			m_buttonsDown[14] |= m_axisValues[0] < -0.2f;
			m_buttonsDown[15] |= m_axisValues[0] > c_deadzoneValue;
			m_buttonsDown[16] |= m_axisValues[1] > c_deadzoneValue;
			m_buttonsDown[17] |= m_axisValues[1] < -0.2f;
			m_buttonsDown[18] |= m_axisValues[2] < -0.2f;
			m_buttonsDown[19] |= m_axisValues[2] > c_deadzoneValue;
			m_buttonsDown[20] |= m_axisValues[3] > c_deadzoneValue;
			m_buttonsDown[21] |= m_axisValues[3] < -0.2f;
			m_buttonsDown[22] |= m_axisValues[6] > c_deadzoneValue;
			m_buttonsDown[23] |= m_axisValues[7] > c_deadzoneValue;
		}

		/// <summary>
		/// The keyboard ignores mappingId, so every layout gets the same key mapping.
		/// </summary>
		protected override void ExtractKeyboard(InputProvider provider, int mappingId)
		{
			// Because UNDEFINED is false, the keyboard never sets buttons 8, 9 or 18 to 21. Those
			// buttons can only come from another provider.
			bool UNDEFINED = false;
			KeyboardWin keyboardWin = provider as KeyboardWin;
			// As with the D-pad, axes are written only while a key is held. Left beats right, and
			// up beats down.
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadLeft))
			{
				SetAxisValue(-1f, ref m_axisValues[0]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadRight))
			{
				SetAxisValue(1f, ref m_axisValues[0]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadUp))
			{
				SetAxisValue(1f, ref m_axisValues[1]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadDown))
			{
				SetAxisValue(-1f, ref m_axisValues[1]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadLeft))
			{
				SetAxisValue(-1f, ref m_axisValues[4]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadRight))
			{
				SetAxisValue(1f, ref m_axisValues[4]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadUp))
			{
				SetAxisValue(1f, ref m_axisValues[5]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadDown))
			{
				SetAxisValue(-1f, ref m_axisValues[5]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameRT))
			{
				SetAxisValue(1f, ref m_axisValues[7]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameLT))
			{
				SetAxisValue(1f, ref m_axisValues[6]);
			}
			// Keyboard buttons 10 to 17 come straight from the keys rather than from the axis
			// thresholds the pads use, so no deadzone applies.
			m_buttonsDown[0] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonA);
			m_buttonsDown[1] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonB);
			m_buttonsDown[2] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonX);
			m_buttonsDown[3] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonY);
			m_buttonsDown[6] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.Back);
			m_buttonsDown[7] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.Start);
			m_buttonsDown[4] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.LB);
			m_buttonsDown[5] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.RB);
			m_buttonsDown[8] |= UNDEFINED;
			m_buttonsDown[9] |= UNDEFINED;
			m_buttonsDown[10] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadLeft);
			m_buttonsDown[11] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadRight);
			m_buttonsDown[12] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadUp);
			m_buttonsDown[13] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadDown);
			m_buttonsDown[14] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadLeft);
			m_buttonsDown[15] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadRight);
			m_buttonsDown[16] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadUp);
			m_buttonsDown[17] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadDown);
			m_buttonsDown[18] |= UNDEFINED;
			m_buttonsDown[19] |= UNDEFINED;
			m_buttonsDown[20] |= UNDEFINED;
			m_buttonsDown[21] |= UNDEFINED;
			m_buttonsDown[22] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.LT);
			m_buttonsDown[23] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.RT);
		}

		/// <summary>
		/// Returns 0 when no provider is attached. The axis enum value is used directly as the
		/// index, so it must be below 8.
		/// </summary>
		public override float GetAxisValueIgnorePause(CommonAxes axis)
		{
			if (m_inputProvider == null)
			{
				return 0f;
			}
			return m_axisValuesIgnorePause[(int)axis];
		}

		/// <summary>
		/// A press is an up-to-down edge between the previous frame and this one, taken before
		/// pause blanking. With no provider, this returns false. The button index must be below 24.
		/// </summary>
		public override bool GetButtonPressedIgnorePause(CommonButtons button)
		{
			if (m_inputProvider == null)
			{
				return false;
			}
			return m_buttonsDownIgnorePause[(int)button] && !m_oldButtonsDownIgnorePause[(int)button];
		}

		public override bool GetButtonHeldIgnorePause(CommonButtons button)
		{
			if (m_inputProvider == null)
			{
				return false;
			}
			return m_buttonsDownIgnorePause[(int)button];
		}

		/// <summary>
		/// A release is a down-to-up edge taken before pause blanking, so it still fires for
		/// buttons let go during a pause.
		/// </summary>
		public override bool GetButtonReleasedIgnorePause(CommonButtons button)
		{
			if (m_inputProvider == null)
			{
				return false;
			}
			return !m_buttonsDownIgnorePause[(int)button] && m_oldButtonsDownIgnorePause[(int)button];
		}
	}
}
