/*
 * Represents one modifier attached to an order item, written to JSON with its product id, name,
 * price, amount, result sum and group id.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class ItemModifier
    {
        /// <summary>
        /// Argument order differs from the property layout: price, then amount, then result sum,
        /// then group id.
        /// </summary>
        public ItemModifier(Guid productId, string name, decimal price, decimal amount, decimal resultSum,Guid? groupId)
        {
            ProductId = productId;
            Name = name;
            Price = price;
            Amount = amount;
            ResultSum = resultSum;
            GroupId = groupId;
        }

        [JsonProperty("id")]
        public Guid ProductId { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("resultSum")]
        public decimal ResultSum { get; set; }
        
        /// <summary>
        /// Nullable, so a modifier may carry no group id.
        /// </summary>
        [JsonProperty("groupId")]
        public Guid? GroupId { get; set; }
        
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
}
