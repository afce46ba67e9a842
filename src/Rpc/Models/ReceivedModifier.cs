/*
 * Reads a modifier of an incoming paid item; price, amount and result sum are integers here,
 * whereas the outgoing ItemModifier uses decimals.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class ReceivedModifier
    {
        [JsonProperty("id")]
        public Guid ProductId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("price")]
        public int Price { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("resultSum")]
        public int ResultSum { get; set; }

        /// <summary>
        /// Null when the JSON has no group id.
        /// </summary>
        [JsonProperty("groupId")]
        public Guid? GroupId { get; set; }
    }
}
