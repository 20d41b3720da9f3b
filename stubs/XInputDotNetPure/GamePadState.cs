// Stand-in for the XInputDotNetPure GamePadState and its parts: the buttons, d-pad, sticks and
// triggers of a pad as read at one moment.
namespace XInputDotNetPure
{
    public enum ButtonState
    {
        Pressed,
        Released
    }

    public struct GamePadButtons
    {
        private readonly ButtonState m_start, m_back, m_leftStick, m_rightStick, m_leftShoulder, m_rightShoulder, m_a, m_b, m_x, m_y;

        internal GamePadButtons(string[] held)
        {
            System.Func<string, ButtonState> state = name => System.Array.IndexOf(held, name) >= 0 ? ButtonState.Pressed : ButtonState.Released;
            m_start = state("Start");
            m_back = state("Back");
            m_leftStick = state("LeftStick");
            m_rightStick = state("RightStick");
            m_leftShoulder = state("LeftShoulder");
            m_rightShoulder = state("RightShoulder");
            m_a = state("A");
            m_b = state("B");
            m_x = state("X");
            m_y = state("Y");
        }

        public ButtonState Start { get { return m_start; } }
        public ButtonState Back { get { return m_back; } }
        public ButtonState LeftStick { get { return m_leftStick; } }
        public ButtonState RightStick { get { return m_rightStick; } }
        public ButtonState LeftShoulder { get { return m_leftShoulder; } }
        public ButtonState RightShoulder { get { return m_rightShoulder; } }
        public ButtonState A { get { return m_a; } }
        public ButtonState B { get { return m_b; } }
        public ButtonState X { get { return m_x; } }
        public ButtonState Y { get { return m_y; } }
    }

    public struct GamePadDPad
    {
        private readonly ButtonState m_up, m_down, m_left, m_right;

        internal GamePadDPad(ButtonState all)
        {
            m_up = m_down = m_left = m_right = all;
        }

        public ButtonState Up { get { return m_up; } }
        public ButtonState Down { get { return m_down; } }
        public ButtonState Left { get { return m_left; } }
        public ButtonState Right { get { return m_right; } }
    }

    public struct GamePadThumbSticks
    {
        public struct StickValue
        {
            private readonly float m_x, m_y;

            internal StickValue(float x, float y)
            {
                m_x = x;
                m_y = y;
            }

            public float X { get { return m_x; } }
            public float Y { get { return m_y; } }
        }

        private readonly StickValue m_left, m_right;

        internal GamePadThumbSticks(StickValue left, StickValue right)
        {
            m_left = left;
            m_right = right;
        }

        public StickValue Left { get { return m_left; } }
        public StickValue Right { get { return m_right; } }
    }

    public struct GamePadTriggers
    {
        private readonly float m_left, m_right;

        internal GamePadTriggers(float left, float right)
        {
            m_left = left;
            m_right = right;
        }

        public float Left { get { return m_left; } }
        public float Right { get { return m_right; } }
    }

    public struct GamePadState
    {
        private readonly bool m_isConnected;
        private readonly GamePadButtons m_buttons;
        private readonly GamePadDPad m_dPad;
        private readonly GamePadThumbSticks m_thumbSticks;
        private readonly GamePadTriggers m_triggers;

        private GamePadState(bool isConnected, GamePadButtons buttons, GamePadDPad dPad, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
        {
            m_isConnected = isConnected;
            m_buttons = buttons;
            m_dPad = dPad;
            m_thumbSticks = thumbSticks;
            m_triggers = triggers;
        }

        /// <summary>
        /// The state of a slot: a pad connected or not (none: nothing pressed), holding these
        /// buttons, its sticks and triggers at rest.
        /// </summary>
        internal static GamePadState Of(bool isConnected, string[] held)
        {
            GamePadThumbSticks.StickValue rest = new GamePadThumbSticks.StickValue(0.0f, 0.0f);
            // The d-pad always reads Released, whatever is held; the real library reports the
            // pad's d-pad as read.
            return new GamePadState(isConnected, new GamePadButtons(isConnected ? held : new string[0]), new GamePadDPad(ButtonState.Released),
                new GamePadThumbSticks(rest, rest), new GamePadTriggers(0.0f, 0.0f));
        }

        public bool IsConnected { get { return m_isConnected; } }
        public GamePadButtons Buttons { get { return m_buttons; } }
        public GamePadDPad DPad { get { return m_dPad; } }
        public GamePadThumbSticks ThumbSticks { get { return m_thumbSticks; } }
        public GamePadTriggers Triggers { get { return m_triggers; } }
    }
}
