using System;
using System.Collections.Generic;
using System.Net;
using RestSharp;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace OnlineServices
{
    /// <summary>
    /// Holds one pending call. Cancel marks it and disposes the WWW request, which is set to null
    /// so a repeated CleanUp does nothing.
    /// </summary>
    public class RequestWrapper
    {
        public string URL;
        public object Parameters;
        public Method Method;

        public Action<bool, string> Callback;

        public int TimeoutInSeconds;

        public UnityEngine.WWW WWWRequest;

        public bool Cancelled;

        public string PritarelMethod;

        /// <summary>
        /// A new wrapper is not cancelled and has no WWW request until one is assigned.
        /// </summary>
        public RequestWrapper(string url, string pritarelMethod, object paramaters, Method method, int timeoutInSeconds, Action<bool, string> callback)
        {
            URL = url;
            Parameters = paramaters;
            Method = method;
            Callback = callback;
            TimeoutInSeconds = timeoutInSeconds;
            Cancelled = false;
            WWWRequest = null;
            PritarelMethod = pritarelMethod;
        }

        public void Cancel()
        {
            // Set before CleanUp, so the wrapper reads as cancelled even when there was no request
            // to dispose.
            Cancelled = true;
            CleanUp();
        }

        public void CleanUp()
        {
            if (WWWRequest != null)
            {
                WWWRequest.Dispose();
                WWWRequest = null;
            }
        }
    }

    /// <summary>
    /// A plain holder that implements IRestResponse with settable properties; it has no behaviour
    /// of its own.
    /// </summary>
    public class DummyRestResponse : IRestResponse
    {
        public string Content { get; set; }

        public string ContentEncoding { get; set; }

        public long ContentLength { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// Cookies and Headers are null until set.
        /// </summary>
        public IList<RestResponseCookie> Cookies { get; set; }

        public Exception ErrorException { get; set; }

        public string ErrorMessage { get; set; }

        public IList<Parameter> Headers { get; set; }

        public byte[] RawBytes { get; set; }

        public IRestRequest Request { get; set; }

        /// <summary>
        /// A plain property here that does not follow StatusCode or ResponseStatus, so whoever
        /// fills this in sets each one.
        /// </summary>
        public bool IsSuccessful { get; set; }

        public Version ProtocolVersion { get; set; }

        public ResponseStatus ResponseStatus { get; set; }

        public Uri ResponseUri { get; set; }

        public string Server { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public string StatusDescription { get; set; }
    }
}
