// Stand-in for the engine's WWW: a request of a URL (http(s) through HttpClient: a GET, or a POST
// of the data given, with the headers given; file:// from the disk) that runs in the background;
// isDone turns true when it has ended, with the bytes, the response headers (the status line
// under "STATUS") or the error. UnEscapeURL undoes URL escaping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient();

        private readonly string m_url;
        private readonly Task m_download;
        private byte[] m_bytes;
        private string m_error;
        private Dictionary<string, string> m_responseHeaders;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_url = url;
            Dictionary<string, string> requestHeaders = headers == null ? null : new Dictionary<string, string>(headers);
            m_download = Task.Run(() => Download(postData, requestHeaders));
        }

        private async Task Download(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri = new Uri(m_url);
                if (uri.IsFile)
                {
                    m_bytes = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
                {
                    if (postData != null)
                        request.Content = new ByteArrayContent(postData);
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> header in headers)
                        {
                            if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                                request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
                    {
                        m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                            responseHeaders[header.Key] = string.Join(", ", header.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                            responseHeaders[header.Key] = string.Join(", ", header.Value);
                        m_responseHeaders = responseHeaders;
                        if (!response.IsSuccessStatusCode)
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
        }

        /// <summary>The response's headers, with the status line under "STATUS"; empty until done.</summary>
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                if (!isDone || m_responseHeaders == null)
                    return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                return m_responseHeaders;
            }
        }

        public bool isDone
        {
            get { return m_download.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? m_error : null; }
        }

        public byte[] bytes
        {
            get { return isDone && m_bytes != null ? m_bytes : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        /// <summary>
        /// An empty body, so a running download still completes and keeps its result; Unity's
        /// Dispose aborts the request.
        /// </summary>
        public void Dispose()
        {
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
