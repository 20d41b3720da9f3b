/*
 * Fetches two pieces of startup data over HTTP GET: the service status document and a CDN text
 * file naming an environment. GetServerStatus deserializes ServerStatus.xml into
 * OnlineServiceStatus, whose message, accessibility and Pritarel sections the caller reads.
 * GetCDNEnvironmentFile hands back the file's raw text. Both use ServiceCaller's default 15-second
 * timeout and report failure through the same delegate with the error text.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace OnlineServices
{
    public class OnlineServiceStatus
    {
        /// <summary>
        /// Creates all three sections up front, so a newly constructed status has no null Message,
        /// ServerStatus or Pritarel.
        /// </summary>
        public OnlineServiceStatus()
        {
            Message = new MessageClass();
            ServerStatus = new ServerStatusClass();
            Pritarel = new PritarelClass();
        }

        public MessageClass Message { get; set; }
        public ServerStatusClass ServerStatus { get; set; }
        public PritarelClass Pritarel { get; set; }

        public class MessageClass
        {
            public bool display { get; set; }
            public bool localize { get; set; }
            public string Value { get; set; }
        }

        public class ServerStatusClass
        {
            public bool accessible { get; set; }
        }

        public class PritarelClass
        {
            public bool enabled { get; set; }
        }
    }

    public static class ServerStatusService
    {
        public delegate void OnGetCDNEnvironmentFileDelegate(bool success, string error, string environment);

        public delegate void OnGetServerStatusDelegate(bool success, string error, OnlineServiceStatus details);

        public static void GetServerStatus(OnGetServerStatusDelegate onCompletionDelegate)
        {
            ServiceCaller.CallServiceMethodUsingGet(ServiceType.ServerStatus, "ServerStatus.xml", (bool success, string response) =>
            {
                if (success)
                {
                    // ConvertResponse already returns null on bad XML, which becomes "Bad
                    // Response". The catch reports the message of any other exception raised in
                    // this block.
                    try
                    {
                        OnlineServiceStatus details = ServiceCaller.ConvertResponse<OnlineServiceStatus>(response);

                        if (details != null)
                        {
                            onCompletionDelegate(true, null, details);
                        }
                        else
                        {
                            onCompletionDelegate(false, "Bad Response", null);
                        }
                    }
                    catch (Exception e)
                    {
                        onCompletionDelegate(false, e.Message, null);
                    }
                }
                else
                {
                    onCompletionDelegate(false, response, null);
                }
            });
        }

        public static void GetCDNEnvironmentFile(OnGetCDNEnvironmentFileDelegate onCompletionDelegate)
        {
            ServiceCaller.GetCDNFile("redirect_steam_submission3.txt", (bool success, string response) =>
            {
                if (success)
                {
                    // The whole body is passed through unparsed, including any trailing whitespace
                    // or newline.
                    onCompletionDelegate(true, null, response);
                }
                else
                {
                    onCompletionDelegate(false, response, null);
                }
            });
        }
    }
}
