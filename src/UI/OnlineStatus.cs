/*
 * Watchdog that periodically asks subscribers to run a status check and reports status changes.
 * Update starts a check once the watchdog duration has passed in unscaled time. Check raises
 * DoCheck and sets the checking flag, which blocks further checks until SetStatus or the Status
 * setter is called. SetStatus clears that flag, restarts the watchdog and raises OnStatusChanged
 * only when the value differs.
 */
namespace UI
{
    public class OnlineStatus
    {
		public enum Type
		{
			None,
			Connection,
			Session
		}
			
        public enum StatusType
        {
            Unknown,
            Offline,
            Online
        }

        public delegate void OnStatusChangedDelegate(StatusType newType);


        public StatusType m_status;

        public event OnStatusChangedDelegate OnStatusChanged
        {
            add
            {
                m_onStatusChanged += value;
            }
            remove
            {
                m_onStatusChanged -= value;
            }
        }

        protected OnStatusChangedDelegate m_onStatusChanged;



        public delegate void DoCheckDelegate();

        public event DoCheckDelegate DoCheck
        {
            add
            {
                m_doCheck += value;
            }
            remove
            {
                m_doCheck -= value;
            }
        }

        protected DoCheckDelegate m_doCheck;
        


        private bool m_checkingStatus;
        private float m_watchDogTimestamp;
        private float m_watchDogDuration;


        public OnlineStatus(float watchDogTime, Type type)
        {
            m_watchDogDuration  = watchDogTime;
            // Starting at minus the duration makes the first Update after time zero begin a check
            // at once: with a duration of 5, -5 + 5 = 0 is below any positive unscaledTime.
            m_watchDogTimestamp = -m_watchDogDuration;
        }

        public StatusType Status
        {
            get 
            {
                return m_status;
            }

            set
            {
                SetStatus(value);
            }
        }

        public bool Checking
        {
            get
            {
                return m_checkingStatus;
            }
        }

		public void Update()
        {
            if(Checking)
            {
                return;
            }

            var time = UnityEngine.Time.unscaledTime;
            // Example: a timestamp of 10 and a duration of 5 start a check once unscaledTime
            // passes 15.
            if (m_watchDogTimestamp + m_watchDogDuration < time)
            {
                Check();
            }
        }
		
		public void Check()
		{
            if(Checking)
            {
                return;
            }

			if (m_doCheck != null)
			{
				// Stays true until SetStatus runs, so a handler that never reports back leaves
				// Update and Check doing nothing.
				m_checkingStatus = true;
				m_doCheck();
            }
            else
            {
                // With no handlers there is nothing to wait for, so only the watchdog is restarted
                // and the status is left unchanged.
                var time = UnityEngine.Time.unscaledTime;
                m_watchDogTimestamp = time;
            }
        }

		public void SetStatus(StatusType status, bool sendStatusChange = true)
		{
			m_checkingStatus = false;
			var time = UnityEngine.Time.unscaledTime;
			m_watchDogTimestamp = time;

			if (m_status != status)
			{
				m_status = status;
				if (m_onStatusChanged != null && sendStatusChange)
				{
					m_onStatusChanged(status);
                }
			}
		}
		
		/// <summary>
		/// Sends the current status to all listeners again, even when it has not changed.
		/// </summary>
		public void TriggerCallbacks()
        {
            if (m_onStatusChanged != null)
            {
                m_onStatusChanged(m_status);
            }
        }
    }
}
