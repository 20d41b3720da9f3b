/*
 * Notification message carrying a team colour, which Reset clears back to default.
 */
using UnityEngine;

namespace UI
{
    public class EmoteFeedMessage : NotificationMessage
    {
        public Color TeamColor = new Color();

        public override void Reset()
        {
            base.Reset();

            TeamColor = new Color();
        }
    }
}
