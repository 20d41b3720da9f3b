/*
 * Reduces any number of input devices to four vehicle control values: steering, throttle, brake
 * and hand brake. Transform zeroes everything through Reset and leaves it zero while the level is
 * paused. Otherwise it walks the providers in order, choosing by device type and mapping id which
 * stick, trigger or button feeds each value. Writes go through SetAxisValue, which ignores values
 * inside the 0.2 deadzone. A provider with nothing pressed therefore does not overwrite an earlier
 * one, and the last provider with real input wins.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Engine
{
    /// <summary>
    /// A class that is used to generically extract input from input devices, this one specifically extracts input used for vehicle use
    /// </summary>
    public class VehicleInputTransformer : IInputTransformer
    {
        /// <summary>
        /// Values whose magnitude is at most this are treated as no input by SetAxisValue.
        /// </summary>
        protected const float c_deadzoneValue = 0.2f;
        /// <summary>
        /// Reset clears these two flags at the start of every Transform; nothing else in this class
        /// sets them.
        /// </summary>
        public bool m_resetVehicle;
        public bool m_resetCooldown;
        /// <summary>
        /// Control outputs rebuilt on every Transform; steering is signed, while throttle and brake
        /// come from triggers, buttons or one half of the D-pad axis.
        /// </summary>
        public float m_standardSteering;
        public float m_standardThrottle;
        public float m_standardBrake;
        public float m_standardHandBrake;

        /// <summary>
        /// Reset this transformer for reuse
        /// </summary>
        public void Reset()
        {
            // Everything goes back to zero or false, so each Transform builds its values from
            // scratch.
            m_standardSteering = 0f;
            m_standardThrottle = 0f;
            m_standardBrake = 0f;
            m_standardHandBrake = 0f;
            m_resetVehicle = false;
            m_resetCooldown = false;
        }

        /// <summary>
        /// Extracts the input from the input providers and transforms it into a generic state
        /// </summary>
        /// <param name="list">A list of input providers that will be used to extract input from</param>
        public void Transform(List<InputProvider> list, int mappingId)
        {
            // Reset runs before the pause check, so while paused every output stays at zero or
            // false.
            Reset();

            if (!GameStateLevel.Instance().IsGamePaused)
            {
                // Providers are visited in list order, and later ones with input outside the
                // deadzone overwrite earlier ones.
                for (int i = 0, count = list.Count; i < count; ++i)
                {
                    InputProvider provider = list[i];

                    // Null or disconnected providers contribute nothing.
                    if (provider == null || !provider.IsConnected())
                    {
                        continue;
                    }
                    // Each device type has its own case; a type with no case here is skipped.
                    switch (provider.GetDeviceType())
                    {
                        case GameInputModule.eDeviceType.UnityPad:
                            {
                                // The cast relies on the reported device type matching the class;
                                // a mismatch would yield null.
                                UnityPad gamepad = provider as UnityPad;

                                float steering = 0f;
                                float throttle = 0f;
                                float brake = 0f;

                                // mappingId picks the control scheme; any id other than 0 to 3
                                // leaves all three locals at zero, so this provider changes
                                // nothing.
                                switch (mappingId)
                                {
                                    case 0:
                                        steering = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X);
                                        throttle = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER);
                                        brake = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER);
                                        break;
                                    // Controls reversed
                                    case 1:
                                        steering = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_STICK_X);
                                        // Face buttons give all-or-nothing throttle and brake: 1
                                        // when held, 0 otherwise.
                                        throttle = gamepad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_A) ? 1f : 0f;
                                        brake = gamepad.GetButtonHeld(UnityPad.KnownButtons.BUTTON_B) ? 1f : 0f;
                                        break;
                                    // Split Sticks
                                    case 2:
                                        // Same triggers as mapping 0, but steering moves to the
                                        // right stick.
                                        steering = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X);
                                        throttle = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER);
                                        brake = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_LEFT_TRIGGER);
                                        break;
                                    // Car Simulator
                                    case 3:
                                        steering = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_RIGHT_STICK_X);
                                        // The D-pad Y axis is split in two: positive values drive
                                        // throttle, and negative values, negated, drive brake. For
                                        // example, -0.8 gives throttle 0 and brake 0.8; at 0 both
                                        // are 0.
                                        throttle = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) >= 0f ? gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) : 0f;
                                        brake = gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) <= 0f ? -gamepad.GetAxisValue(UnityPad.KnownAxes.AXIS_DPAD_Y) : 0f;
                                        break;
                                }

                                // Each value is written only if it clears the deadzone. The hand
                                // brake call passes 0, which never does, so the hand brake keeps
                                // the zero set by Reset.
                                SetAxisValue(steering, ref m_standardSteering);
                                SetAxisValue(throttle, ref m_standardThrottle);
                                SetAxisValue(brake, ref m_standardBrake);
                                SetAxisValue(0f, ref m_standardHandBrake);
                            }
                            break;
                        case GameInputModule.eDeviceType.XInputPad:
                            {
                                // XInput pads use the same four mappings, read through the
                                // XInputPad enums.
                                XInputPad xgamepad = provider as XInputPad;

                                float steering = 0f;
                                float throttle = 0f;
                                float brake = 0f;

                                switch (mappingId)
                                {
                                    case 0:
                                        steering = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X);
                                        throttle = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER);
                                        brake = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER);
                                        break;
                                    // Controls reversed
                                    case 1:
                                        steering = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_STICK_X);
                                        throttle = xgamepad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_A) ? 1f : 0f;
                                        brake = xgamepad.GetButtonHeld(XInputPad.KnownButtons.BUTTON_B) ? 1f : 0f;
                                        break;
                                    // Split Sticks
                                    case 2:
                                        steering = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X);
                                        throttle = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER);
                                        brake = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_LEFT_TRIGGER);
                                        break;
                                    // Car Simulator
                                    case 3:
                                        steering = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_RIGHT_STICK_X);
                                        throttle = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) >= 0f ? xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) : 0f;
                                        brake = xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) <= 0f ? -xgamepad.GetAxisValue(XInputPad.KnownAxes.AXIS_DPAD_Y) : 0f;
                                        break;
                                }

                                SetAxisValue(steering, ref m_standardSteering);
                                SetAxisValue(throttle, ref m_standardThrottle);
                                SetAxisValue(brake, ref m_standardBrake);
                                SetAxisValue(0f, ref m_standardHandBrake);
                            }
                            break;
                        case GameInputModule.eDeviceType.SteamPad:
                            {
                                // Steam controllers follow the same mappings, except that mapping
                                // 3 reads the D-pad as buttons.
                                var steamController = provider as SteamController;

                                float steering = 0f;
                                float throttle = 0f;
                                float brake = 0f;

                                switch (mappingId)
                                {
                                    case 0:
                                        steering = steamController.GetAxisValue(SteamController.AxisType.LeftStickX);
                                        throttle = steamController.GetAxisValue(SteamController.AxisType.RightTrigger);
                                        brake = steamController.GetAxisValue(SteamController.AxisType.LeftTrigger);
                                        break;
                                    // Controls reversed
                                    case 1:
                                        steering = steamController.GetAxisValue(SteamController.AxisType.LeftStickX);
                                        throttle = steamController.GetButtonHeld(SteamController.ButtonType.ButtonA) ? 1f : 0f;
                                        brake = steamController.GetButtonHeld(SteamController.ButtonType.ButtonB) ? 1f : 0f;
                                        break;
                                    // Split Sticks
                                    case 2:
                                        steering = steamController.GetAxisValue(SteamController.AxisType.RightStickX);
                                        throttle = steamController.GetAxisValue(SteamController.AxisType.RightTrigger);
                                        brake = steamController.GetAxisValue(SteamController.AxisType.LeftTrigger);
                                        break;
                                    // Car Simulator
                                    case 3:
                                        steering = steamController.GetAxisValue(SteamController.AxisType.RightStickX);
                                        // D-pad up and down are digital here, so throttle and
                                        // brake are each either 0 or 1.
                                        throttle = steamController.GetButtonHeld(SteamController.ButtonType.DpadUp) ? 1f : 0f;
                                        brake = steamController.GetButtonHeld(SteamController.ButtonType.DpadDown) ? 1f : 0f;
                                        break;
                                }

                                SetAxisValue(steering, ref m_standardSteering);
                                SetAxisValue(throttle, ref m_standardThrottle);
                                SetAxisValue(brake, ref m_standardBrake);
                                SetAxisValue(0f, ref m_standardHandBrake);
                            }
                            break;
                        case GameInputModule.eDeviceType.Keyboard:
                            {
                                // Keyboards ignore mappingId and use fixed actions.
                                var keyboard = provider as KeyboardWin;

                                // If both steering actions are held, left wins, because right is
                                // only checked in the else branch.
                                if (keyboard.GetButtonHeld(KeyboardWin.KnownActions.GameLeftStickLeft))
                                {
                                    SetAxisValue(-1.0f, ref m_standardSteering);
                                }
                                else if (keyboard.GetButtonHeld(KeyboardWin.KnownActions.GameLeftStickRight))
                                {
                                    SetAxisValue(1.0f, ref m_standardSteering);
                                }

                                // Throttle and brake are checked independently, so both can be 1
                                // at once.
                                if (keyboard.GetButtonHeld(KeyboardWin.KnownActions.GameRT))
                                {
                                    SetAxisValue(1.0f, ref m_standardThrottle);
                                }
                                if (keyboard.GetButtonHeld(KeyboardWin.KnownActions.GameLT))
                                {
                                    SetAxisValue(1.0f, ref m_standardBrake);
                                }
                                SetAxisValue(0f, ref m_standardHandBrake);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value of an axis, helper method to filter out unusable values
        /// </summary>
        /// <param name="value">The value to assign</param>
        /// <param name="field">The reference to the field where the axis value to be stored</param>
        public void SetAxisValue(float value, ref float field)
        {
            // The comparisons are strict: exactly 0.2 or -0.2 is ignored, while 0.21 or -0.5 is
            // stored. An ignored value leaves the field as it was rather than zeroing it.
            if (value > c_deadzoneValue || value < -c_deadzoneValue)
            {
                field = value;
            }
        }
    }
}
