/*
 * Plain data for one notification row. Reset clears validity, text and timer but leaves
 * MessageVisible as it was.
 */
namespace UI
{
    public class NotificationMessage
    {
        public bool Valid = false;
        public string Message = string.Empty;
        public float MessageTimer = 0.0f;
        public bool MessageVisible = false;

        public virtual void Reset()
        {
            Valid = false;
            Message = string.Empty;
            MessageTimer = 0.0f;
        }
    }
}
