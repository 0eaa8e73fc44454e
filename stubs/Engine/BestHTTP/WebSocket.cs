// Stand-in for BestHTTP 1.x's WebSocket: hands on to System.Net.WebSockets.ClientWebSocket, callbacks run on the engine loop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }

        public string Message { get; internal set; }
    }

    public class HTTPRequest
    {
        public Uri Uri { get; internal set; }

        /// <summary>Set when the server answered the upgrade with an HTTP status.</summary>
        public HTTPResponse Response { get; internal set; }
    }
}

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);

    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);

    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);

    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);

    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;

        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly object sendLock = new object();
        private Task sending = Task.CompletedTask;
        private bool opened;
        private bool closed;

        public HTTPRequest InternalRequest { get; private set; }

        /// <summary>True from the OnOpen callback until the socket closes (as seen on the loop).</summary>
        public bool IsOpen
        {
            get { return opened && !closed; }
        }

        public WebSocket(Uri uri)
        {
            InternalRequest = new HTTPRequest { Uri = uri };
        }

        public void Open()
        {
            Uri uri = InternalRequest.Uri;
            string scheme = uri.Scheme == "https" ? "wss" : uri.Scheme == "http" ? "ws" : uri.Scheme;
            string address = scheme + "://" + uri.Authority + uri.PathAndQuery;
            // Connects to the address that WebHost.Redirect gives for the URI, not to the URI
            // itself as BestHTTP does. A null result raises OnError with a "Cannot resolve
            // destination host" exception.
            Task.Run(() => Run(WebHost.Redirect(address)));
        }

        public void Send(byte[] buffer)
        {
            if (!IsOpen || buffer == null)
            {
                return;
            }
            byte[] copy = (byte[])buffer.Clone();
            lock (sendLock)
            {
                sending = sending.ContinueWith(_ => socket.SendAsync(new ArraySegment<byte>(copy), WebSocketMessageType.Binary, true, CancellationToken.None)).Unwrap();
            }
        }

        /// <summary>Sends the close frame; OnClosed follows when the server answers it.</summary>
        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }
            lock (sendLock)
            {
                sending = sending.ContinueWith(_ => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", CancellationToken.None)).Unwrap();
            }
        }

        private async Task Run(Uri target)
        {
            try
            {
                if (target == null)
                {
                    throw new WebSocketException("Cannot resolve destination host");
                }
                socket.Options.Proxy = null;
                socket.Options.CollectHttpResponseDetails = true;
                await socket.ConnectAsync(target, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                int status = (int)socket.HttpStatusCode;
                EngineLoop.Post(() =>
                {
                    if (status != 0)
                    {
                        InternalRequest.Response = new HTTPResponse { StatusCode = status, Message = e.Message };
                    }
                    closed = true;
                    OnError?.Invoke(this, e);
                });
                return;
            }
            EngineLoop.Post(() =>
            {
                opened = true;
                OnOpen?.Invoke(this);
            });
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        ushort code = (ushort)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                        string reason = result.CloseStatusDescription ?? "";
                        if (socket.State == WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        }
                        EngineLoop.Post(() =>
                        {
                            closed = true;
                            OnClosed?.Invoke(this, code, reason);
                        });
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        EngineLoop.Post(() => OnBinary?.Invoke(this, data));
                    }
                    else
                    {
                        string text = Encoding.UTF8.GetString(data);
                        EngineLoop.Post(() => OnMessage?.Invoke(this, text));
                    }
                }
            }
            catch (Exception e)
            {
                EngineLoop.Post(() =>
                {
                    if (!closed)
                    {
                        closed = true;
                        OnError?.Invoke(this, e);
                    }
                });
            }
        }
    }
}
