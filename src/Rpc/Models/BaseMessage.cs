/*
 * Shared envelope fields of incoming JSON-RPC messages; subclasses add their own params.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Enums;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class BaseMessage
    {
        [JsonProperty("jsonrpc")]
        public string Jsonrpc { get; set; }

        /// <summary>
        /// Stays None when the JSON has no method field.
        /// </summary>
        [JsonProperty("method")]
        public MethodType Type { get; set; } = MethodType.None;
        
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("idempotencyKey")]
        public string IdempotencyKey { get; set; }
    }
}
