using System;
using System.Text;
using Multiplayer;
using Player;
using Steamworks;
using UnityEngine;

namespace Steam
{
    /// <summary>
    /// SteamModule.cs - This is the main workhorse for the Steam interop.
    ///
    /// This is responsible for 'running' all the Steam callbacks automatically, through the render loop. This is something
    /// that you may have to handle yourself when integrating Steamworks.NET into your own games.
    /// </summary>
    public partial class SteamModule : Engine.GameModule
    {
        /// <summary>
        /// Buffer size used both for session tickets and for encrypted app tickets; anything longer
        /// than this cannot be fetched.
        /// </summary>
        const int c_steamMaxTicketSize = 1024;
        /// <summary>
        /// Cached auth token is reused for this many seconds (600 = 10 minutes) before a new one is
        /// requested.
        /// </summary>
        private const long c_secondsUntilTokenRefresh = 600;

        // The application's Steam App ID
        private const uint c_steamAppId = 0u;

        SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        /// <summary>
        /// Static so the cached token outlives a single module instance and GetAuthToken can stay
        /// static.
        /// </summary>
        static string m_cachedSteamToken;

        Groups_Steam m_steamGroupManager = new Groups_Steam();
        Persona_Steam m_steamPersonaManager = new Persona_Steam();

        bool m_isInitialised;

        static SteamModule s_instance;

        #region Steam User Authentication

        /// <summary>
        /// Only one encrypted-ticket request is tracked at a time; a second request replaces the
        /// callback of the first.
        /// </summary>
        static Action<byte[]> s_EncryptedTokenCompletionCallback = null;
        static CallResult<EncryptedAppTicketResponse_t> m_onEncryptedTicketResponse = null;
        static DateTime m_lastTokenGenerationTime = DateTime.MinValue;

        #endregion

        #region Suspicious module detection
        private static bool s_suspiciousModulesLoaded = false;
        public static bool SuspiciousModulesLoaded
        {
            get { return s_suspiciousModulesLoaded; }
        }
        #endregion

        /// <summary>
        /// The last constructed module becomes the static instance that the static helpers read.
        /// </summary>
        public SteamModule()
        {
            s_instance = this;
        }

        public bool IsInitialised
        {
            get { return m_isInitialised; }
        }

        public static AppId_t SteamAppID
        {
            get
            {
                return (AppId_t)c_steamAppId;
            }
        }

        public IMultiplayerGroupInfo FrontEndGroupInterface
        {
            get { return m_steamGroupManager.SteamFrontEndGroup; }
        }
        public IMultiplayerGroupInfo GameGroupInterface
        {
            get { return m_steamGroupManager.SteamGameGroup; }
        }

        public Persona_Steam PersonaInterface
        {
            get { return m_steamPersonaManager; }
        }

        public static SteamModule Instance()
        {
            return s_instance;
        }

        static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
        {
        }

        public override void Initialise()
        {
            // Every other Steam call in this module is gated on this flag, so nothing below runs
            // when Init fails.
            m_isInitialised = SteamAPI.Init(); // this will fail if steam_appid does not exist, or we are not started from steam
            if (!m_isInitialised)
            {
                return;
            }
            
            SteamController.Init();
            // The delegate is kept in a field so it stays referenced while native code holds the
            // hook.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);

            m_steamGroupManager.Initialise();
            m_steamPersonaManager.Initialise();

            // Created only after a successful Init; GetEncryptedAppTicket only uses it when
            // IsInitialised is true.
            m_onEncryptedTicketResponse = CallResult<EncryptedAppTicketResponse_t>.Create(OnEncryptedTicketResponse);

            PreventScreenSleep.Start();
        }

        public override void OnGameManagerDestroy()
        {
            if (m_isInitialised)
            {
                SteamController.Shutdown();

                SteamAPI.Shutdown();

                PreventScreenSleep.Stop();
            }

            // Cleared even when Steam never initialised, so Instance() returns null after
            // teardown.
            s_instance = null;
        }

        public void SetSteamDelayLimit(float limit)
        {
        }

        public override void Update()
        {
            if (m_isInitialised)
            {
                // Steam callbacks and call results, including the encrypted ticket response, fire
                // only from here, once per frame.
                SteamAPI.RunCallbacks();					// Run any registered callbacks for SteamAPI calls

                m_steamGroupManager.Update();
                m_steamPersonaManager.Update();
            }
        }

        /// <summary>
        /// Returns false when the game should not continue: wrong binaries, missing DLL, or Steam
        /// is relaunching the app.
        /// </summary>
        public static bool BootCheck()
        {
            if (!Packsize.Test())
            {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
                return false;
            }

            if (!DllCheck.Test())
            {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
                return false;
            }

            try
            {
                // Starting the game via Steam will relaunch it as necessary, if necessary
                if (SteamAPI.RestartAppIfNecessary(SteamAppID))
                {
                    // Steam relaunches or warns us if there is an issue with the Steam client not being detected
                    return false;
                }
            }
            catch (DllNotFoundException)
            {
                // We couldn't find one of the DLLs necessary to use the Steam Integration
                Debug.LogError("Failed to load steam_api.dll.");
                return false;
            }

            return true;
        }
    }

    public class TransportTransform
    {

        /// <summary>
        /// Both methods change the first length bytes of data in place inside the native library;
        /// no new array is returned.
        /// </summary>
        public static void TransformForSend(byte[] data, int length)
        {
            NativeMethods.TransformForSend(data, length);
        }

        public static void TransformFromReceive(byte[] data, int length)
        {
            NativeMethods.TransformFromReceive(data, length);
        }

        private class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("TransportTransform", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern void TransformForSend(byte[] data, int length);

            [System.Runtime.InteropServices.DllImport("TransportTransform", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
            public static extern void TransformFromReceive(byte[] data, int length);
        }
    }
}
