/*
 * Reads one paid item from an incoming payment's details: product id, name, integer price, amount
 * and result sum, and its modifiers as ReceivedModifier entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class ReceivedPayedItem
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

        [JsonProperty("modifiers")]
        public List<ReceivedModifier> Modifiers { get; set; }
    }
}
