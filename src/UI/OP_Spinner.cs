/*
 * Shows a busy spinner for cloud data writes, cloud data reads and server calls. Each of the three
 * channels has start and finish flags and an elapsed time. SaveCallback and ServerBusyCallback set
 * these from data-object events and the service busy notification, and Open registers both
 * handlers. GameUpdate runs each channel through SpinnerShouldBeDisplayed, which keeps the spinner
 * up for at least m_minTime seconds. It then hides the server channel during matchmaking and every
 * channel during loading, and turns the spinner object on or off.
 */
using UnityEngine;

using Engine.DataAccessSystem;
using Engine;
using Engine.UI;
using OnlineServices;
using Player;

namespace UI
{
    public class OP_Spinner : OverlayPage
    {
        // Public members //
        [ShowInUiEditor]
        public GameObject m_savingSpinner;

        ///Private Members ///
        private float m_writeElapsedTime;
        private bool m_writeStarted;
        private bool m_writeFinished;

        private float m_readElapsedTime;
        private bool m_readStarted;
        private bool m_readFinished;

        private float m_serverElapsedTime;
        private bool m_serverStarted;
        private bool m_serverFinished;

        /// <summary>
        /// Minimum seconds a started channel keeps the spinner up, even when the operation finishes
        /// sooner.
        /// </summary>
        private static float m_minTime = 1.0f;

        // Public hash
        public static readonly int c_pageId = HashUtils.HashString("OP_Spinner");
        public override int GetPageId() { return c_pageId; }
              
        #region UiPage

        /// Open/Close 
        public override void Open( UiPage originatorPage )
        {
            base.Open( originatorPage );
            RegisterConfigCallback();
            RegisterServerCallback();
        }

        public override void Close( UiPage causativePage, bool force = false )
        {
            base.Close( causativePage, force );
        }
        #endregion

        /// Update 
        public override void GameUpdate( Engine.UI.UiTimeDelta timeDelta )
        {
            base.GameUpdate( timeDelta );
           
            // The out arguments are the same fields passed in, so the helper's writes update each
            // channel's state directly.
            bool shouldDisplayWrite = SpinnerShouldBeDisplayed( m_writeStarted, m_writeFinished, m_writeElapsedTime, out m_writeStarted, out m_writeFinished,  out m_writeElapsedTime);
            bool shouldDisplayRead = SpinnerShouldBeDisplayed(m_readStarted, m_readFinished, m_readElapsedTime, out m_readStarted, out m_readFinished, out m_readElapsedTime);
            bool shouldDisplayServer = SpinnerShouldBeDisplayed(m_serverStarted, m_serverFinished, m_serverElapsedTime, out m_serverStarted, out m_serverFinished, out m_serverElapsedTime);

            // Server activity is not shown while matchmaking is in any state other than idle.
            if( UiMatchmaking.Instance().GetCurrentMMState() != UiMatchmaking.EMatchmakingStates.eIdle)
            {
                shouldDisplayServer = false;
            }

            if (GameStateManager.Instance().InLoading)
            {
                shouldDisplayWrite = false;
                shouldDisplayRead = false;
                shouldDisplayServer = false;
            }

            if (!shouldDisplayRead && !shouldDisplayWrite && !shouldDisplayServer)
            {
                // Hiding the spinner clears the write and read flags but leaves the server flags
                // as they are.
                if (m_savingSpinner.activeSelf)
                {
                    m_savingSpinner.SetActive(false);
                    m_writeStarted = false;
                    m_writeFinished = false;
                    m_readStarted = false;
                    m_readFinished = false;
                }
            }
            else
            {
                if (!m_savingSpinner.activeSelf)
                {
                    m_savingSpinner.SetActive(true);
                }
            }

        }

        /// <summary>
        /// Example: a write starts and finishes 0.3 s later; started stays true and elapsed keeps
        /// growing, so this returns true until elapsed reaches 1.0. The next call sees finished
        /// with elapsed at or above 1.0, clears both flags and returns false. A channel that never
        /// started returns false and gains no time.
        /// </summary>
        private bool SpinnerShouldBeDisplayed( bool started, bool finished, float elapsedTime, out bool outStarted, out bool outFinished, out float outElapsedTime )
        {
            outStarted = started;
            outFinished = finished;
            outElapsedTime = elapsedTime;

            if ( elapsedTime >= m_minTime && finished )
            {
                outStarted = false;
                outFinished = false;
                return false;             
            }

            if ( started )
            {
                // Unscaled time keeps the minimum display counting while game time is paused.
                outElapsedTime += Time.unscaledDeltaTime;
                return true;
            }

            return false;
        }

        public override CameraID GetCameraId()
        {
            return EngineUiModule.Instance().GetCurrentCamera();
        }

        // Callbacks

        public void RegisterPersonaCallback()
        {
            // Watches the local lead persona's cloud data object; Open registers only the config
            // and server handlers.
            PersonaManager personaManager = PersonaManager.Instance();
            if (personaManager != null)
            {
                Persona localLeadPersona = personaManager.LocalLeadPersona;
                if (localLeadPersona != null)
                {
                    localLeadPersona.DataManager.DataObjectArray[(uint)DataObjectTypes.Cloud].OnEvent += SaveCallback;
                }
            }
        }

        public void RegisterServerCallback()
        {
            ServiceCaller.BusyNotification += ServerBusyCallback;
        }

        public void RegisterConfigCallback()
        {
            ConfigContext context = ConfigContext.Instance();
            if( context != null )
            {
                // The config context's cloud data object feeds SaveCallback.
                context.DataManager.DataObjectArray[(uint)DataObjectTypes.Cloud].OnEvent += SaveCallback;
            }
        }

        /// <summary>
        /// Start events reset the elapsed time and the finished flag, while finish events only set
        /// finished, so the minimum time counts from the start. The success flag does not change
        /// handling, and other event kinds are ignored.
        /// </summary>
        public void SaveCallback( DataObject.DataObjectEvent e, bool withSuccess )
        {
            switch( e )
            {
                case DataObject.DataObjectEvent.WriteStart:
                m_writeStarted = true;
                m_writeFinished = false;
                m_writeElapsedTime = 0f;
                break;

                case DataObject.DataObjectEvent.WriteFinish:
                m_writeFinished = true;
                break;

                case DataObject.DataObjectEvent.ReadStart:
                m_readStarted = true;
                m_readFinished = false;
                m_readElapsedTime = 0f;
                break;

                case DataObject.DataObjectEvent.ReadFinish:
                m_readFinished = true;
                break;
            }
        }
        public void ServerBusyCallback(bool isBusy)
        {
            // Busy restarts the server channel from zero; not busy marks it finished.
            if(isBusy)
            {
                m_serverElapsedTime = 0.0f;
                m_serverStarted = true;
                m_serverFinished = false;
            }
            else
            {
                m_serverFinished = true;
            }
        }

    }
}
