// Stand-in for the XInputDotNetPure GamePad: reads the state of the pad in each player slot. No
// pad is connected here: every slot reads as disconnected, with nothing pressed, unless a test's
// own call (StandInPad) connects one.
namespace XInputDotNetPure
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public class GamePad
    {
        private static readonly GamePadState[] s_pads =
        {
            GamePadState.Of(false, null), GamePadState.Of(false, null), GamePadState.Of(false, null), GamePadState.Of(false, null)
        };

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return s_pads[(int)playerIndex];
        }

        /// <summary>
        /// A test's own call: a pad in the slot, connected or not, holding these buttons (by the
        /// names of GamePadButtons' members) and nothing else.
        /// </summary>
        public static void StandInPad(PlayerIndex playerIndex, bool connected, params string[] held)
        {
            s_pads[(int)playerIndex] = GamePadState.Of(connected, held);
        }

        /// <summary>No pad is there to rumble.</summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
        }
    }
}
