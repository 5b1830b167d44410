// Stand-in for Unity's WWW: a real HTTP GET (or a local file read) done synchronously with a 2 s timeout; setting GAME_CHECKIP_URL replaces "http://checkip.example" in the URL.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Each construction does the whole request at once: an http or https URL is fetched, and
    /// anything else is read as a file path. A failure sets error to a message and leaves bytes
    /// either empty or holding the error response body.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        private const string CheckIpBase = "http://checkip.example";
        private static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };

        private readonly byte[] m_Bytes = new byte[0];
        private readonly string m_Error;

        public WWW(string url)
        {
            string replacement = Environment.GetEnvironmentVariable("GAME_CHECKIP_URL");
            if (!string.IsNullOrEmpty(replacement) && url.StartsWith(CheckIpBase, StringComparison.OrdinalIgnoreCase))
            {
                url = replacement.TrimEnd('/') + url.Substring(CheckIpBase.Length);
            }
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
                    {
                        // Reserved names never resolve.
                        m_Error = "Cannot resolve destination host";
                        return;
                    }
                    using (HttpResponseMessage response = s_Client.GetAsync(uri).GetAwaiter().GetResult())
                    {
                        m_Bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                else
                {
                    string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
                    m_Bytes = File.ReadAllBytes(path);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException || e is IOException || e is UnauthorizedAccessException || e is UriFormatException)
            {
                m_Error = e is System.Threading.Tasks.TaskCanceledException ? "Request timeout" : e.Message;
            }
        }

        public string error => m_Error;

        public string text => Encoding.UTF8.GetString(m_Bytes);

        public byte[] bytes => m_Bytes;

        // The request is done in the constructor.
        public override bool keepWaiting => false;
    }
}
