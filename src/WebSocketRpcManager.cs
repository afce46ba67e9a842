/*
 * Holds one shared instance that is created lazily. StartServices creates an RpcService and a
 * WebSocketService built on it, then starts the WebSocketService. It must run before Dispose is
 * called or RpcService is read.
 */
using System;
using Brarovo.Front.Api.PrideNix.Rpc;
using Brarovo.Front.Api.PrideNix.WebSocket;

namespace Brarovo.Front.Api.PrideNix
{
    public class WebSocketRpcManager : IDisposable
    {
        private static WebSocketRpcManager _current;
        public static WebSocketRpcManager Current => _current ?? (_current = new WebSocketRpcManager());

        private WebSocketService _webSocketService;
        private RpcService _rpcService;
        public RpcService RpcService => _rpcService;

        public void StartServices()
        {
            _rpcService = new RpcService();
            _webSocketService = new WebSocketService(_rpcService);
            _webSocketService.Start();
        }

        public void Dispose()
        {
            _webSocketService.Dispose();
        }
    }
}
