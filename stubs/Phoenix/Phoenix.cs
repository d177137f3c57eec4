// Stand-in for the Phoenix channels client (Socket, Channel, Push, Reply, Message) and the websocket
// factory interface it connects through. The socket really opens its websocket through the given factory
// (url + "/websocket?<params>&vsn=1.0.0", JSON messages {topic, event, payload, ref}); what arrives, from
// any thread, is queued and handled on the main thread each frame (EngineLoop.EarlyTick). A failed or lost
// connection leaves the socket Closed and its channels Errored; a push with no reply in 10 s gets a
// "timeout" reply.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Phoenix
{
    public enum WebsocketState { Connecting, Open, Closing, Closed }

    /// <summary>What a websocket built by a factory reports; the callbacks may come on any thread.</summary>
    public struct WebsocketConfiguration
    {
        public Uri uri;
        public Action<IWebsocket> onOpenCallback;
        public Action<IWebsocket, ushort, string> onCloseCallback;
        public Action<IWebsocket, string> onErrorCallback;
        public Action<IWebsocket, string> onMessageCallback;
    }

    public interface IWebsocket
    {
        WebsocketState state { get; }
        void Connect();
        void Send(string message);
        void Close(ushort? code = null, string message = null);
    }

    public interface IWebsocketFactory
    {
        IWebsocket Build(WebsocketConfiguration config);
    }

    public class Message
    {
        public string topic;
        public string @event;
        public JObject payload;
        public string @ref;

        public override string ToString() =>
            new JObject { ["topic"] = topic, ["event"] = @event, ["payload"] = payload, ["ref"] = @ref }.ToString(Formatting.None);
    }

    public struct Reply
    {
        public enum Status { ok, error, timeout }

        public Status status;
        public JObject response;
    }

    public class Push
    {
        internal readonly Channel channel;
        internal readonly string @event;
        internal readonly JObject payload;
        internal string @ref;
        internal long deadline;

        internal Push(Channel channel, string @event, JObject payload)
        {
            this.channel = channel;
            this.@event = @event;
            this.payload = payload ?? new JObject();
        }

        /// <summary>Null until the server replied (or the push timed out).</summary>
        public Reply? reply { get; internal set; }
    }

    public class Channel
    {
        public enum State { Closed, Errored, Joined, Joining, Leaving }

        public readonly string topic;
        readonly Socket _socket;
        readonly List<Push> _buffer = new List<Push>();
        Push _joinPush;

        internal Channel(Socket socket, string topic)
        {
            _socket = socket;
            this.topic = topic;
        }

        public State state { get; private set; } = State.Closed;

        public Push Join(Dictionary<string, object> payload = null)
        {
            state = State.Joining;
            _joinPush = new Push(this, "phx_join", payload == null ? null : JObject.FromObject(payload));
            if (_socket.state == Socket.State.Open) _socket.Send(_joinPush);
            return _joinPush;
        }

        public Push Leave()
        {
            var push = new Push(this, "phx_leave", null);
            if (state == State.Joined && _socket.state == Socket.State.Open) _socket.Send(push);
            // The channel becomes Closed and is dropped at once, unlike the Phoenix client, which
            // stays Leaving until the leave push is answered or times out.
            state = State.Closed;
            _buffer.Clear();
            _socket.Remove(this);
            return push;
        }

        public Push Push(string @event, Dictionary<string, object> payload = null) =>
            Send(new Push(this, @event, payload == null ? null : JObject.FromObject(payload)));

        public Push PushJson(string @event, JObject payload) => Send(new Push(this, @event, payload));

        /// <summary>Sent at once when joined, else kept until the channel joins.</summary>
        Push Send(Push push)
        {
            if (state == State.Joined && _socket.state == Socket.State.Open) _socket.Send(push);
            else { push.deadline = Socket.Now + Socket.TimeoutMs; _buffer.Add(push); }
            return push;
        }

        internal void OnSocketOpen()
        {
            if (state == State.Joining && _joinPush != null && _joinPush.@ref == null) _socket.Send(_joinPush);
        }

        internal void OnSocketClosed()
        {
            if (state == State.Joined || state == State.Joining) state = State.Errored;
        }

        internal void OnReply(Push push)
        {
            if (push != _joinPush) return;
            if (push.reply.Value.status == Reply.Status.ok)
            {
                state = State.Joined;
                foreach (var p in _buffer) _socket.Send(p);
                _buffer.Clear();
            }
            else state = State.Errored;
        }

        /// <summary>Pushes kept for a join that never came time out too.</summary>
        internal void CheckBuffer(long now)
        {
            foreach (var p in _buffer.Where(p => p.deadline <= now).ToList())
            {
                _buffer.Remove(p);
                p.reply = new Reply { status = Reply.Status.timeout, response = new JObject() };
            }
        }
    }

    public class Socket
    {
        public enum State { Closed, Connecting, Open }

        internal const long TimeoutMs = 10000;
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        internal static long Now => _clock.ElapsedMilliseconds;

        readonly IWebsocketFactory _factory;
        readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
        readonly List<Channel> _channels = new List<Channel>();
        readonly Dictionary<string, Push> _pending = new Dictionary<string, Push>();
        IWebsocket _ws;
        int _ref;
        bool _ticking;

        public Socket(IWebsocketFactory factory)
        {
            _factory = factory;
        }

        public State state { get; private set; } = State.Closed;

        /// <summary>Every message that arrives, replies included.</summary>
        public event Action<Message> OnMsgMessage;

        public void Connect(string url, Dictionary<string, string> parameters)
        {
            if (_ws != null) Disconnect();
            if (!_ticking) { _ticking = true; EngineLoop.EarlyTick += Dispatch; }
            var query = (parameters ?? new Dictionary<string, string>())
                .Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? ""))
                .Append("vsn=1.0.0");
            Uri uri;
            if (!Uri.TryCreate(url.TrimEnd('/') + "/websocket?" + string.Join("&", query), UriKind.Absolute, out uri))
            {
                Debug.LogWarning("Phoenix socket: bad address " + url);
                state = State.Closed;
                return;
            }
            state = State.Connecting;
            IWebsocket ws = null;
            ws = _ws = _factory.Build(new WebsocketConfiguration
            {
                uri = uri,
                onOpenCallback = s => Post(ws, OnOpen),
                onCloseCallback = (s, code, reason) => Post(ws, () => OnClosed(code, reason)),
                onErrorCallback = (s, error) => Post(ws, () => Debug.LogWarning("Phoenix socket error: " + error)),
                onMessageCallback = (s, text) => Post(ws, () => OnText(text))
            });
            ws.Connect();
        }

        public void Disconnect()
        {
            var ws = _ws;
            _ws = null;
            if (ws != null && ws.state != WebsocketState.Closed) ws.Close(1000, "disconnect");
            SetClosed();
        }

        public Channel MakeChannel(string topic)
        {
            var channel = new Channel(this, topic);
            _channels.Add(channel);
            return channel;
        }

        internal void Remove(Channel channel) => _channels.Remove(channel);

        internal void Send(Push push)
        {
            push.@ref = (++_ref).ToString();
            push.deadline = Now + TimeoutMs;
            _pending[push.@ref] = push;
            _ws.Send(new JObject { ["topic"] = push.channel.topic, ["event"] = push.@event, ["payload"] = push.payload, ["ref"] = push.@ref }.ToString(Formatting.None));
        }

        void Post(IWebsocket ws, Action action) => _inbox.Enqueue(() => { if (ws == _ws) action(); });

        /// <summary>
        /// No heartbeat is ever sent, unlike the Phoenix client, which periodically pushes a
        /// heartbeat on the "phoenix" topic to keep the connection alive.
        /// </summary>
        void Dispatch()
        {
            while (_inbox.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            long now = Now;
            foreach (var push in _pending.Values.Where(p => p.deadline <= now).ToList())
                Answer(push, new Reply { status = Reply.Status.timeout, response = new JObject() });
            foreach (var channel in _channels.ToList()) channel.CheckBuffer(now);
        }

        void OnOpen()
        {
            state = State.Open;
            foreach (var channel in _channels.ToList()) channel.OnSocketOpen();
        }

        void OnClosed(ushort code, string reason)
        {
            Debug.LogWarning("Phoenix socket closed (" + code + "): " + reason);
            _ws = null;
            // Nothing here reconnects the socket or rejoins channels, unlike the Phoenix client,
            // which retries the connection with backoff and rejoins errored channels.
            SetClosed();
        }

        void SetClosed()
        {
            state = State.Closed;
            foreach (var channel in _channels.ToList()) channel.OnSocketClosed();
        }

        void OnText(string text)
        {
            JObject o;
            try { o = JObject.Parse(text); }
            catch (JsonException e) { Debug.LogWarning("Phoenix socket: bad message " + e.Message); return; }
            var msg = new Message { topic = (string)o["topic"], @event = (string)o["event"], payload = o["payload"] as JObject ?? new JObject(), @ref = (string)o["ref"] };
            if (msg.@event == "phx_reply" && msg.@ref != null && _pending.TryGetValue(msg.@ref, out var push))
            {
                Reply.Status status;
                if (!Enum.TryParse((string)msg.payload["status"], out status)) status = Reply.Status.error;
                Answer(push, new Reply { status = status, response = msg.payload["response"] as JObject ?? new JObject() });
            }
            else if (msg.@event == "phx_error" || msg.@event == "phx_close")
                foreach (var channel in _channels.Where(c => c.topic == msg.topic).ToList()) channel.OnSocketClosed();
            OnMsgMessage?.Invoke(msg);
        }

        void Answer(Push push, Reply reply)
        {
            _pending.Remove(push.@ref);
            push.reply = reply;
            push.channel.OnReply(push);
        }
    }
}
