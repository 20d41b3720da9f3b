/*
 * Merges the state of every connected input device into one shared gamepad layout of buttons and
 * axes, and answers held, pressed and released queries against it. Transform first moves the
 * current button flags into the previous-state array and clears buttons and axes. It then walks
 * the provider list and hands each connected device to a per-type Extract method, which ORs that
 * device's buttons in and writes its axes through a deadzone filter. Button edges come from
 * comparing the current and previous arrays, so Transform has to run once per update before any
 * query for pressed or released results to mean anything.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// Keeps one snapshot of button flags and axis values plus the previous snapshot of button
    /// flags; every getter reads only what the last Transform call stored.
    /// </summary>
    public abstract class CommonGamePad : IInputTransformer
    {
        /// <summary>
        /// Field initializers have already allocated the arrays when this body runs, so Reset has
        /// storage to clear.
        /// </summary>
        public CommonGamePad()
        {
            // Reset is virtual, so an override in a subclass runs here before that subclass's own
            // constructor body and cannot rely on fields set there.
            Reset();
        }

        /// <summary>
        /// Clears both the current and previous button arrays, so the next Transform reports no
        /// released edges for buttons that were down before. It leaves m_inputProvider as it is, so
        /// getters that already saw a device keep answering from the arrays.
        /// </summary>
        public virtual void Reset()
        {
            for (int i = 0; i < (int)CommonButtons.BUTTON_MAX; ++i)
            {
                m_buttonsDown[i] = false;
                m_oldButtonsDown[i] = false;
            }

            for (int i = 0; i < (int)CommonAxes.AXIS_MAX; ++i)
            {
                m_axisValues[i] = 0.0f;
            }
        }

        /// <summary>
        /// List order matters. Buttons are ORed, so a button held on any device counts. An axis
        /// takes the value from the last provider in the list whose reading is outside the
        /// deadzone. An empty list leaves every button and axis cleared.
        /// </summary>
        public virtual void Transform(List<InputProvider> list, int mappingId)
        {
            // Reset values
            ExtractReset();

            // Store values that we may need later.
            int count = list.Count;
            for( int i = 0; i < count; ++i )
            {
                InputProvider provider = list[i];
                // Null and disconnected entries are skipped, so they neither contribute input nor
                // update m_inputProvider.
                if( (provider == null) || !provider.IsConnected() )
                {
                    continue;
                }

                // Device types without a case here are ignored entirely. m_inputProvider ends up
                // as the last handled provider, and the getters only check whether it is null.
                GameInputModule.eDeviceType type = provider.GetDeviceType();
                switch( type )
                {
                    case GameInputModule.eDeviceType.UnityPad:
                        {
                            ExtractUnityPad( provider, mappingId );
                            m_inputProvider = provider;
                        } break;

                    case GameInputModule.eDeviceType.Keyboard:
                        {
                            ExtractKeyboard( provider, mappingId );
                            m_inputProvider = provider;
                        } break;

                    case GameInputModule.eDeviceType.SteamPad:
                        {
                            ExtractSteamPad( provider, mappingId );
                            m_inputProvider = provider;
                        } break;

                    case GameInputModule.eDeviceType.XInputPad:
                        {
                            ExtractXInputPad( provider, mappingId );
                            m_inputProvider = provider;
                        } break;                        
                }
            }
        }

        /// <summary>
        /// The copy has to happen before the clear. Otherwise the previous state would be lost and
        /// pressed or released edges could never be detected. For example, a button down on the
        /// last call and not down on this one gives a released edge.
        /// </summary>
        protected virtual void ExtractReset()
        {
            for( int i = 0; i < (int)CommonButtons.BUTTON_MAX; ++i )
            {
                m_oldButtonsDown[i] = m_buttonsDown[i];
                m_buttonsDown[i] = false;
            }

            for( int i = 0; i < (int)CommonAxes.AXIS_MAX; ++i )
            {
                m_axisValues[i] = 0.0f;
            }
        }

        /// <summary>
        /// Maps a pad whose axes and buttons use a standard layout onto the common layout. The
        /// D-pad and the stick directions also become button flags.
        /// </summary>
        protected virtual void ExtractUnityPad( InputProvider provider, int mappingId )
        {
            // The cast relies on GetDeviceType matching the concrete class; a mismatch yields
            // null, and the next call throws a NullReferenceException.
            UnityPad unityPad = provider as UnityPad;

            // Every axis goes through SetAxisValue, so a reading of magnitude 0.2 or less leaves
            // the slot at 0 or at an earlier provider's value. For example, 0.15 is dropped and
            // -0.6 is stored.
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_LEFT_STICK_X ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_LEFT_STICK_Y ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_RIGHT_STICK_X ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_RIGHT_STICK_Y ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_DPAD_X ), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_DPAD_Y ), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_LEFT_TRIGGER ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] );
            SetAxisValue( unityPad.GetAxisValue( UnityPad.KnownAxes.AXIS_RIGHT_TRIGGER ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] );

            // The OR keeps any flag already set by an earlier provider in the same Transform.
            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_A );
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_B );
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_X );
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_Y );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_LEFT_BUMPER );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_RIGHT_BUMPER );
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_BACK_BUTTON );
            m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_START_BUTTON );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_LEFT_STICK );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= unityPad.GetButtonHeld( UnityPad.KnownButtons.BUTTON_RIGHT_STICK );

            // D-pad buttons are derived from the stored D-pad axes. A positive Y counts as up and
            // a negative Y as down, so DPAD_Y of 1.0 sets UP and leaves DOWN as it was.
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_X] < -c_deadzoneValue);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_X] > c_deadzoneValue);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] > c_deadzoneValue);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] < -c_deadzoneValue);

            // Stick directions use the same threshold on each axis separately. A diagonal reading
            // of (0.7, 0.7) sets both LEFT_STICK_RIGHT and LEFT_STICK_UP.
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] < -c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] < -c_deadzoneValue;

            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] < -c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] > c_deadzoneValue;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] < -c_deadzoneValue;

            // Triggers are only tested on the positive side, so a trigger counts as down once its
            // value exceeds 0.2.
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] > c_deadzoneValue ;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_TRIGGER] |= m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] > c_deadzoneValue;
        }

        /// <summary>
        /// Uses the same mapping as ExtractUnityPad, including deriving the D-pad buttons from the
        /// D-pad axes rather than from buttons.
        /// </summary>
        protected virtual void ExtractXInputPad( InputProvider provider, int mappingId )
        {
            // Same rule as the cast above: a provider reporting this type but of another class
            // gives null and a NullReferenceException on the next line.
            XInputPad xInputPad = provider as XInputPad;

            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_LEFT_STICK_X ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_LEFT_STICK_Y ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_RIGHT_STICK_X ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_RIGHT_STICK_Y ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_DPAD_X ), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_X] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_DPAD_Y ), ref m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_LEFT_TRIGGER ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] );
            SetAxisValue( xInputPad.GetAxisValue( XInputPad.KnownAxes.AXIS_RIGHT_TRIGGER ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] );

            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_A );
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_B );
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_X );
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_Y );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_LEFT_BUMPER );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_RIGHT_BUMPER );
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_BACK_BUTTON );
            m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_START_BUTTON );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_LEFT_STICK );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= xInputPad.GetButtonHeld( XInputPad.KnownButtons.BUTTON_RIGHT_STICK );

            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_X] < -c_deadzoneValue);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_X] > c_deadzoneValue);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] > c_deadzoneValue);
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= (m_axisValues[(int)CommonAxes.AXIS_DPAD_Y] < -c_deadzoneValue);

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
        /// This pad sets no D-pad axes, so AXIS_DPAD_X and AXIS_DPAD_Y stay at their reset value of
        /// 0 unless another provider in the list sets them.
        /// </summary>
        protected virtual void ExtractSteamPad( InputProvider provider, int mappingId )
        {
            SteamController steamPad = provider as SteamController;

            SetAxisValue( steamPad.GetAxisValue( SteamController.AxisType.LeftStickX ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] );
            SetAxisValue( steamPad.GetAxisValue( SteamController.AxisType.LeftStickY ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_Y] );
            SetAxisValue( steamPad.GetAxisValue( SteamController.AxisType.RightStickX ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_X] );
            SetAxisValue( steamPad.GetAxisValue( SteamController.AxisType.RightStickY ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_STICK_Y] );
            SetAxisValue( steamPad.GetAxisValue( SteamController.AxisType.LeftTrigger ), ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] );
            SetAxisValue( steamPad.GetAxisValue( SteamController.AxisType.RightTrigger ), ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] );

            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonA );
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonB );
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonX );
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonY );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonLeftBumper );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonRightBumper );
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonBack );
            m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonStart );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonLeftStickPress );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= steamPad.GetButtonHeld( SteamController.ButtonType.ButtonRightStickPress );

            // D-pad buttons come straight from the pad's own D-pad buttons instead of being
            // derived from axes.
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= steamPad.GetButtonHeld( SteamController.ButtonType.DpadLeft );
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= steamPad.GetButtonHeld( SteamController.ButtonType.DpadRight );
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= steamPad.GetButtonHeld( SteamController.ButtonType.DpadUp );
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= steamPad.GetButtonHeld( SteamController.ButtonType.DpadDown );

            // Stick direction and trigger flags are still derived from the stored axes with the
            // same deadzone as the other pads.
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
        /// Turns digital key actions into the common layout. Held keys produce full-scale axis
        /// values of -1 or 1, so they always pass the deadzone.
        /// </summary>
        protected virtual void ExtractKeyboard( InputProvider provider, int mappingId )
        {
            // ORing with this false value leaves a flag unchanged, so the keyboard never sets the
            // slots it is used for.
            bool UNDEFINED = false;

            KeyboardWin keyboard = provider as KeyboardWin;

            // Left is checked first, so holding both left and right gives -1. Only the left stick
            // X axis is driven here; up and down set button flags below but never LEFT_STICK_Y.
            if( keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadLeft ) )
            {
                SetAxisValue( -1.0f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] );
            }
            else if( keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadRight ) )
            {
                SetAxisValue( 1.0f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_STICK_X] );
            }

            // A held trigger key stores 1.0, which also sets the derived trigger button flag
            // further down.
            if( keyboard.GetButtonHeld( KeyboardWin.KnownActions.RT ) )
            {
                SetAxisValue( 1.0f, ref m_axisValues[(int)CommonAxes.AXIS_RIGHT_TRIGGER] );
            }

            if( keyboard.GetButtonHeld( KeyboardWin.KnownActions.LT ) )
            {
                SetAxisValue( 1.0f, ref m_axisValues[(int)CommonAxes.AXIS_LEFT_TRIGGER] );
            }

            m_buttonsDown[(int)CommonButtons.BUTTON_A] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.ButtonA );
            m_buttonsDown[(int)CommonButtons.BUTTON_B] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.ButtonB );
            m_buttonsDown[(int)CommonButtons.BUTTON_X] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.ButtonX );
            m_buttonsDown[(int)CommonButtons.BUTTON_Y] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.ButtonY );
            m_buttonsDown[(int)CommonButtons.BUTTON_BACK_BUTTON] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.Back );
            // When the UI module exists and reports being in game, the Start flag is driven by the
            // ButtonB action, so that key sets both B and Start. Otherwise, including when
            // Instance() returns null, the Start action drives it.
            if( Engine.UI.EngineUiModule.Instance() != null 
                && Engine.UI.EngineUiModule.Instance().IsInGame() )
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.ButtonB );
            }
            else
            {
                m_buttonsDown[(int)CommonButtons.BUTTON_START_BUTTON] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.Start );
            }
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_BUMPER] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.LB );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_BUMPER] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.RB );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK] |= UNDEFINED;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK] |= UNDEFINED;

            // The same four direction actions set both the D-pad flags and the left-stick
            // direction flags. A caller checking either set of buttons sees the keyboard's
            // directions.
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_LEFT] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadLeft );
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_RIGHT] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadRight );
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_UP] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadUp );
            m_buttonsDown[(int)CommonButtons.BUTTON_DPAD_DOWN] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadDown );

            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_LEFT] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadLeft );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_RIGHT] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadRight );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_UP] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadUp );
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_STICK_DOWN] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.DpadDown );

            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_LEFT] |= UNDEFINED;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_RIGHT] |= UNDEFINED;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_UP] |= UNDEFINED;
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_STICK_DOWN] |= UNDEFINED;

            // The trigger flags are set straight from the key actions rather than from the trigger
            // axes, with the same result as the axis test because held keys store 1.0.
            m_buttonsDown[(int)CommonButtons.BUTTON_LEFT_TRIGGER] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.LT );
            m_buttonsDown[(int)CommonButtons.BUTTON_RIGHT_TRIGGER] |= keyboard.GetButtonHeld( KeyboardWin.KnownActions.RT );
        }

        /// <summary>
        /// Writes only when the value is strictly outside ±0.2, so exactly 0.2 is dropped. It never
        /// writes zero; clearing relies on ExtractReset having set the slot to 0 before the
        /// providers run.
        /// </summary>
        public void SetAxisValue( float value, ref float field )
        {
            if( (value > c_deadzoneValue) || (value < -c_deadzoneValue) )
            {
                field = value;
            }
        }

        /// <summary>
        /// Returns 0 until some provider has been handled. The enum value is the array index, so
        /// alias names read the same slot as the names they equal. Passing AXIS_MAX indexes past
        /// the array and throws.
        /// </summary>
        public float GetAxisValue( CommonAxes axis )
        {
            if( m_inputProvider == null )
            {
                // Never had a device connected.
                return 0.0f;
            }

            float value = m_axisValues[(int)axis];
            return value;
        }

        /// <summary>
        /// True only on the Transform where the flag went from false to true. A button held across
        /// five calls reports pressed on the first call only.
        /// </summary>
        public bool GetButtonPressed( CommonButtons button )
        {
            if( m_inputProvider == null )
            {
                // Never had a device connected.
                return false;
            }

            bool pressed = m_buttonsDown[(int)button] && !m_oldButtonsDown[(int)button];
            return pressed;
        }

        /// <summary>
        /// True on every Transform where any handled device had the button down.
        /// </summary>
        public bool GetButtonHeld( CommonButtons button )
        {
            if( m_inputProvider == null )
            {
                // Never had a device connected.
                return false;
            }
            bool held = m_buttonsDown[(int)button];
            return held;
        }

        /// <summary>
        /// True only on the first Transform after the button stopped being down on every device.
        /// </summary>
        public bool GetButtonReleased( CommonButtons button )
        {
            if( m_inputProvider == null )
            {
                // Never had a device connected.
                return false;
            }

            bool released = !m_buttonsDown[(int)button] && m_oldButtonsDown[(int)button];
            return released;
        }

        /// <summary>
        /// These four methods return exactly what the plain getters return; any different pause
        /// behaviour can only come from an override.
        /// </summary>
        public virtual float GetAxisValueIgnorePause( CommonAxes axis )
        {
            return GetAxisValue( axis );
        }

        public virtual bool GetButtonPressedIgnorePause( CommonButtons button )
        {
            return GetButtonPressed( button );
        }

        public virtual bool GetButtonHeldIgnorePause( CommonButtons button )
        {
            return GetButtonHeld( button );
        }

        public virtual bool GetButtonReleasedIgnorePause( CommonButtons button )
        {
            return GetButtonReleased( button );
        }

        /// <summary>
        /// Member order fixes each axis's array index. AXIS_MAX must stay after the real axes
        /// because it sizes m_axisValues and bounds the reset loops; the aliases after it reuse
        /// earlier values and add no slots.
        /// </summary>
        public enum CommonAxes
        {
            AXIS_LEFT_STICK_X,
            AXIS_LEFT_STICK_Y,
            AXIS_RIGHT_STICK_X,
            AXIS_RIGHT_STICK_Y,
            AXIS_DPAD_X,
            AXIS_DPAD_Y,
            AXIS_LEFT_TRIGGER,
            AXIS_RIGHT_TRIGGER,

            AXIS_MAX,

            // The names that UiGamePad reads.
            LEFT_STICK_X = AXIS_LEFT_STICK_X,
            LEFT_STICK_Y = AXIS_LEFT_STICK_Y,
            RIGHT_STICK_X = AXIS_RIGHT_STICK_X,
            RIGHT_STICK_Y = AXIS_RIGHT_STICK_Y,
            DPAD_X = AXIS_DPAD_X,
            DPAD_Y = AXIS_DPAD_Y,
            TRIGGER_LEFT = AXIS_LEFT_TRIGGER,
            TRIGGER_RIGHT = AXIS_RIGHT_TRIGGER,
            NumberOfAxes = AXIS_MAX
        }

        /// <summary>
        /// The same rule applies to buttons: a new button must go before BUTTON_MAX, or it gets no
        /// slot in the flag arrays and indexing it throws.
        /// </summary>
        public enum CommonButtons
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
            BUTTON_DPAD_LEFT,
            BUTTON_DPAD_RIGHT,
            BUTTON_DPAD_UP,
            BUTTON_DPAD_DOWN,
            BUTTON_LEFT_STICK_LEFT,
            BUTTON_LEFT_STICK_RIGHT,
            BUTTON_LEFT_STICK_UP,
            BUTTON_LEFT_STICK_DOWN,
            BUTTON_RIGHT_STICK_LEFT,
            BUTTON_RIGHT_STICK_RIGHT,
            BUTTON_RIGHT_STICK_UP,
            BUTTON_RIGHT_STICK_DOWN,
            BUTTON_LEFT_TRIGGER,
            BUTTON_RIGHT_TRIGGER,

            BUTTON_MAX,

            // The names that UiGamePad reads.
            BUTTON_TRIGGER_LEFT = BUTTON_LEFT_TRIGGER,
            BUTTON_TRIGGER_RIGHT = BUTTON_RIGHT_TRIGGER,
            NumberOfButtons = BUTTON_MAX
        }

        /// <summary>
        /// One threshold serves two purposes: it filters the axis values that get stored, and it
        /// decides when stick, D-pad and trigger values become button flags.
        /// </summary>
        protected const float c_deadzoneValue = 0.2f;

        /// <summary>
        /// Set to the last connected provider of a handled type and never cleared afterwards; while
        /// it is null, the getters return 0 or false.
        /// </summary>
        protected InputProvider         m_inputProvider;
        /// <summary>
        /// Indexed by CommonButtons; rebuilt by each Transform as the OR of all handled devices.
        /// </summary>
        protected bool[]                m_buttonsDown = new bool[(int)CommonButtons.BUTTON_MAX];
        /// <summary>
        /// Holds the button flags from the previous Transform, used only for pressed and released
        /// edges.
        /// </summary>
        protected bool[]                m_oldButtonsDown = new bool[(int)CommonButtons.BUTTON_MAX];
        /// <summary>
        /// Indexed by CommonAxes; holds raw device values that passed the deadzone, with no
        /// rescaling.
        /// </summary>
        protected float[]               m_axisValues = new float[(int)CommonAxes.AXIS_MAX];
    }
}
