// Stand-in for the Unity engine: WWW, a real download (HTTP through System.Net.Http, file:// from disk) a coroutine can yield on.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task _task;
        private byte[] _bytes = new byte[0];
        private string _error;
        private AssetBundle _assetBundle;
        private bool _bundleRead;

        public WWW(string url)
        {
            this.url = url;
            _task = Download(url);
        }

        private async Task Download(string address)
        {
            try
            {
                var uri = new Uri(address);
                if (uri.IsFile)
                {
                    _bytes = await File.ReadAllBytesAsync(uri.LocalPath).ConfigureAwait(false);
                    return;
                }
                using var response = await client.GetAsync(uri).ConfigureAwait(false);
                _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                _error = e is HttpRequestException h && h.InnerException != null ? h.InnerException.Message : e.Message;
            }
        }

        public string url { get; }
        public bool isDone => _task.IsCompleted;
        /// <summary>
        /// Unity reports fractional download progress; this stub jumps from 0 to 1 on completion.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone;

        // Like Unity, the results are empty until the download is done.
        public string error => isDone ? _error : null;
        public byte[] bytes => isDone ? _bytes : new byte[0];
        /// <summary>
        /// The text is always decoded as UTF-8 with a leading byte-order mark removed; Unity's WWW
        /// takes the charset from the response headers.
        /// </summary>
        public string text => isDone ? new UTF8Encoding(false).GetString(_bytes).TrimStart('\uFEFF') : "";

        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone) return null;
                if (!_bundleRead) { _bundleRead = true; _assetBundle = AssetBundle.FromBytes(_bytes); }
                return _assetBundle;
            }
        }

        // Form encoding: '+' for spaces, %xx (lower-case hex) for reserved and non-ASCII bytes.
        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e) => s == null ? null : HttpUtility.UrlEncode(s, e);
    }
}
