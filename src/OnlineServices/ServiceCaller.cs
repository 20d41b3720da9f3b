using Engine.Coroutines;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace OnlineServices
{
    /// <summary>
    /// Adds the ability to invoke online service calls using caller supplied MMCOS service client proxies.
    /// </summary>
    public class ServiceCaller
    {

        #region Constants
        public const int ProtocolVersion = 1;
        public const int NetworkVersion = 1;

        private const int c_defaultTimeoutInSeconds = 15;
        private const int c_maxActiveRequests = 10;
        #endregion


        #region Members
        private static RestSharp.Deserializers.XmlDeserializer s_xmlDeserializer = new RestSharp.Deserializers.XmlDeserializer() { DateFormat = "yyyy-MM-ddTHH:mm:ssZ", Culture = CultureInfo.InvariantCulture };
        private static RestSharp.Serializers.XmlSerializer s_xmlSerializer = new RestSharp.Serializers.XmlSerializer() { DateFormat = "yyyy-MM-ddTHH:mm:ssZ" };

        private static Dictionary<string, string> s_wwwRequestHeaders = new Dictionary<string, string>();
        private static Dictionary<string, string> s_pritarelRequestHeaders = new Dictionary<string, string>();
        private static string s_pritarelSessionID = null;
        #endregion

        #region Events

        public delegate void BusyNotificationDelegate(bool busy);
        public static event BusyNotificationDelegate BusyNotification = null;

        #endregion


        #region Public Methods

        /// <summary>
        /// Converts an XML response to the specified type
        /// </summary>
        /// <typeparam name="T">The target type</typeparam>
        /// <param name="response">The XML to convert</param>
        /// <returns>The converted data</returns>
        public static T ConvertResponse<T>(string response)
        {
            try
            {
                // The deserializer takes an IRestResponse, so the raw XML is wrapped in one that
                // carries only Content.
                DummyRestResponse restResponse = new DummyRestResponse() { Content = response };
                return s_xmlDeserializer.Deserialize<T>(restResponse);
            }
            catch (System.Exception)
            {
                // Any parse failure yields default(T), null for reference types, so callers cannot
                // tell bad XML from an empty result.
                return default(T);
            }
        }

        public static void InitialiseServerEnvironment(ServerType serverEnvironment)
        {
            // Resets the active-request count, so requests still in flight when the environment
            // changes will later decrement it below zero.
            s_numActiveRequests = 0;
            ServiceURLs.SetServerEnvironmentInternal(serverEnvironment);

            s_wwwRequestHeaders.Clear();
            s_wwwRequestHeaders.Add("content-type", "application/xml");
            s_pritarelRequestHeaders.Clear();
            s_pritarelRequestHeaders.Add("content-type", "application/pritarel-stream");
            // The function header is overwritten per request with the Pritarel method name before
            // each binary call.
            s_pritarelRequestHeaders.Add("X-PritaRel-Function", string.Empty); //this must be added in the header otherwise pritarel call fails

            // This is a += on a static callback, so each call to this method registers the handler
            // once more.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;
        }


        /// <summary>
        /// Accepts a server certificate only when the platform reported no SSL policy errors.
        /// </summary>
        public static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Retrieves a file from a service using HTTP GET
        /// </summary>
        /// <param name="service">The service to call</param>
        /// <param name="file">The target file</param>
        /// <param name="callback">The callback</param>
        public static void CallServiceMethodUsingGet(ServiceType service, string file, System.Action<bool, string> callback)
        {
            // QueueCall reserves an active slot before enqueuing; when all ten are taken the
            // callback runs synchronously with "QueueFull" and nothing is sent.
            if (!QueueCall(new RequestWrapper(ServiceURLs.GetServiceURL(service, file), null, null, Method.GET, c_defaultTimeoutInSeconds, callback)))
            {
                callback(false, "QueueFull");
            }
            else
            {
                ProcessQueue();
            }
        }

        /// <summary>
        /// Retrieves a file from the CDN using HTTP GET
        /// </summary>
        /// <param name="file">The target file</param>
        /// <param name="callback">The callback</param>
        public static void GetCDNFile(string file, System.Action<bool, string> callback)
        {
            if (!QueueCall(new RequestWrapper(ServiceURLs.GetCDNURL(file), null, null, Method.GET, c_defaultTimeoutInSeconds, callback)))
            {
                callback(false, "QueueFull");
            }
            else
            {
                ProcessQueue();
            }
        }
        /// <summary>
        /// Calls a service method with the specified parameters
        /// </summary>
        /// <param name="service">The service to call</param>
        /// <param name="action">Action being called (service function)</param>
        /// <param name="parameters">Parameters to send</param>
        /// <param name="callback">The method to call with the results</param>
        public static RequestWrapper CallServiceMethod(ServiceType service, string action, object parameters, System.Action<bool, string> callback, int timeoutInSeconds = c_defaultTimeoutInSeconds)
        {
            // The request is returned so the caller can mark it cancelled while it waits in the
            // queue.
            RequestWrapper request = new RequestWrapper(ServiceURLs.GetServiceURL(service, action), null, parameters, Method.POST, timeoutInSeconds, callback);
            if (!QueueCall(request))
            {
                callback(false, "QueueFull");
                return null;
            }
            ProcessQueue();
            return request;
        }

        /// <summary>
        /// Makes a call to the referenced PritarelServerType with the given method and binary data stream
        /// </summary>
        /// <param name="callback">The method to call with the results</param>
        public static RequestWrapper CallPritarelServiceMethod(string method, byte[] data, System.Action<bool, string> callback, PostMethod postMethod = PostMethod.POST, int timeoutInSeconds = c_defaultTimeoutInSeconds)
        {
            // The Pritarel method name goes in the request header, not the URL; a non-null method is
            // what routes SendViaUnityWWW onto the binary path.
            RequestWrapper request = new RequestWrapper(ServiceURLs.GetPritarelURL(), method, data, postMethod == PostMethod.POST ? Method.POST : Method.GET, timeoutInSeconds, callback);
            if (!QueueCall(request))
            {
                callback(false, "QueueFull");
                return null;
            }
            ProcessQueue();
            return request;
        }

        #endregion

        #region Private Methods

        private static Queue<RequestWrapper> s_requestQueue = new Queue<RequestWrapper>();
        private static int s_numActiveRequests = 0;
        private static object s_numActiveRequestsLock = new object();

        /// <summary>
        /// Counts a request as active from the moment it is queued, not when it is sent, so the
        /// limit of ten covers both queued and in-flight requests. Returns false without queuing
        /// when the limit is reached.
        /// </summary>
        private static bool QueueCall(RequestWrapper request)
        {
            bool success = false;

            lock (s_numActiveRequestsLock)
            {
                if (s_numActiveRequests < c_maxActiveRequests)
                {
                    ++s_numActiveRequests;
                    success = true;
                }
            }

            if (success)
            {
                lock (s_requestQueue)
                {
                    s_requestQueue.Enqueue(request);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts at most one request per call. Cancelled requests are reported and skipped until a
        /// live one is found.
        /// </summary>
        private static void ProcessQueue()
        {
            RequestWrapper request = null;
            lock (s_requestQueue)
            {
                while (s_requestQueue.Count > 0)
                {
                    request = s_requestQueue.Dequeue();

                    // A skipped cancelled request releases the active slot it reserved in QueueCall.
                    if (request.Cancelled)
                    {
                        lock (s_numActiveRequestsLock)
                        {
                            --s_numActiveRequests;
                        }
                        request.Callback(false, "Cancelled");
                        request = null;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // If every queued request was cancelled, request is null and nothing is sent.
            if (request != null)
            {
                CoroutineRunner.Instance().StartCoroutine(SendViaUnityWWW(request));
            }
        }

        /// <summary>
        /// Coroutine that sends one request, polls it each frame until done or timed out, maps the
        /// result to a success flag and text for the callback, then releases the active slot and
        /// starts the next queued request.
        /// </summary>
        private static IEnumerator SendViaUnityWWW(RequestWrapper request)
        {
            if (request.Parameters != null)
            {
                // An Pritarel method name selects the binary stream path; otherwise Parameters are
                // serialized as XML for POST.
                if (!string.IsNullOrEmpty(request.PritarelMethod))
                {
                    //Check binary data
                    try
                    {
                        byte[] data = request.Parameters as byte[];
                        if (data == null)
                        {
                            throw new System.Exception("Parameter passed to SendViaUnityWWW is not a byte[]");
                        }

                        // The shared header dictionary is mutated per request, so these values
                        // reflect whichever Pritarel request was built most recently.
                        s_pritarelRequestHeaders["X-PritaRel-Function"] = request.PritarelMethod;

                        // Sends the session ID only once an earlier successful Pritarel response has
                        // provided one.
                        if (s_pritarelSessionID != null)
                        {
                            if (!s_pritarelRequestHeaders.ContainsKey("X-PritaRel-SessionID"))
                            {
                                s_pritarelRequestHeaders.Add("X-PritaRel-SessionID", s_pritarelSessionID);
                            }
                            else
                            {
                                s_pritarelRequestHeaders["X-PritaRel-SessionID"] = s_pritarelSessionID;
                            }
                        }

                        if (request.Method == Method.GET)
                        {
                            request.WWWRequest = new WWW(request.URL, null, s_pritarelRequestHeaders);
                        }
                        else if (request.Method == Method.POST)
                        {
                            request.WWWRequest = new WWW(request.URL, data, s_pritarelRequestHeaders);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // On failure WWWRequest stays null, so after this callback the code below
                        // also reports "Cancelled": the callback fires twice.
                        request.Callback(false, string.Empty);
                    }
                }
                else
                {
                    //Check for xml data
                    try
                    { 
                        if (request.Method == Method.POST)
                        {
                            string payload = s_xmlSerializer.Serialize(request.Parameters);
                            request.WWWRequest = new WWW(request.URL, Encoding.UTF8.GetBytes(payload), s_wwwRequestHeaders);
                        }
                        else if (request.Method == Method.GET)
                        {
                            request.WWWRequest = new WWW(request.URL, null, s_wwwRequestHeaders);
                        }
                    }
                    catch (System.Exception e)
                    {
                        request.Callback(false, string.Empty);
                    }
                }
            }
            else
            {
                try
                {
                    request.WWWRequest = new WWW(request.URL, null, s_wwwRequestHeaders);
                }
                catch (System.Exception e)
                {
                    request.Callback(false, string.Empty);
                }
            }


            bool timeoutFailure = false;
            // Timeout is measured in accumulated frame time, so it runs on scaled game time and
            // pauses if Time.timeScale is zero.
            float timer = 0.0f;
            if (BusyNotification != null)
            {
                BusyNotification(true); //pass callback to busy icon
            }
            while (request.WWWRequest != null && !request.WWWRequest.isDone)
            {
                if (timer > request.TimeoutInSeconds)
                {
                    timeoutFailure = true;
                    break;
                }
                timer += Time.deltaTime;
                yield return null;
            }
            if (BusyNotification != null)
            {
                BusyNotification(false); //terminate busy icon
            }

            string error = null;
            // A null WWW here means construction failed or the request was cleaned up before it
            // finished.
            if (request.WWWRequest == null || timeoutFailure)
            {
                error = timeoutFailure ? "Timeout" : "Cancelled";
                lock (s_numActiveRequestsLock)
                {
                    --s_numActiveRequests;
                }
                request.CleanUp();
                request.Callback(false, error);
                // Releases the slot and pumps the queue so remaining requests are not left
                // waiting.
                ProcessQueue();
                yield break;
            }

            error = request.WWWRequest.error;
            int responseCode = 0;

            if (request.WWWRequest.responseHeaders != null)
            {
                string statusCode;
                if (request.WWWRequest.responseHeaders.TryGetValue("STATUS", out statusCode))
                {
                    // Unity reports the status line as e.g. "HTTP/1.1 404 Not Found"; the second
                    // token, 404, is the code.
                    string[] split = statusCode.Split();
                    if (split.Length > 1)
                    {
                        responseCode = Convert.ToInt32(split[1]);
                    }
                }
            }

            // No parsable status line is treated as failure with an empty reason.
            if (responseCode == 0)
            {
                request.Callback(false, string.Empty);
            }
            else if (responseCode >= 400)
            {
                string reasonCode = string.Empty;
                // 14 is the length of "<ReasonDetail>", so the substring starts right after the
                // opening tag.
                int reasonStartIndex = request.WWWRequest.text.IndexOf("<ReasonDetail>");
                if (reasonStartIndex != -1)
                {
                    int reasonEndIndex = request.WWWRequest.text.IndexOf("</ReasonDetail>", reasonStartIndex + 14);
                    if (reasonEndIndex != -1)
                    {
                        reasonCode = request.WWWRequest.text.Substring(reasonStartIndex + 14, (reasonEndIndex - (reasonStartIndex + 14)));
                    }
                }

                if (string.IsNullOrEmpty(reasonCode))
                {
                    // Fallback when ReasonDetail is absent or empty. 8 is the length of
                    // "<Reason>", so this also assumes the tag has no attributes.
                    reasonStartIndex = request.WWWRequest.text.IndexOf("<Reason");
                    if (reasonStartIndex != -1)
                    {
                        int reasonEndIndex = request.WWWRequest.text.IndexOf("</Reason>", reasonStartIndex + 8);
                        if (reasonEndIndex != -1)
                        {
                            reasonCode = request.WWWRequest.text.Substring(reasonStartIndex + 8, (reasonEndIndex - (reasonStartIndex + 8)));
                        }
                    }
                }

                request.Callback(false, reasonCode);
            }
            else
            {
                string pritarelResult;
                // Responses carrying an X-PritaRel-Result header are Pritarel replies; 0 means
                // success, any other value is a failure.
                if (request.WWWRequest.responseHeaders.TryGetValue("X-PritaRel-Result", out pritarelResult))
                {
                    int resultCode;
                    if (int.TryParse(pritarelResult, out resultCode))
                    {
                        if (resultCode == 0)
                        {
                            string pritarelSessionID;
                            if (request.WWWRequest.responseHeaders.TryGetValue("X-PritaRel-SessionID", out pritarelSessionID))
                            {
                                // Remembers the latest session ID for later Pritarel requests.
                                s_pritarelSessionID = pritarelSessionID;
                            }

                            request.Callback(true, request.WWWRequest.text);
                        }
                        else
                        {
                            request.Callback(false, "Pritarel call failed");
                        }
                    }
                    else
                    {
                        request.Callback(false, "Pritarel parse failed");
                    }
                }
                else
                {
                    // A non-error HTTP response without the Pritarel header is a success with the
                    // body text.
                    request.Callback(true, request.WWWRequest.text);
                }
            }

            lock (s_numActiveRequestsLock)
            {
                --s_numActiveRequests;
            }

            request.CleanUp();

            // Each finished request starts the next queued one, so processing continues without
            // new calls.
            ProcessQueue();
        }
        #endregion
    }
}
