/*
 * Keeps a server time passed to Set and projects it forward by the local game time elapsed since
 * then, so callers get an estimate of the current server time without asking again. Until a value
 * is set, or after Set(null), GetServerDateTimeOrOffline falls back to
 * TimeFormatter.ForceGetUTCTime.
 */
using Engine.UiCommon;

namespace Engine
{
    public class ServerDateTime
    {
        private System.DateTime m_validatedTime;
        /// <summary>
        /// GameTime.LocalTime captured when Set ran; it is subtracted later to get the seconds
        /// elapsed.
        /// </summary>
        private double          m_validatedLocalTimestamp;
        private bool            m_validated;
        public  System.DateTime ValidatedTime { get { return m_validatedTime;         } }
        public  bool            Validated     { get { return m_validated;     } }

        public ServerDateTime()
        {
            m_validated               = false;
            m_validatedLocalTimestamp = 0.0;
        }

        public void Set(System.DateTime? newValidatedTime)
        {
            if (newValidatedTime != null)
            {
                m_validatedTime           = newValidatedTime.Value;
                m_validatedLocalTimestamp = GameTime.LocalTime;
                m_validated               = true;
            }
            else
            {
                // Only the flag is cleared, so ValidatedTime keeps returning the previous value.
                m_validated               = false;
            }
        }

        public System.DateTime  GetServerDateTimeOrOffline(bool validatedStampOnly = false)
        {
            if(m_validated)
            {
                if(validatedStampOnly)
                {
                    return m_validatedTime;
                }
                else
                {
                    // Example: set to 12:00:00 when LocalTime was 100.0; at LocalTime 130.5 this
                    // returns 12:00:30.5.
                    double timePassed = GameTime.LocalTime - m_validatedLocalTimestamp;
                    return m_validatedTime.AddSeconds(timePassed);
                }
            }
            return TimeFormatter.ForceGetUTCTime();
        }
    }
}
