/*
 * Turns the raw state of a Unity pad, an XInput pad, a Steam controller or a Windows keyboard into
 * the shared button and axis arrays of CommonGamePad, using one of several layouts picked by
 * mappingId. Transform runs the base transform and copies the result into the ignore-pause arrays.
 * Only after that does it blank the live arrays while the game is paused, the UI is consuming
 * input or the focus overlay is active. Buttons still held when play resumes stay forced up until
 * released. The IgnorePause getters read the copies, so they keep reporting input in all of those
 * states.
 */
using System.Collections.Generic;
using Engine.UI;

namespace Engine
{
	/// <summary>
	/// Gameplay pad that adds pause handling and fixed remappings on top of CommonGamePad. Every
	/// array index in this class is an enum value cast to int, so it must stay below the matching
	/// BUTTON_MAX or AXIS_MAX member.
	/// </summary>
	public class GameplayGamePad : CommonGamePad
	{
		/// <summary>
		/// One flag per button, set for each button that was down on the last paused frame. While a
		/// flag is set, that button is forced up after play resumes. The flag clears only on the
		/// first unpaused frame where the button reads up.
		/// </summary>
		protected bool[] m_pausedButtonsDown = new bool[(int)CommonButtons.BUTTON_MAX];

		/// <summary>
		/// Copy of m_buttonsDown taken right after base.Transform, before any pause blanking or
		/// resume suppression, so it shows the live buttons in every state.
		/// </summary>
		protected bool[] m_buttonsDownIgnorePause = new bool[(int)CommonButtons.BUTTON_MAX];

		/// <summary>
		/// Copy of m_oldButtonsDown taken at the same point. Paired with m_buttonsDownIgnorePause,
		/// it gives the edge tests used by the pressed and released getters.
		/// </summary>
		protected bool[] m_oldButtonsDownIgnorePause = new bool[(int)CommonButtons.BUTTON_MAX];

		/// <summary>
		/// Copy of m_axisValues taken after base.Transform and before the paused branch zeroes the
		/// live axes.
		/// </summary>
		protected float[] m_axisValuesIgnorePause = new float[(int)CommonAxes.AXIS_MAX];

		/// <summary>
		/// Clears the resume suppression on top of the base reset, so no button stays blocked
		/// afterwards. The ignore-pause copies are left as they are until the next Transform
		/// overwrites them.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			for (int i = 0; i < (int)CommonButtons.BUTTON_MAX; i++)
			{
				m_pausedButtonsDown[i] = false;
			}
		}

