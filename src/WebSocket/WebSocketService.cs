/*
 * Keeps one client WebSocket, sent with a configured auth header, connected to a configured
 * address and reconnects it when it drops. Start opens the socket, then a background loop calls
 * CheckConnection every second. When the socket is neither open nor connecting, that check raises
 * Disconnected, which stops the old socket, and then opens a new one. Connected and Disconnected
 * fire only when the isPreviousConnected flag changes, so rpcService.Start runs once per new
 * connection.
 */
using System;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.PrideNix.Extension;
using Brarovo.Front.Api.PrideNix.Rpc;
using Brarovo.Front.Api.PrideNix.Services.Helpers;

namespace Brarovo.Front.Api.PrideNix.WebSocket
{
    public class WebSocketService : IDisposable
    {
        private readonly string authHeaderName;
        private readonly string authHeaderValue;
        private readonly Uri webSocketUri;
        private readonly string errorMessage = "Something went wrong in Websocket service.";
        /// <summary>
        /// Passed to the socket options, so the socket sends keep-alive frames every 120 seconds.
        /// </summary>
        private readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(120);
        private ClientWebSocket websocket;
        /// <summary>
        /// Last state reported through the events; it gates both OnConnected and OnDisconnected.
        /// </summary>
        private bool isPreviousConnected;
        private CancellationTokenSource cancelTokenSource;
        /// <summary>
        /// Reassigned by each StartWebSocket; the polling loop and CheckConnection read this field,
        /// so after a reconnect they check the new, uncancelled token instead of the one cancelled
        /// by StopWebSocket.
        /// </summary>
        private CancellationToken cancelToken;
        private readonly ILog _log = PluginContext.Log;

        public WebSocketService(RpcService rpcService)
        {
            webSocketUri = new Uri(PluginConfigSettings.WebSocketAddress);
            authHeaderName = PluginConfigSettings.AuthHeaderName;
            authHeaderValue = PluginConfigSettings.AuthHeaderValue;
            // A reported connection starts the RPC service, and a reported drop stops and disposes
            // the current socket before CheckConnection opens a new one.
            Connected += rpcService.Start;
            Disconnected += StopWebSocket;
        }

        public event EventHandler<ConnectionEventArgs> Connected;
        private event EventHandler Disconnected;

        public System.Net.WebSockets.WebSocket GetWebSocket()
        {
            return websocket;
        }

        public void Start()
        {
            StartWebSocket();
            StartExecuteTasks();
        }

        public void Dispose()
        {
            StopWebSocket();
            cancelTokenSource.Dispose();
        }

        private void StartWebSocket()
        {
            try
            {
                _log.StartMethod();
                websocket = new ClientWebSocket();
                websocket.Options.SetRequestHeader(authHeaderName, authHeaderValue);
                websocket.Options.KeepAliveInterval = KeepAliveInterval;

                cancelTokenSource = new CancellationTokenSource();
                cancelToken = cancelTokenSource.Token;
                // Blocks the caller until the handshake ends; a failed connect throws into the
                // catch below, leaving a socket that is not open, which CheckConnection later
                // retries.
                websocket.ConnectAsync(webSocketUri, cancelToken).Wait();
                if (websocket.State == WebSocketState.Open)
                {
                    _log.DebugInfo("Connected");
                    OnConnected(this, websocket);
                }
                _log.FinishMethod();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Handle(ex);
                ExceptionHelper.ShowUiNotification(errorMessage);
            }
        }

        private void StopWebSocket(object sender = null, EventArgs e = null)
        {
            try
            {
                _log.StartMethod();
                if (websocket is null) return;
                CancelExecutingTasks();
                // A socket still in the handshake is aborted; any other socket gets a normal close
                // that is waited for before disposal.
                if (websocket.State == WebSocketState.Connecting)
                {
                    websocket.Abort();
                }
                else
                {
                    websocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
                }
                websocket.Dispose();
                _log.FinishMethod();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Handle(ex);
                ExceptionHelper.ShowUiNotification(errorMessage);
            }
        }

        private void CancelExecutingTasks()
        {
            _log.StartMethod();
            // The polling loop stops at its next token check unless StartWebSocket has by then
            // replaced cancelToken with a fresh one.
            cancelTokenSource.Cancel();
            _log.FinishMethod();
        }

        private void StartExecuteTasks()
        {
            _log.StartMethod("Start CheckConnection");
            Task.Run(async () =>
            {
                while (true)
                {
                    // Throws OperationCanceledException, which ends the background task after
                    // Dispose.
                    cancelToken.ThrowIfCancellationRequested();
                    CheckConnection();
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }, cancelToken);
            _log.FinishMethod();
        }

        private void CheckConnection()
        {
            // Seconds to wait before the next pass: 10 while the machine is offline, 5 after a
            // reconnect attempt, 0 once the socket is open or connecting.
            int reconnectTimer;
            bool isConnected;
            do
            {
                cancelToken.ThrowIfCancellationRequested();
                if (!CheckIsNetworkConnected())
                {
                    isConnected = false;
                    _log.DebugInfo("PC network disconnected");
                    reconnectTimer = 10;
                }
                else if (websocket.State != WebSocketState.Open
                         && websocket.State != WebSocketState.Connecting)
                {
                    isConnected = false;
                    reconnectTimer = 5;
                    _log.DebugInfo($"WebSocket connection status: '{websocket.State}'");
                    OnDisconnected(this, EventArgs.Empty);
                    _log.DebugInfo($"Trying to reconnect...");
                    StartWebSocket();
                }
                else
                {
                    reconnectTimer = 0;
                    // While the socket is still connecting, isConnected stays false and the wait
                    // is 0, so the do-loop repeats at once until the state changes.
                    isConnected = websocket.State == WebSocketState.Open;
                }
                // Blocks this pass; the outer loop's one-second delay starts only after
                // CheckConnection returns.
                Task.Delay(TimeSpan.FromSeconds(reconnectTimer)).Wait();
            } while (!isConnected);
        }

        /// <summary>
        /// Windows wininet call that reports whether the machine has a network connection; the
        /// returned flags are not used.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        private bool CheckIsNetworkConnected()
        {
            int flags;
            return InternetGetConnectedState(out flags, 0);
        }

        private void OnConnected(object sender, System.Net.WebSockets.WebSocket webSocket)
        {
            _log.StartMethod();
            // The flag makes Connected fire only on a change from disconnected to connected, so
            // rpcService.Start runs once per successful connection and not again while the socket
            // stays open.
            if (isPreviousConnected) return;
            isPreviousConnected = true;

            var connectionEventArgs = new ConnectionEventArgs { WebSocket = webSocket };
            Connected?.Invoke(sender, connectionEventArgs);
            _log.FinishMethod();
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            _log.StartMethod();
            // A drop found before any connection was reported does not raise Disconnected, so
            // StopWebSocket is not called for it.
            if (!isPreviousConnected) return;
            isPreviousConnected = false;

            Disconnected?.Invoke(sender, e);
            _log.FinishMethod();
        }
    }
}
