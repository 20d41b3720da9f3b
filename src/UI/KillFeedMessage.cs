/*
 * Notification message naming the aggressor and victim entrants of a kill. Reset clears both to
 * null.
 */
using GameDesign;

namespace UI
{
    public class KillFeedMessage : NotificationMessage
    {
        public GDEntrantObject Aggressor = null;
        public GDEntrantObject Victim = null;

        public override void Reset()
        {
            base.Reset();

            Aggressor = null;
            Victim = null;
        }
    }
}
