/*
 * Notification message adding a colour state and audio actions. Reset restores Neutral and null
 * before clearing the base fields.
 */
using GameDesign;

namespace UI
{
    public class GameModeMessage : NotificationMessage
    {
        public GameModeMessageControl.EColourState ColorState = GameModeMessageControl.EColourState.Neutral;
        public GDActionArray AudioActions = null;
        
        public override void Reset()
        {
            ColorState = GameModeMessageControl.EColourState.Neutral;
            AudioActions = null;

            base.Reset();
        }
    }
}
