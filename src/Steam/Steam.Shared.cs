using System;
using System.Diagnostics;
using System.Text;
using Steamworks;
#if UNITY_EDITOR
using Debug = UnityEngine.Debug;
#endif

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
        #region Steam User Authentication

        // Currently we're using the authentication ticket to look up a user's Steam ID on our server, so request the largest ticket we'll need
        // The actual ticket size required appears to be smaller.

        public static string GetAuthToken()
        {
            DateTime now = Engine.UiCommon.TimeFormatter.ForceGetUTCTime();
            long secondsElapsedSinceLastTokenGeneration = (long)(now - m_lastTokenGenerationTime).TotalSeconds;

            if( string.IsNullOrEmpty(m_cachedSteamToken) ||
                secondsElapsedSinceLastTokenGeneration > c_secondsUntilTokenRefresh)
            {
                if (SteamModule.Instance().IsInitialised)
                {
                    byte[] tokenBuffer = new byte[c_steamMaxTicketSize];
                    uint authTicketData = 0;
                    HAuthTicket authTicket = SteamUser.GetAuthSessionTicket(tokenBuffer, c_steamMaxTicketSize, out authTicketData);
                    if (authTicket.m_HAuthTicket != HAuthTicket.Invalid.m_HAuthTicket)
                    {
                        StringBuilder result = new StringBuilder((int)authTicketData * 2);
                        for (int i = 0; i < authTicketData; ++i)
                        {
                            result.AppendFormat("{0:x2}", tokenBuffer[i]);
                        }

                        m_cachedSteamToken = result.ToString();
                        m_lastTokenGenerationTime = now;
                    }
                }
            }

            return m_cachedSteamToken;
        }

        /// <summary>
        /// Request an encrypted application ticket
        /// </summary>
        /// <param name="callback">Receives the ticket bytes, or null if the ticket could not be obtained</param>
        public static void GetEncryptedAppTicket(Action<byte[]> callback)
        {
            if (Instance().IsInitialised)
            {
                s_EncryptedTokenCompletionCallback = callback;
                SteamAPICall_t hAPICall = SteamUser.RequestEncryptedAppTicket(null, 0);
                m_onEncryptedTicketResponse.Set(hAPICall);
            }
            else
            {
                callback(null);
            }
        }

        private void OnEncryptedTicketResponse(EncryptedAppTicketResponse_t response, bool bIOFailure)
        {
            if (s_EncryptedTokenCompletionCallback != null)
            {
                Action<byte[]> callback = s_EncryptedTokenCompletionCallback;
                s_EncryptedTokenCompletionCallback = null;
                if (!bIOFailure && response.m_eResult == EResult.k_EResultOK)
                {
                    byte[] tokenBuffer = new byte[c_steamMaxTicketSize];
                    uint authTicketData = 0;
                    if (SteamUser.GetEncryptedAppTicket(tokenBuffer, c_steamMaxTicketSize, out authTicketData))
                    {
                        byte[] ticketBytes = new byte[authTicketData];
                        for (int i = 0; i < authTicketData; i++)
                        {
                            ticketBytes[i] = tokenBuffer[i];
                        }

                        callback(ticketBytes);
                    }
                    else
                    {
                        // fail
                        callback(null);
                    }
                }
                else
                {
                    // fail
                    callback(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Retrieve the persona name of the local user, or null if Steam is not initialised.
        /// </summary>
        /// <returns>
        /// The persona name for the local user, or null if Steam is not initialised.
        /// </returns>
        public static string GetLoggedInUserName()
        {
            return (Instance().IsInitialised) ? SteamFriends.GetPersonaName() : null;
        }

        public static void VerifyModules()
        {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < "tqffeibdl".Length; ++i)
            {
                buf.Append((char)("tqffeibdl"[i] - 1));
            }

            string module = buf.ToString();
            try
            {
                foreach (ProcessModule mod in Process.GetCurrentProcess().Modules)
                {
                    try
                    {
                        if (mod.ModuleName.ToLower().StartsWith(module))
                        {
                            s_suspiciousModulesLoaded = true;
                            break;
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        void _FlagAsUsed()
        {
            if (m_onEncryptedTicketResponse == null) { }
        }
    }
}
