/*
 * Adapts .NET's ClientWebSocket to the IWebsocket interface the Phoenix socket uses, building one
 * instance per Build call. Connect starts a receive loop on the thread pool that reports open,
 * each whole message, errors and close through the configuration's callbacks. Send and Close run
 * on the thread pool behind one semaphore, so at most one send or close is in flight. The loop
 * ends on a close frame or an exception, then marks the socket closed, cancels pending work and
 * disposes the socket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Phoenix;

namespace Shared.Scripts.Services.Websockets
{
	/// <summary>
	/// Builds the websockets the Phoenix socket connects through. Each websocket runs on its own
	/// task, so its callbacks come off the main thread; the Phoenix socket queues them.
	/// </summary>
	public class BestHTTPWebsocketFactory : IWebsocketFactory
	{
		public IWebsocket Build(WebsocketConfiguration config)
		{
			return new Websocket(config);
		}

		private class Websocket : IWebsocket
		{
			private readonly WebsocketConfiguration _config;
			private readonly ClientWebSocket _socket = new ClientWebSocket();
			private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
			private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

			private NLogger _logger;
			private NLogger logger
			{
				get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
			}

			public Websocket(WebsocketConfiguration config)
			{
				_config = config;
			}

			/// <summary>
			/// Starts Closed. Connect sets Connecting, Run sets Open or Closed, and Close sets
			/// Closing.
			/// </summary>
			public WebsocketState state { get; private set; } = WebsocketState.Closed;

			public void Connect()
			{
				state = WebsocketState.Connecting;
				Task.Run(Run);
			}

			public void Send(string message)
			{
				// Sends are serialised: a websocket takes one send at a time.
				Task.Run(async () =>
				{
					await _sendLock.WaitAsync();
					try
					{
						var bytes = Encoding.UTF8.GetBytes(message);
						// Sends the whole string as one final text frame. A failure is only logged
						// and the message dropped.
						await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cancel.Token);
					}
					catch (Exception e)
					{
						logger.Warn("Websocket send failed: " + e.Message);
					}
					finally
					{
						_sendLock.Release();
					}
				});
			}

			public void Close(ushort? code = null, string message = null)
			{
				// A second Close, or one after the socket has closed, does nothing.
				if (state == WebsocketState.Closed || state == WebsocketState.Closing)
				{
					return;
				}
				state = WebsocketState.Closing;
				Task.Run(async () =>
				{
					await _sendLock.WaitAsync();
					try
					{
						// With no code, sends a normal closure; a null message becomes empty.
						var status = code.HasValue ? (WebSocketCloseStatus)code.Value : WebSocketCloseStatus.NormalClosure;
						// Sends our close frame without waiting for the peer's reply; the receive
						// loop ends when the peer's close frame arrives.
						await _socket.CloseOutputAsync(status, message ?? string.Empty, _cancel.Token);
					}
					catch (Exception e)
					{
						logger.Warn("Websocket close failed: " + e.Message);
						// Cancelling makes the pending receive throw, so the loop ends and still
						// reports close.
						_cancel.Cancel();
					}
					finally
					{
						_sendLock.Release();
					}
				});
			}

			private async Task Run()
			{
				try
				{
					await _socket.ConnectAsync(_config.uri, _cancel.Token);
				}
				catch (Exception e)
				{
					// A failed connect reports an error and then a close with 1006, just like a
					// dropped connection.
					state = WebsocketState.Closed;
					logger.Warn("Websocket connect to " + _config.uri + " failed: " + e.Message);
					_config.onErrorCallback?.Invoke(this, e.Message);
					_config.onCloseCallback?.Invoke(this, 1006, e.Message);
					return;
				}

				state = WebsocketState.Open;
				_config.onOpenCallback?.Invoke(this);

				// Reads in 16 KiB pieces and gathers them in text until EndOfMessage; a
				// 40,000-byte message takes at least three reads.
				var buffer = new byte[16384];
				var text = new MemoryStream();
				ushort closeCode = (ushort)WebSocketCloseStatus.NormalClosure;
				string closeReason = string.Empty;
				try
				{
					while (true)
					{
						var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancel.Token);
						if (result.MessageType == WebSocketMessageType.Close)
						{
							// Passes on the peer's close status, or normal closure when it sent
							// none.
							closeCode = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
							closeReason = result.CloseStatusDescription ?? string.Empty;
							break;
						}
						text.Write(buffer, 0, result.Count);
						if (!result.EndOfMessage)
						{
							continue;
						}
						// Every non-close message is decoded as UTF-8 text, binary ones included.
						var message = Encoding.UTF8.GetString(text.ToArray());
						text.SetLength(0);
						_config.onMessageCallback?.Invoke(this, message);
					}
				}
				catch (Exception e)
				{
					// A connection lost without a close frame: 1006, as browsers report it.
					closeCode = 1006;
					closeReason = e.Message;
					_config.onErrorCallback?.Invoke(this, e.Message);
				}

				// After the loop, close is reported; then pending sends are cancelled and the
				// socket is disposed.
				state = WebsocketState.Closed;
				_config.onCloseCallback?.Invoke(this, closeCode, closeReason);
				_cancel.Cancel();
				_socket.Dispose();
			}
		}
	}
}
