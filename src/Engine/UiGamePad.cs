/*
 * Turns raw pad input into device-independent button and axis flags for menu and UI navigation,
 * and adds a key-repeat layer on top. Transform runs the inherited transform first. For half a
 * second of unscaled time after the pause overlay was last seen, it then clears all button flags.
 * Next it updates per-button repeat state from the current and previous held flags, and finally
 * clears the consumed flag. The three Extract overrides, one per device kind, fill the shared axis
 * array and OR buttons into the held flags, turning stick and D-pad axes into directional buttons.
 * The underscore-prefixed getters read that state and return false or zero while input is
 * consumed.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Represents the Ui game-pad; can be any device that inherits InputProvider
    /// </summary>
    public class UiGamePad : CommonGamePad
    {
        /// <summary>
        /// Base delay in seconds before a held button first repeats; later repeats use this value
        /// divided by the repeat count.
        /// </summary>
        private const float m_repeatDelay = 0.5f;
        /// <summary>
        /// Lower bound on the shrinking repeat delay, so a long hold repeats no faster than once
        /// per 0.1 seconds of unscaled time.
        /// </summary>
        private const float m_repeatDelayClamp = 0.1f;
        // These are for Ui, Menu, and Cluttered Area navigation
        protected float[] m_repeatTimer = new float[(int)CommonButtons.NumberOfButtons];
        /// <summary>
        /// Number of pulses fired in the current hold: 1 on the initial press, rising by one per
        /// repeat, and 0 once released. It is the divisor for the current delay.
        /// </summary>
        protected int[] m_repeatCount = new int[(int)CommonButtons.NumberOfButtons];
        /// <summary>
        /// True only on updates where a press or repeat fires, which is what
        /// _GetButtonPressedRepeat reports; all three arrays are indexed by CommonButtons values.
        /// </summary>
        protected bool[] m_repeatButtonsDown = new bool[(int)CommonButtons.NumberOfButtons];

        /// <summary>
        /// Seconds of unscaled time that button input stays suppressed after the overlay was last
        /// reported active.
        /// </summary>
        private float m_overlayDelayTimerThreshold = 0.5f;
        /// <summary>
        /// Time since the overlay was last seen; it starts at the threshold, so input is not
        /// suppressed on the first update.
        /// </summary>
        private float m_overlayDelayTimerCounter = 0.5f;

        /// <summary>
        /// Set through Consume and cleared at the end of every Transform, so a consume lasts until
        /// the next update.
        /// </summary>
        private bool m_consumed;
        /// <summary>
        /// Indicates if this player has "consumed" their input this update,
        /// and return false by default to all get... methods
        /// </summary>
        public bool Consume
        {
            get { return m_consumed; }
            set { m_consumed = value; }
        }

        /// <summary>
        /// Resets the player for reuse, does not disconnect them though, useful for e.g. player in menus when a player disconnects
        /// But another player can still use that player number
        /// </summary>
        public override void Reset()
        {
            // Base state is reset first, then the repeat arrays and the shared axis array are
            // zeroed. The consumed flag and the overlay counter are left as they are.
            base.Reset();
            for (int i = 0; i < (int)CommonButtons.NumberOfButtons; ++i)
            {
                m_repeatTimer[i] = 0f;
                m_repeatCount[i] = 0;
                m_repeatButtonsDown[i] = false;
            }
            // Axis values are cleared too, so a reused pad reports zero until the next extraction.
            for (int i = 0; i < (int)CommonAxes.NumberOfAxes; ++i)
            {
                m_axisValues[i] = 0f;
            }
        }

        /// <summary>
        /// Extract the input from the input providers given, extracting the device specific input data and converting it into
        /// agnostic input data, making it easier to use when needed
        /// </summary>
        /// <param name="list">Contains all of the gamepad devices in this player's control</param>
        public override void Transform(List<InputProvider> list, int mappingId)
        {
            // The inherited transform runs first; the suppression and repeat logic below act on
            // the held flags it leaves.
            base.Transform(list, mappingId);

            // While the overlay is up, the counter is forced to zero every update, so the
            // suppression window keeps restarting and only starts running out once the overlay
            // closes.
            if (GameManager.Instance().GetGameModule<PauseOnFocus>().IsOverlayActive)
            {
                m_overlayDelayTimerCounter = 0f;
            }
            // Unscaled time keeps the window running even when the game's time scale is zero.
            m_overlayDelayTimerCounter += Time.unscaledDeltaTime;

            // For example, with 0.016s frames the counter reads 0.016 on the last overlay frame
            // and needs about 31 more frames to reach 0.5. Until then every current and previous
            // held flag is cleared, so nothing registers as pressed, held or released. Axis values
            // are not touched.
            if (m_overlayDelayTimerCounter < m_overlayDelayTimerThreshold)
            {
                for (int i = 0; i < (int)CommonButtons.NumberOfButtons; ++i)
                {
                    if (m_buttonsDown[i])
                    {
                        m_buttonsDown[i] = false;
                    }
                    if (m_oldButtonsDown[i])
                    {
                        m_oldButtonsDown[i] = false;
                    }
                }
            }

            // Repeat button press mechanism
            float deltaTime = Time.unscaledDeltaTime;
            // Each button is in one of three states: just pressed this update, still held from
            // before, or up.
            for (int i = 0; i < (int)CommonButtons.NumberOfButtons; ++i)
            {
                // Rising edge: the press fires at once and the count starts at 1, so the first
                // repeat waits the full base delay.
                if (m_buttonsDown[i] && !m_oldButtonsDown[i])
                {
                    m_repeatTimer[i] = 0f;
                    m_repeatCount[i] = 1;
                    m_repeatButtonsDown[i] = true;
                }
                // Button has been held for some time, do the repeat
                else if (m_buttonsDown[i])
                {
                    m_repeatTimer[i] += deltaTime;
                    // The delay shrinks with each repeat. Count 1 gives 0.5s, 2 gives 0.25s, 3
                    // about 0.167s, 4 0.125s and 5 0.1s; from 6 on, 0.083s or less is clamped to
                    // 0.1s.
                    float hackedRepeatDelay = (float)m_repeatDelay / (float)m_repeatCount[i];
                    if (hackedRepeatDelay < m_repeatDelayClamp)
                    {
                        hackedRepeatDelay = m_repeatDelayClamp;
                    }
                    // When the delay is reached, the repeat fires for this update only. Resetting
                    // the timer to zero drops any overshoot, so frame time beyond the delay does
                    // not carry into the next interval.
                    if (m_repeatTimer[i] >= hackedRepeatDelay)
                    {
                        m_repeatButtonsDown[i] = true;
                        m_repeatTimer[i] = 0f;
                        m_repeatCount[i]++;
                    }
                    // Button is being held, but no need to do repeat action
                    else
                    {
                        // Clears the pulse set on the press or on the previous repeat, so the flag
                        // is true for one update at a time.
                        m_repeatButtonsDown[i] = false;
                    }
                }
                // Button isn't being held, just reset everything
                else
                {
                    // Released or suppressed buttons reset completely, so the next press starts
                    // again from the full base delay.
                    m_repeatTimer[i] = 0f;
                    m_repeatCount[i] = 0;
                    m_repeatButtonsDown[i] = false;
                }
            }

            // Clearing this last ends a Consume set during the previous update, and the getters
            // work normally until something consumes again.
            m_consumed = false;
        }

        protected override void ExtractUnityPad(InputProvider provider, int mappingId)
        {
            // The provider is cast without a check, so this must be given a UnityPad; any other
            // type makes the cast yield null.
            UnityPad unityGamePad = provider as UnityPad;

            // Axis values go through the inherited SetAxisValue into the shared axis array, and
            // the directional checks further down read them back.
            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[(int)CommonAxes.LEFT_STICK_X]);
            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[(int)CommonAxes.LEFT_STICK_Y]);

            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[(int)CommonAxes.RIGHT_STICK_X]);
            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[(int)CommonAxes.RIGHT_STICK_Y]);

            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_X), ref m_axisValues[(int)CommonAxes.DPAD_X]);
            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y), ref m_axisValues[(int)CommonAxes.DPAD_Y]);

            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER), ref m_axisValues[(int)CommonAxes.TRIGGER_LEFT]);
            SetAxisValue(unityGamePad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER), ref m_axisValues[(int)CommonAxes.TRIGGER_RIGHT]);

            // Buttons are OR-ed in rather than assigned, so a flag already true from another
            // source this update stays true.
            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_A);
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_B);
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_X);
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_Y);

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_BUMPER);
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER);
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_BACK_BUTTON);
            m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_START_BUTTON);

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_LEFT_STICK);
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= unityGamePad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_RIGHT_STICK);

            // Only the dominant direction of each 2D input produces a button. If |x| > |y| the
            // horizontal pair is tested, otherwise the vertical pair, and ties go to vertical. For
            // example, X = 0.6 and Y = -0.7 takes the vertical branch and sets DOWN, while LEFT is
            // left as it was.
            float absX = Mathf.Abs(m_axisValues[(int)CommonAxes.DPAD_X]);
            float absY = Mathf.Abs(m_axisValues[(int)CommonAxes.DPAD_Y]);
            if (absX > absY)
            {
                // Negative directions compare against a fixed -0.2, and positive ones against the
                // inherited c_deadzoneValue.
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= m_axisValues[(int)CommonAxes.DPAD_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= m_axisValues[(int)CommonAxes.DPAD_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= m_axisValues[(int)CommonAxes.DPAD_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= m_axisValues[(int)CommonAxes.DPAD_Y] < -0.2f;
            }

            // The left stick is mapped the same way, giving stick-direction buttons that the
            // _GetPressed helpers combine with the D-pad.
            absX = Mathf.Abs(m_axisValues[(int)CommonAxes.LEFT_STICK_X]);
            absY = Mathf.Abs(m_axisValues[(int)CommonAxes.LEFT_STICK_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.LEFT_STICK_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.LEFT_STICK_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.LEFT_STICK_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.LEFT_STICK_Y] < -0.2f;
            }

            // The right stick gets its own direction buttons, which none of the _GetPressed
            // helpers here read.
            absX = Mathf.Abs(m_axisValues[(int)CommonAxes.RIGHT_STICK_X]);
            absY = Mathf.Abs(m_axisValues[(int)CommonAxes.RIGHT_STICK_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_Y] < -0.2f;
            }

            // Triggers become held buttons once their axis exceeds c_deadzoneValue.
            m_buttonsDown[(int)CommonButtons.BUTTON_TRIGGER_LEFT] |= m_axisValues[(int)CommonAxes.TRIGGER_LEFT] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_TRIGGER_RIGHT] |= m_axisValues[(int)CommonAxes.TRIGGER_RIGHT] > c_deadzoneValue;
        }

        /// <summary>
        /// Same mapping as ExtractUnityPad, read through the XInputPad enums; the provider must be
        /// an XInputPad for the cast to succeed.
        /// </summary>
        protected override void ExtractXInputPad(InputProvider provider, int mappingId)
        {
            XInputPad unityGamePad = provider as XInputPad;

            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X), ref m_axisValues[(int)CommonAxes.LEFT_STICK_X]);
            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_Y), ref m_axisValues[(int)CommonAxes.LEFT_STICK_Y]);

            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X), ref m_axisValues[(int)CommonAxes.RIGHT_STICK_X]);
            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_Y), ref m_axisValues[(int)CommonAxes.RIGHT_STICK_Y]);

            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_X), ref m_axisValues[(int)CommonAxes.DPAD_X]);
            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y), ref m_axisValues[(int)CommonAxes.DPAD_Y]);

            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER), ref m_axisValues[(int)CommonAxes.TRIGGER_LEFT]);
            SetAxisValue(unityGamePad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER), ref m_axisValues[(int)CommonAxes.TRIGGER_RIGHT]);

            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_A);
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_B);
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_X);
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_Y);

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_BUMPER);
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER);
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_BACK_BUTTON);
            m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_START_BUTTON);

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_LEFT_STICK);
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= unityGamePad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_RIGHT_STICK);

            // Same dominant-axis rule: the D-pad arrives as axes and is split into four buttons,
            // so only one direction of a diagonal is set.
            float absX = Mathf.Abs(m_axisValues[(int)CommonAxes.DPAD_X]);
            float absY = Mathf.Abs(m_axisValues[(int)CommonAxes.DPAD_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= m_axisValues[(int)CommonAxes.DPAD_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= m_axisValues[(int)CommonAxes.DPAD_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= m_axisValues[(int)CommonAxes.DPAD_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= m_axisValues[(int)CommonAxes.DPAD_Y] < -0.2f;
            }

            absX = Mathf.Abs(m_axisValues[(int)CommonAxes.LEFT_STICK_X]);
            absY = Mathf.Abs(m_axisValues[(int)CommonAxes.LEFT_STICK_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.LEFT_STICK_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.LEFT_STICK_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.LEFT_STICK_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.LEFT_STICK_Y] < -0.2f;
            }

            absX = Mathf.Abs(m_axisValues[(int)CommonAxes.RIGHT_STICK_X]);
            absY = Mathf.Abs(m_axisValues[(int)CommonAxes.RIGHT_STICK_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_Y] < -0.2f;
            }

            m_buttonsDown[(int)CommonButtons.BUTTON_TRIGGER_LEFT] |= m_axisValues[(int)CommonAxes.TRIGGER_LEFT] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_TRIGGER_RIGHT] |= m_axisValues[(int)CommonAxes.TRIGGER_RIGHT] > c_deadzoneValue;
        }

        /// <summary>
        /// Same idea for a SteamController, but no DPAD_X or DPAD_Y axis value is written here.
        /// </summary>
        protected override void ExtractSteamPad(InputProvider provider, int mappingId)
        {
            SteamController steamController = provider as SteamController;

            SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickX), ref m_axisValues[(int)CommonAxes.LEFT_STICK_X]);
            SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftStickY), ref m_axisValues[(int)CommonAxes.LEFT_STICK_Y]);

            SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickX), ref m_axisValues[(int)CommonAxes.RIGHT_STICK_X]);
            SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightStickY), ref m_axisValues[(int)CommonAxes.RIGHT_STICK_Y]);

            SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.LeftTrigger), ref m_axisValues[(int)CommonAxes.TRIGGER_LEFT]);
            SetAxisValue(steamController.GetAxisValue(SteamController.AxisType.RightTrigger), ref m_axisValues[(int)CommonAxes.TRIGGER_RIGHT]);

            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonA);
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonB);
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonX);
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonY);

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftBumper);
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightBumper);
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonBack);
            m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonStart);

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonLeftStickPress);
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= steamController.GetButtonHeld(SteamController.ButtonType.ButtonRightStickPress);

            // D-pad buttons come straight from the controller, so unlike the other two devices
            // both directions of a diagonal can be held at once.
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadLeft);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadRight);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadUp);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= steamController.GetButtonHeld(SteamController.ButtonType.DpadDown);

            // The sticks still use the dominant-axis rule and the same thresholds.
            float absX = Mathf.Abs(m_axisValues[(int)CommonAxes.LEFT_STICK_X]);
            float absY = Mathf.Abs(m_axisValues[(int)CommonAxes.LEFT_STICK_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.LEFT_STICK_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.LEFT_STICK_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.LEFT_STICK_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.LEFT_STICK_Y] < -0.2f;
            }

            absX = Mathf.Abs(m_axisValues[(int)CommonAxes.RIGHT_STICK_X]);
            absY = Mathf.Abs(m_axisValues[(int)CommonAxes.RIGHT_STICK_Y]);
            if (absX > absY)
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_X] < -0.2f;
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_X] > c_deadzoneValue;
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_Y] > c_deadzoneValue;
                m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.RIGHT_STICK_Y] < -0.2f;
            }

            m_buttonsDown[(int)CommonButtons.BUTTON_TRIGGER_LEFT] |= m_axisValues[(int)CommonAxes.TRIGGER_LEFT] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_TRIGGER_RIGHT] |= m_axisValues[(int)CommonAxes.TRIGGER_RIGHT] > c_deadzoneValue;
        }

        /// <summary>
        /// Reports the one-update pulse from the repeat logic: true on the initial press and on
        /// each repeat while held. Unlike the other getters, it also returns false when there is no
        /// inherited input provider.
        /// </summary>
        public bool _GetButtonPressedRepeat(CommonButtons button)
        {
            if (m_consumed)
            {
                return false;
            }
            if (m_inputProvider == null)
            {
                return false;
            }
            var buttonValue = (int)button;
            bool pressed = m_repeatButtonsDown[buttonValue];
            return pressed;
        }
        /// <summary>
        /// Returns zero while consumed; otherwise returns the inherited axis value.
        /// </summary>
        public float _GetAxisValue(CommonAxes axis)
        {
            if (m_consumed)
            {
                return 0f;
            }
            var axisValue = GetAxisValue(axis);
            return axisValue;
        }
        /// <summary>
        /// False while consumed; otherwise defers to the inherited GetButtonPressed.
        /// </summary>
        public bool _GetButtonPressed(CommonButtons button)
        {
            if (m_consumed)
            {
                return false;
            }
            var pressed = GetButtonPressed(button);
            return pressed;
        }
        /// <summary>
        /// Reads the held flag directly, so it also reports false during the overlay suppression
        /// window.
        /// </summary>
        public bool _GetButtonHeld(CommonButtons button)
        {
            if (m_consumed)
            {
                return false;
            }
            var pressed = m_buttonsDown[(int)button];
            return pressed;
        }
        /// <summary>
        /// True on the update a button goes from held to not held. Suppression clears both current
        /// and previous flags, so no release is reported during that window.
        /// </summary>
        public bool _GetButtonReleased(CommonButtons button)
        {
            if (m_consumed)
            {
                return false;
            }
            var pressed = !m_buttonsDown[(int)button] && m_oldButtonsDown[(int)button];
            return pressed;
        }
        /// <summary>
        /// Each navigation helper merges the repeat pulses of a D-pad direction and the matching
        /// left-stick direction. Either input steps a menu, and holding both still gives a single
        /// boolean per update.
        /// </summary>
        public bool _GetPressedUp()
        {
            return _GetButtonPressedRepeat(CommonButtons.BUTTON_DPAD_UP) || _GetButtonPressedRepeat(CommonButtons.BUTTON_LEFT_STICK_UP);
        }
        public bool _GetPressedDown()
        {
            return _GetButtonPressedRepeat(CommonButtons.BUTTON_DPAD_DOWN) || _GetButtonPressedRepeat(CommonButtons.BUTTON_LEFT_STICK_DOWN);
        }
        public bool _GetPressedLeft()
        {
            return _GetButtonPressedRepeat(CommonButtons.BUTTON_DPAD_LEFT) || _GetButtonPressedRepeat(CommonButtons.BUTTON_LEFT_STICK_LEFT);
        }
        public bool _GetPressedRight()
        {
            return _GetButtonPressedRepeat(CommonButtons.BUTTON_DPAD_RIGHT) || _GetButtonPressedRepeat(CommonButtons.BUTTON_LEFT_STICK_RIGHT);
        }
    }
}
