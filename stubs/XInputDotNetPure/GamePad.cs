// Stand-in for the XInputDotNetPure GamePad: reads the state of the pad in each player slot. No
// pad is connected here: every slot reads as disconnected, with nothing pressed.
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
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return GamePadState.Disconnected();
        }

        /// <summary>No pad is there to rumble.</summary>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
        }
    }
}
