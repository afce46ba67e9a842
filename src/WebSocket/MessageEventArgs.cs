/*
 * Event data carrying a single WebSocket message as raw bytes.
 */
using System;

namespace Brarovo.Front.Api.PrideNix.WebSocket
{
    public class MessageEventArgs : EventArgs
    {
        public byte[] Message { get; set; }
    }
}
