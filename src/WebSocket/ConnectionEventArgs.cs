/*
 * Event data carrying the WebSocket that a connection event refers to.
 */
using System;
using System.Net.WebSockets;

namespace Brarovo.Front.Api.PrideNix.WebSocket
{
    public class ConnectionEventArgs : EventArgs
    {
        public System.Net.WebSockets.WebSocket WebSocket { get; set; }
    }
}
