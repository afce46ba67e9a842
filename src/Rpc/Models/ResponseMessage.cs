/*
 * Incoming message whose params carry order, payment and table data.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class ResponseMessage : BaseMessage
    {
        [JsonProperty("params")]
        public ResponseParams Params { get; set; }
    }
}
