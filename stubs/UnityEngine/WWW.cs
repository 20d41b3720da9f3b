// Stand-in for the engine's WWW: a download of a URL (http(s) through HttpClient, file:// from the
// disk) that runs in the background; isDone turns true when it has ended, with the bytes or the
// error. UnEscapeURL undoes URL escaping.
using System;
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

        public WWW(string url)
        {
            m_url = url;
            m_download = Task.Run(() => Download());
        }

        private async Task Download()
        {
            try
            {
                Uri uri = new Uri(m_url);
                if (uri.IsFile)
                {
                    m_bytes = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                using (HttpResponseMessage response = await s_client.GetAsync(uri).ConfigureAwait(false))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
        }

        public string url
        {
            get { return m_url; }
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

        public void Dispose()
        {
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
