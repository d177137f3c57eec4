// Stand-in for the Unity engine's WWW: a real HTTP request (GET, or POST with a form or bytes) made
// on a background task through Stubs.StubHttp, so STUBS_HTTP_SERVER redirects outside hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Starts the request from the constructor on a background task. Fetch fills in the body, the
    /// upper-cased response headers and the error, and sets the volatile _done flag last. Until
    /// that flag is set, every getter returns empty or null values, so a coroutine that yields on
    /// the object keeps waiting through keepWaiting.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool _done;
        byte[] _bytes = new byte[0];
        string _error;
        Texture2D _texture;

        public string url { get; }
        public bool isDone => _done;
        /// <summary>
        /// Only 0 or 1 here, where Unity reports the fraction downloaded so far.
        /// </summary>
        public float progress => _done ? 1f : 0f;
        public float uploadProgress => _done ? 1f : 0f;
        public override bool keepWaiting => !_done;
        public string error => _done ? _error : null;
        public byte[] bytes => _done ? _bytes : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public int bytesDownloaded => bytes.Length;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        /// <summary>A blank texture of the image's size; 8x8 (the engine's error image) when the data is no PNG or JPEG.</summary>
        public Texture2D texture
        {
            get
            {
                if (!_done) return new Texture2D(8, 8);
                if (_texture == null) { _texture = new Texture2D(8, 8); _texture.LoadImage(_bytes); }
                return _texture;
            }
        }
        /// <summary>
        /// Gives an empty clip carrying only the URL as its name, where Unity decodes the
        /// downloaded audio.
        /// </summary>
        public AudioClip GetAudioClip() => new AudioClip { name = url };

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(postData, headers));
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (string.IsNullOrEmpty(url)) throw new ArgumentException("URL is empty");
                var uri = new Uri(url);
                if (uri.IsFile) { _bytes = File.ReadAllBytes(uri.LocalPath); return; }
                using (var req = Stubs.StubHttp.Request(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
                {
                    if (postData != null) req.Content = new ByteArrayContent(postData);
                    var all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    if (postData != null) all["Content-Type"] = "application/x-www-form-urlencoded";
                    if (headers != null) foreach (var h in headers) all[h.Key] = h.Value;
                    foreach (var h in all)
                        if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var resp = await Stubs.StubHttp.Client.SendAsync(req).ConfigureAwait(false))
                    {
                        _bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var h in resp.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        foreach (var h in resp.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        responseHeaders["STATUS"] = $"HTTP/1.1 {(int)resp.StatusCode} {resp.ReasonPhrase}";
                        if (!resp.IsSuccessStatusCode) _error = $"{(int)resp.StatusCode} {resp.ReasonPhrase}";
                    }
                }
            }
            catch (Exception e) { _error = e.InnerException?.Message ?? e.Message; }
            finally { _done = true; }
        }

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
        /// <summary>
        /// Does nothing here, where Unity's Dispose aborts the request and frees it.
        /// </summary>
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<string> _fields = new List<string>();
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public void AddField(string fieldName, string value) => _fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields));
    }
}
