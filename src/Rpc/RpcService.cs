/*
 * Runs the JSON-RPC side of a WebSocket connection. Start hands the socket to a background listen
 * loop, which reads each whole message, deserializes it, dispatches it by method type to
 * RpcMethods and sends back the serialized reply. SendRemains pushes stop-list updates over the
 * same socket outside that loop, so every send goes through one semaphore. The socket field is set
 * only by the listen loop, so SendRemains depends on Start having run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Dto;
using Brarovo.Front.Api.PrideNix.Enums;
using Brarovo.Front.Api.PrideNix.Extension;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services.Helpers;
using Brarovo.Front.Api.PrideNix.WebSocket;

namespace Brarovo.Front.Api.PrideNix.Rpc
{
    public class RpcService
    {
        readonly ILog _log = PluginContext.Log;
        /// <summary>
        /// The fixed JSON-RPC version and id placed on every stop-list push.
        /// </summary>
        private const string DefaultJsonRPC = "2.0";
        private const string DefaultId = "4";
        /// <summary>
        /// Outgoing JSON longer than this many characters is cut to this length in the debug log
        /// only. The full text is still sent.
        /// </summary>
        private const int SubstringLongLogs = 10000;

        /// <summary>
        /// ListenAsync sets this field, and both replies and pushes use it, so a later connection
        /// becomes the target of all later sends.
        /// </summary>
        private System.Net.WebSockets.WebSocket _socket;

        /// <summary>
        /// Replies and stop-list syncs are sent from different threads; a socket takes one send
        /// at a time.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// A method name that MethodType does not know leaves the message's type None, so the
        /// request is still answered "error".
        /// </summary>
        private static readonly JsonSerializerSettings UnknownMethodAsNone = new JsonSerializerSettings
        {
            Error = (sender, args) => args.ErrorContext.Handled = Equals(args.ErrorContext.Member, "method")
        };

        public void Start(object sender = null, ConnectionEventArgs e = null)
        {
            _log.StartMethod();
            // The listen loop runs on a worker thread so that the connection event returns at
            // once.
            Task.Run(() => ListenAsync(e.WebSocket));
            _log.FinishMethod();
        }

        private async Task ListenAsync(System.Net.WebSockets.WebSocket socket)
        {
            _log.StartMethod();
            _socket = socket;
            // The receive buffer holds 8192 bytes. A longer message is put together from several
            // reads.
            var buffer = new byte[8192];
            // One RpcMethods instance serves every request on this connection.
            var rpcMethods = new RpcMethods();

            // Loops while the socket stays open. An error in one message is logged, and the loop
            // goes on to the next message.
            while (socket.State == WebSocketState.Open)
            {
                try
                {
                    // A message bigger than the buffer comes in several frames; they are read up to
                    // the end of the message.
                    var received = new MemoryStream();
                    WebSocketReceiveResult receiveResult;
                    do
                    {
                        receiveResult = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        received.Write(buffer, 0, receiveResult.Count);
                    } while (!receiveResult.EndOfMessage);

                    // A close frame ends listening without sending a reply.
                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    string responseJson = Encoding.UTF8.GetString(received.ToArray());
                    _log.DebugInfo("responseJson is", responseJson);
                    var message = JsonConvert.DeserializeObject<ResponseMessage>(responseJson, UnknownMethodAsNone);

                    _log.DebugInfo($"Received message: {message.Type}");
                    var rpcRequest = await HandleMessageAsync(message, rpcMethods);
                    var replyJson = JsonConvert.SerializeObject(rpcRequest);
                    await Send(replyJson);

                    _log.FinishMethod();
                }
                catch (Exception e)
                {
                    _log.DebugError($"WebSocket error: ", e);
                }
            }
        }

        private async Task Send(string requestJson)
        {
            if (requestJson.Length > SubstringLongLogs)
            {
                _log.StartMethod("requestJson is", requestJson.Substring(0, SubstringLongLogs));
            }
            else
            {
                _log.StartMethod("requestJson is", requestJson);
            }
            
            var bytes = Encoding.UTF8.GetBytes(requestJson);
            await _sendLock.WaitAsync();
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
            _log.FinishMethod();
        }

        private async Task<RpcRequest> HandleMessageAsync(ResponseMessage message, RpcMethods rpc)
        {
            _log.StartMethod();
            try
            {
                // Each reply carries the request's idempotency key. GetTableOrders and PayOrder
                // parse their ids with Guid.Parse, so a malformed id throws, and the catch answers
                // "error".
                switch (message.Type)
                {
                    case MethodType.GetHalls:
                        return RpcRequest.Create(message.IdempotencyKey, rpc.GetHalls(message.IdempotencyKey));
                    case MethodType.GetUsers:
                        return RpcRequest.Create(message.IdempotencyKey, rpc.GetUsers(message.IdempotencyKey));
                    case MethodType.GetLogs:
                        return RpcRequest.Create(message.IdempotencyKey, rpc.GetLogs());
                    
                    case MethodType.GetTableOrders:
                        var tableId = Guid.Parse(message.Params.TableId);
                        var ordersToSend = await rpc.GetTableOrders(tableId, message.IdempotencyKey);
                        return RpcRequest.Create(message.IdempotencyKey, ordersToSend);
                    
                    case MethodType.PayOrder:
                        var orderId = Guid.Parse(message.Params.OrderId);
                        // PayOrder replies before the payment is done, so this await only yields
                        // the acceptance text.
                        var response = await rpc.PayOrder(orderId, message.Params.PaymentInfo, message.Params.Details,message.IdempotencyKey);
                        return RpcRequest.Create(message.IdempotencyKey, response);
          
                    default:
                        _log.Error($"DEFAULT: type is {message.Type}");
                        return RpcRequest.Create(message.IdempotencyKey, "error");
                }
            }
            catch (Exception e)
            {
                _log.DebugError(e);
                ExceptionHelper.Handle(e);
                return RpcRequest.Create(message.IdempotencyKey, "error");
            }
            finally
            {
                _log.FinishMethod();
            }
        }

        /// <summary>
        /// Pushes a stop-list sync holding a single remains list as a JSON-RPC request over the
        /// current socket.
        /// </summary>
        internal async Task SendRemains(RemainsList remainsList)
        {
            _log.StartMethod();
            var requestJson = JsonConvert.SerializeObject(new RequestMessage
            {
                Id = DefaultId,
                Jsonrpc = DefaultJsonRPC,
                Type = MethodType.SyncStopList,
                Params = new List<RemainsList> { remainsList }
            });

            await Send(requestJson);
            _log.FinishMethod();
        }
    }
}
