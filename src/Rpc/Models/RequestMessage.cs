/*
 * Incoming message whose params field is a list of RemainsList entries.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Dto;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class RequestMessage : BaseMessage
    {
        [JsonProperty("params")]
        public List<RemainsList> Params { get; set; }
    }
}
