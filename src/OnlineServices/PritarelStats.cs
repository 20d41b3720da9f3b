/*
 * Logs the player into the Pritarel analytics server and later sends one buffered race-start
 * event. Login fetches a platform ticket, posts it with the player name to LoginService.Login, and
 * sets m_isLoggedIn only on success. SendPendingData does nothing until that flag is set, the
 * server URL is valid and SetPendingData has stored an event. Payloads are dictionaries encoded
 * with PritaRelSerialiser and posted with a 15-second timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RestSharp;

namespace OnlineServices
{
    public static class PritarelStats
    {
        public class StatsRequest
        {
            public int SizeOfGroup;

            public string EventType;

            public string GameType;

            public string Vehicle;
        }

        /// <summary>
        /// Holds at most one event, so a second SetPendingData before sending replaces the first.
        /// </summary>
        public static StatsRequest m_pendingData = null;

        public static void SetPendingData(StatsRequest data)
        {
            m_pendingData = data;
        }

        public static void SendPendingData()
        {
            if (m_isLoggedIn && ServiceURLs.HaveValidPritarelServer() && m_pendingData != null)
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("EventType", m_pendingData.EventType);
                parameters.Add("SizeOfGroup", m_pendingData.SizeOfGroup);
                parameters.Add("GameType", m_pendingData.GameType);
                parameters.Add("Vehicle", m_pendingData.Vehicle);
                parameters.Add("Name", "RaceStart");
                parameters.Add("SessionId", Account.AnalyticsSessionId);
                
                // Local time is converted to UTC, which PritaRelSerialiser then encodes as whole
                // seconds since 1970.
                DateTime timeUtc = TimeZone.CurrentTimeZone.ToUniversalTime(DateTime.Now);

                parameters.Add("Time", timeUtc);

                MemoryStream ms = new MemoryStream(1024);
                PritaRelSerialiser.Encode(ms, parameters);

                ServiceCaller.CallPritarelServiceMethod("Analytics.DataEvent", ms.ToArray(), (bool success, string result) =>
                {
                    // Cleared whether or not the post succeeded, so a failed send is not retried.
                    m_pendingData = null;

                }, PostMethod.POST, 15);
            }
        }

        private static bool m_isLoggedIn = false;

        public static void Login(string playerName, Action<bool> completionCallback)
        {
            // Reset first, so a repeated Login that fails or gets a null ticket leaves the client
            // logged out.
            m_isLoggedIn = false;

            if (ServiceURLs.HaveValidPritarelServer())
            {
                Game.PlatformHelpers.GetPlatformTokenForPritarel((byte[] ticket) =>
                {
                    OnGetPlatformTokenComplete(ticket, playerName, completionCallback);
                });
            }
            else
            {
                // With no valid server, the callback runs synchronously with false before Login
                // returns.
                completionCallback(false);
            }
        }

        private static void OnGetPlatformTokenComplete(byte[] ticket, string playerName, Action<bool> completionCallback)
        {
            // A null ticket fails the login without contacting the server.
            if (ticket != null)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("Name", playerName);
                parameters.Add("SteamTicket", ticket);

                var buff = new MemoryStream(2048);
                PritaRelSerialiser.Encode(buff, parameters);

                PostMethod method = PostMethod.POST;

                ServiceCaller.CallPritarelServiceMethod("LoginService.Login", buff.ToArray(), (bool success, string result) =>
                {
                    if (success)
                    {
                        m_isLoggedIn = true;
                    }

                    completionCallback(success);

                }, method, 15);
            }
            else
            {
                completionCallback(false);
            }
        }
    }
}
