// Stand-in helper (not a Unity type): sends HTTP requests for outside hosts to the stand-in server
// named by the environment variable STUBS_HTTP_SERVER (e.g. http://127.0.0.1:5080); unset: unchanged.
using System;
using System.Net.Http;

namespace Stubs
{
    public static class StubHttp
    {
        public const string OriginalHostHeader = "X-Original-Host";
        static HttpClient _client;

        public static HttpClient Client => _client ??= new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        static Uri Server()
        {
            var s = Environment.GetEnvironmentVariable("STUBS_HTTP_SERVER");
            return string.IsNullOrWhiteSpace(s) ? null : new Uri(s.TrimEnd('/') + "/");
        }

        /// <summary>The address a request for u really goes to: the stand-in server for non-loopback hosts.</summary>
        public static Uri Rewrite(Uri u)
        {
            var server = Server();
            if (server == null || u == null || !u.IsAbsoluteUri || u.IsLoopback) return u;
            var b = new UriBuilder(server) { Path = u.AbsolutePath, Query = u.Query.TrimStart('?') };
            return b.Uri;
        }
        public static Uri Rewrite(string url) => Rewrite(new Uri(url));

        /// <summary>A request for u, rewritten, carrying X-Original-Host when it was redirected.</summary>
        public static HttpRequestMessage Request(HttpMethod method, Uri u)
        {
            var target = Rewrite(u);
            var req = new HttpRequestMessage(method, target);
            if (!ReferenceEquals(target, u) && target != u) req.Headers.TryAddWithoutValidation(OriginalHostHeader, u.Host);
            return req;
        }
    }
}
