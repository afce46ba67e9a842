/*
 * Holds the paid items listed under details in an incoming payment message.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Dto;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class PayDetails
    {
        [JsonProperty("items")]
        public List<ReceivedPayedItem> Items { get; set; }
    }
}
