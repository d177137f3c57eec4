// Stand-in for BestHTTP's HTTPRequest, HTTPResponse and HTTPMethods: a real HTTP request made on a
// background task through Stubs.StubHttp (so STUBS_HTTP_SERVER redirects outside hosts), finished on
// the main thread at the start of a frame, where Response/Exception/State are set and the callback runs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get = 0, Head = 1, Post = 2, Put = 3, Delete = 4, Patch = 5, Merge = 6, Options = 7 }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>A request; as an IEnumerator it keeps a coroutine waiting until it has finished.</summary>
    public class HTTPRequest : IEnumerator
    {
        static readonly ConcurrentQueue<(HTTPRequest request, HTTPResponse response, Exception error, int generation)> _finished =
            new ConcurrentQueue<(HTTPRequest, HTTPResponse, Exception, int)>();
        static int _generation;

        static HTTPRequest()
        {
            // Requests still in flight when the engine is reset belong to the old world: dropped.
            EngineLoop.ResetHooks += () => _generation++;
        }

        readonly Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        int _sentGeneration;

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public byte[] RawData { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsDone => State >= HTTPRequestStates.Finished;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }
        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public void AddHeader(string name, string value)
        {
            if (!_headers.TryGetValue(name, out var list)) _headers[name] = list = new List<string>();
            list.Add(value);
        }

        public void SetHeader(string name, string value) => _headers[name] = new List<string> { value };

        public HTTPRequest Send()
        {
            if (State != HTTPRequestStates.Initial) return this;
            State = HTTPRequestStates.Queued;
            _sentGeneration = _generation;
            EngineLoop.EarlyTick -= Pump;
            EngineLoop.EarlyTick += Pump;
            Task.Run(Fetch);
            return this;
        }

        public void Abort()
        {
            if (IsDone) return;
            Finish(null, new OperationCanceledException("Request aborted"), HTTPRequestStates.Aborted);
        }

        static HttpMethod ToHttpMethod(HTTPMethods m)
        {
            switch (m)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                case HTTPMethods.Options: return HttpMethod.Options;
                case HTTPMethods.Merge: return new HttpMethod("MERGE");
                default: return HttpMethod.Get;
            }
        }

        async Task Fetch()
        {
            HTTPResponse response = null;
            Exception error = null;
            try
            {
                using (var req = Stubs.StubHttp.Request(ToHttpMethod(MethodType), Uri))
                {
                    if (RawData != null) req.Content = new ByteArrayContent(RawData);
                    foreach (var h in _headers)
                    {
                        if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            if (req.Content == null) req.Content = new ByteArrayContent(new byte[0]);
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var cts = new System.Threading.CancellationTokenSource(Timeout))
                    using (var resp = await Stubs.StubHttp.Client.SendAsync(req, cts.Token).ConfigureAwait(false))
                    {
                        var data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in resp.Headers) headers[h.Key] = new List<string>(h.Value);
                        foreach (var h in resp.Content.Headers) headers[h.Key] = new List<string>(h.Value);
                        response = new HTTPResponse((int)resp.StatusCode, resp.ReasonPhrase, data, headers);
                    }
                }
            }
            catch (Exception e) { error = e; }
            _finished.Enqueue((this, response, error, _sentGeneration));
        }

        /// <summary>Finishes, on the main thread, the requests whose answers have arrived.</summary>
        static void Pump()
        {
            int n = _finished.Count;
            while (n-- > 0 && _finished.TryDequeue(out var f))
            {
                if (f.generation != _generation || f.request.IsDone) continue;
                // Every cancellation ends as TimedOut; this stub never sets ConnectionTimedOut,
                // which BestHTTP uses when the connection itself is not made within its connect
                // timeout.
                var state = f.response != null ? HTTPRequestStates.Finished
                    : f.error is TaskCanceledException ? HTTPRequestStates.TimedOut : HTTPRequestStates.Error;
                f.request.Finish(f.response, f.error, state);
            }
        }

        void Finish(HTTPResponse response, Exception error, HTTPRequestStates state)
        {
            Response = response;
            Exception = error;
            State = state;
            if (Callback == null) return;
            try { Callback(this, response); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // IEnumerator: a coroutine yielding this request resumes once it has finished.
        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
    }

    public class HTTPResponse
    {
        string _text;

        public int StatusCode { get; }
        public string Message { get; }
        public byte[] Data { get; }
        public Dictionary<string, List<string>> Headers { get; }
        /// <summary>
        /// BestHTTP's IsSuccess also counts 304 Not Modified as a success; this stub counts only
        /// 2xx codes.
        /// </summary>
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public string DataAsText => _text ??= Data == null ? string.Empty : Encoding.UTF8.GetString(Data);

        internal HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data;
            Headers = headers;
        }

        public string GetFirstHeaderValue(string name) =>
            Headers != null && Headers.TryGetValue(name, out var v) && v.Count > 0 ? v[0] : null;
    }
}