		/// <summary>
		/// Runs the base transform, copies its output, then applies the pause rules to the live
		/// arrays. The copy must come first: both branches below overwrite m_buttonsDown, and the
		/// paused branch also zeroes m_axisValues and clears m_oldButtonsDown. mappingId goes to
		/// the base unchanged.
		/// </summary>
		public override void Transform(List<InputProvider> list, int mappingId)
		{
			base.Transform(list, mappingId);
			int i;
			for (i = 0; i < (int)CommonButtons.BUTTON_MAX; i++)
			{
				m_oldButtonsDownIgnorePause[i] = m_oldButtonsDown[i];
				m_buttonsDownIgnorePause[i] = m_buttonsDown[i];
			}
			for (i = 0; i < (int)CommonAxes.AXIS_MAX; i++)
			{
				m_axisValuesIgnorePause[i] = m_axisValues[i];
			}
			// Any of three conditions counts as paused: the level pause flag, the UI module taking
			// input, or the PauseOnFocus overlay. The checks run left to right and stop at the
			// first true one, so the module lookup only runs when the level is not paused and the
			// UI is not consuming input.
			if (GameStateLevel.Instance().IsGamePaused || EngineUiModule.Instance().IsConsumingInput() || GameManager.Instance().GetGameModule<PauseOnFocus>().IsOverlayActive)
			{
				for (i = 0; i < (int)CommonButtons.BUTTON_MAX; i++)
				{
					// Records what is held on this paused frame and overwrites the previous
					// frame's record. Only buttons still down on the final paused frame are
					// suppressed after resuming, and a button pressed and released entirely during
					// the pause ends up with no flag.
					m_pausedButtonsDown[i] = m_buttonsDown[i];
					// Clearing both the previous and the current state means gameplay sees neither
					// a hold nor a press or release edge while paused.
					m_oldButtonsDown[i] = false;
					m_buttonsDown[i] = false;
				}
				for (i = 0; i < (int)CommonAxes.AXIS_MAX; i++)
				{
					// Axes drop to 0 so no stick or trigger keeps driving gameplay while paused.
					// The ignore-pause copy still holds the real values.
					m_axisValues[i] = 0f;
				}
			}
			else
			{
				for (i = 0; i < (int)CommonButtons.BUTTON_MAX; i++)
				{
					// Buttons that were not down on the last paused frame pass through untouched.
					if (!m_pausedButtonsDown[i])
					{
						continue;
					}
					// Example: A is held while a menu closes. The last paused frame sets the flag
					// for A, and on each later frame where A still reads down it is forced to
					// false here, so gameplay sees no new press. The first frame A reads up takes
					// the else branch and clears the flag. The next real press of A then goes
					// through normally.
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

		/// <summary>
		/// Fills m_axisValues and ORs into m_buttonsDown from a Unity pad. mappingId values 1, 2
		/// and 3 select remapped layouts; any other id takes the plain layout. The as cast gives
		/// null for any type other than UnityPad, so the first read would throw. Every button write
		/// uses |=, so this method can set a button but never clear one.
		/// </summary>
		protected override void ExtractUnityPad(InputProvider provider, int mappingId)
		{
			// Always true. The mapping 3 bumper branches OR it in to set a bumper once their D-pad
			// test passes.
			bool held = true;
			UnityPad unityPad = provider as UnityPad;
			// Mappings 2 and 3 swap the sticks, so the right stick drives the AXIS_LEFT_STICK axes
			// and the left stick drives the AXIS_RIGHT_STICK axes. The stick direction buttons
			// below are derived from these slots, so they follow the swap.
			if (mappingId == 2 || mappingId == 3)
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y]);
			}
			else
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y]);
			}
			// In mappings 2 and 3 the face buttons stand in for the D-pad on AXIS_DPAD_X and
			// AXIS_DPAD_Y. When both buttons of a pair are held, B wins over X and Y wins over A.
			// For example, B and X held together give +1, not 0.
			if (mappingId == 2 || mappingId == 3)
			{
				// Both start at 0, so with no face button held the D-pad axes are written as 0
				// rather than skipped.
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
				SetAxisValue(dpadX, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				SetAxisValue(dpadY, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			else
			{
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			// Mapping 1 turns the A and B buttons into digital triggers: B sets AXIS_LEFT_TRIGGER
			// and A sets AXIS_RIGHT_TRIGGER, each either 0 or 1.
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
				SetAxisValue(leftTrigger, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(rightTrigger, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			else if (mappingId == 3)
			{
				// Mapping 3 splits the raw D-pad Y axis across the two triggers. A positive value
				// goes to the right trigger unchanged, and a negative value is negated into the
				// left trigger. Example: D-pad Y of -1 gives left 1 and right 0, and 0 gives 0 for
				// both. The test is against 0, not c_deadzoneValue.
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
				SetAxisValue(leftTrigger, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(rightTrigger, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			else
			{
				// Mappings 0 and 2 pass the physical triggers straight through.
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			if (mappingId == 2)
			{
				// Mapping 2 reads the raw D-pad axes, not m_axisValues, because the D-pad slots
				// now hold face-button values. Down gives A, up gives Y, left gives X and right
				// gives B, each only past c_deadzoneValue.
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) < -c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) < -c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue;
			}
			else if (mappingId == 1 || mappingId == 3)
			{
				// Mappings 1 and 3 take A and Y from the raw right and left triggers past the
				// deadzone, and B and X from the right and left bumpers. In mapping 1 the physical
				// A and B already fed the trigger axes above, so they reach gameplay only through
				// the trigger axes and trigger buttons.
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_BUMPER);
			}
			else
			{
				// Plain layout: each face button maps to itself.
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_A);
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_B);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_X);
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_Y);
			}
			if (mappingId == 1)
			{
				// Mapping 1 moves the physical X and Y buttons onto the left and right bumpers,
				// completing the swap of face and shoulder roles.
				m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_X);
				m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_Y);
			}
			else if (mappingId == 3)
			{
				// Mapping 3 turns the raw D-pad X axis into the bumpers past the deadzone: left
				// sets the left bumper, right sets the right bumper. Together with the trigger
				// split above, the whole physical D-pad becomes shoulder input in this mapping.
				if (unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) < -c_deadzoneValue)
				{
					m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= held;
				}
				else if (unityPad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue)
				{
					m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= held;
				}
			}
			else
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_BUMPER);
				m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER);
			}
			// Back, start and both stick clicks are read the same way in every mapping.
			m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_BACK_BUTTON);
			m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_START_BUTTON);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_STICK);
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= unityPad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_STICK);
			// Buttons BUTTON_DPAD_LEFT to BUTTON_RIGHT_TRIGGER are derived from the axis values
			// already written above. They therefore reflect the mapping-specific axes, not the raw
			// sticks or D-pad, and must stay after the axis assignments.
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] < -c_deadzoneValue;
			// In mapping 1 these follow the physical A and B buttons, and in mapping 3 the
			// physical D-pad up and down, since that is what the trigger axes hold.
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] > c_deadzoneValue;
		}

		/// <summary>
		/// Same layouts as ExtractUnityPad, read from an XInputPad. The two methods match branch
		/// for branch, so a mapping change applies to both. provider must be an XInputPad, or the
		/// as cast yields null and the first read throws.
		/// </summary>
		protected override void ExtractXInputPad(InputProvider provider, int mappingId)
		{
			bool held = true;
			XInputPad xInputPad = provider as XInputPad;
			// Mappings 2 and 3 swap the physical sticks here as well, and the stick direction
			// buttons at the end follow the swapped slots.
			if (mappingId == 2 || mappingId == 3)
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y]);
			}
			else
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y]);
			}
			// Mappings 2 and 3 feed the D-pad axes from the face buttons. B beats X and Y beats A
			// when both buttons of a pair are held.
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
				SetAxisValue(dpadX, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				SetAxisValue(dpadY, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			else
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			// Mapping 1 makes the triggers digital: physical A gives the right trigger 1, physical
			// B gives the left trigger 1.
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
				SetAxisValue(leftTrigger, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(rightTrigger, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			else if (mappingId == 3)
			{
				// Same D-pad Y split as the Unity path. Example: D-pad Y of 1 gives right trigger
				// 1 and left trigger 0.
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
				SetAxisValue(leftTrigger, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(rightTrigger, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			else
			{
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			// Raw D-pad axes, not the remapped slots, drive the face buttons in mapping 2, each
			// past c_deadzoneValue.
			if (mappingId == 2)
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) < -c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) < -c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue;
			}
			else if (mappingId == 1 || mappingId == 3)
			{
				// Triggers past the deadzone and bumpers stand in for A, Y, B and X in mappings 1
				// and 3.
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_BUMPER);
			}
			else
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_A);
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_B);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_X);
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_Y);
			}
			if (mappingId == 1)
			{
				// Physical X and Y become the bumpers in mapping 1.
				m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_X);
				m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_Y);
			}
			else if (mappingId == 3)
			{
				// Physical D-pad left and right become the bumpers in mapping 3. A single axis
				// cannot be past both thresholds, so at most one bumper is set.
				if (xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) < -c_deadzoneValue)
				{
					m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= held;
				}
				else if (xInputPad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X) > c_deadzoneValue)
				{
					m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= held;
				}
			}
			else
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_BUMPER);
				m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER);
			}
			// These four buttons ignore mappingId.
			m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_BACK_BUTTON);
			m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_START_BUTTON);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_STICK);
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= xInputPad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_STICK);
			// Derived from the remapped axis slots written above, so this block must stay after
			// every SetAxisValue call in the method.
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] > c_deadzoneValue;
		}

		/// <summary>
		/// Steam controller version of the same layouts. Its D-pad is read as four buttons, so
		/// every D-pad rule here is digital with no deadzone. Mapping 3 drives the triggers to
		/// exactly 0 or 1 instead of passing a magnitude through. provider must be a
		/// SteamController for the cast to succeed.
		/// </summary>
		protected override void ExtractSteamPad(InputProvider provider, int mappingId)
		{
			bool held = true;
			SteamController steamController = provider as SteamController;
			// Mappings 2 and 3 swap the sticks, as on the other pads.
			if (mappingId == 2 || mappingId == 3)
			{
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickX), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickY), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickX), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickY), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y]);
			}
			else
			{
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickX), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickY), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickX), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickY), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y]);
			}
			if (mappingId == 2 || mappingId == 3)
			{
				// Face buttons feed the D-pad axes in mappings 2 and 3, with B beating X and Y
				// beating A.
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
				SetAxisValue(dpadX, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				SetAxisValue(dpadY, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			else
			{
				// The Steam D-pad writes AXIS_DPAD_X and AXIS_DPAD_Y only while a direction is
				// held. When nothing is held, SetAxisValue is not called and the slot keeps
				// whatever value it had before this call. Left beats right, and down beats up.
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft))
				{
					SetAxisValue(-1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadRight))
				{
					SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
				}
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadDown))
				{
					SetAxisValue(-1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadUp))
				{
					SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
				}
			}
			// Physical A and B become digital triggers in mapping 1.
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
				SetAxisValue(leftTrigger, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(rightTrigger, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			else if (mappingId == 3)
			{
				// Here D-pad up wins over down, the reverse of the D-pad axis rule in the plain
				// layout above. With both held, only the right trigger reads 1.
				float leftTrigger = 0f;
				float rightTrigger = 0f;
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadUp))
				{
					rightTrigger = 1f;
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadDown))
				{
					leftTrigger = 1f;
				}
				SetAxisValue(leftTrigger, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(rightTrigger, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			else
			{
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftTrigger), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
				SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightTrigger), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			// Mapping 2 moves buttons A, B, X and Y onto the D-pad. Down maps to A, right to B,
			// left to X and up to Y.
			if (mappingId == 2)
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadDown);
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadUp);
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadRight);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft);
			}
			else if (mappingId == 1 || mappingId == 3)
			{
				// Mappings 1 and 3 take A and Y from the trigger axes past the deadzone, and B and
				// X from the bumpers.
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= steamController.GetAxisValue(SteamController.AxisType.RightTrigger) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= steamController.GetAxisValue(SteamController.AxisType.LeftTrigger) > c_deadzoneValue;
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightBumper);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftBumper);
			}
			else
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_A] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonA);
				m_buttonsDown[(int)CommonButtons.BUTTON_B] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonB);
				m_buttonsDown[(int)CommonButtons.BUTTON_X] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonX);
				m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonY);
			}
			if (mappingId == 1)
			{
				// Physical X and Y become the bumpers in mapping 1.
				m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonX);
				m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonY);
			}
			else if (mappingId == 3)
			{
				// With both D-pad left and right held, only the left bumper is set.
				if (steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft))
				{
					m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= held;
				}
				else if (steamController.GetButtonHeld(SteamController.ButtonType.DpadRight))
				{
					m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= held;
				}
			}
			else
			{
				m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftBumper);
				m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightBumper);
			}
			// Back, start and the stick presses read the same Steam buttons in every mapping.
			m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonBack);
			m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonStart);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftStickPress);
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightStickPress);
			// In the plain layout a D-pad slot not written this call still feeds these buttons, so
			// BUTTON_DPAD_* follow the value the slot kept.
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] < -c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] > c_deadzoneValue;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] > c_deadzoneValue;
		}

		/// <summary>
		/// Maps a KeyboardWin's named actions onto the pad layout and ignores mappingId, so every
		/// mapping gives the same keyboard layout. The Dpad actions drive the left stick, and the
		/// GameDpad actions drive the D-pad. Each axis is written only while one of its keys is
		/// held.
		/// </summary>
		protected override void ExtractKeyboard(InputProvider provider, int mappingId)
		{
			// Because UNDEFINED is false, the keyboard never sets BUTTON_LEFT_STICK,
			// BUTTON_RIGHT_STICK or BUTTON_RIGHT_STICK_LEFT to BUTTON_RIGHT_STICK_DOWN. Those
			// buttons can only come from another provider.
			bool UNDEFINED = false;
			// provider must be a KeyboardWin, or the as cast yields null and the first read
			// throws.
			KeyboardWin keyboardWin = provider as KeyboardWin;
			// Left beats right and up beats down on both the left stick and the D-pad axes.
			// Holding both keys of a pair writes only the first one's value; for example, DpadLeft
			// and DpadRight together give -1.
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadLeft))
			{
				SetAxisValue(-1f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadRight))
			{
				SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadUp))
			{
				SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadDown))
			{
				SetAxisValue(-1f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadLeft))
			{
				SetAxisValue(-1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadRight))
			{
				SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadUp))
			{
				SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			else if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadDown))
			{
				SetAxisValue(-1f, ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y]);
			}
			// Triggers are only ever set to 1 here. With the key up, no value is written for that
			// slot.
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameRT))
			{
				SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER]);
			}
			if (keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameLT))
			{
				SetAxisValue(1f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER]);
			}
			// Keyboard buttons BUTTON_DPAD_LEFT to BUTTON_LEFT_STICK_DOWN come straight from the
			// keys rather than from the axis thresholds the pads use, so no deadzone applies.
			m_buttonsDown[(int)CommonButtons.BUTTON_A] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonA);
			m_buttonsDown[(int)CommonButtons.BUTTON_B] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonB);
			m_buttonsDown[(int)CommonButtons.BUTTON_X] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonX);
			m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameButtonY);
			m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.Back);
			m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.Start);
			// The LB and RB actions map directly to the bumpers.
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.LB);
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.RB);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= UNDEFINED;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= UNDEFINED;
			// BUTTON_DPAD_* read the same GameDpad actions as the D-pad axes. Both buttons of a
			// pair can be down at once here, even though the axis keeps only one direction.
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadLeft);
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadRight);
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadUp);
			m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.GameDpadDown);
			// The Dpad actions that move the left stick axes also set the left stick direction
			// buttons.
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadLeft);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadRight);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadUp);
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.DpadDown);
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= UNDEFINED;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= UNDEFINED;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= UNDEFINED;
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= UNDEFINED;
			// The trigger buttons read the LT and RT actions, which are separate from the GameLT
			// and GameRT actions that set the trigger axes above.
			m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_TRIGGER] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.LT);
			m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_TRIGGER] |= keyboardWin.GetButtonHeld(KeyboardWin.KnownActions.RT);
		}

		/// <summary>
		/// Returns the axis as it stood after base.Transform, before the pause rules zeroed it, or
		/// 0 when no provider is assigned.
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
		/// True only on a frame where the button is down in the copy and was up in the
		/// previous-state copy. Both copies are taken before pause blanking and resume suppression,
		/// so this still reports presses while paused. Example: down now and up before gives true;
		/// down in both gives false.
		/// </summary>
		public override bool GetButtonPressedIgnorePause(CommonButtons button)
		{
			if (m_inputProvider == null)
			{
				return false;
			}
			return m_buttonsDownIgnorePause[(int)button] && !m_oldButtonsDownIgnorePause[(int)button];
		}

		/// <summary>
		/// Reads the copy taken before pause blanking, so a button held while paused or through a
		/// resume still reads held here. Returns false with no provider.
		/// </summary>
		public override bool GetButtonHeldIgnorePause(CommonButtons button)
		{
			if (m_inputProvider == null)
			{
				return false;
			}
			return m_buttonsDownIgnorePause[(int)button];
		}

		/// <summary>
		/// Mirror of the pressed test: true only when the button was down in the previous-state
		/// copy and is up now. Returns false with no provider.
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
