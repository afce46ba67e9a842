/*
 * Describes a combo in an order for JSON output: its id, source action and program identifiers, a
 * whole-number amount, a decimal price and a map of order root items by groups.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Combo
    {
        /// <summary>
        /// Stores each argument as given with no checks; the dictionary is kept by reference, so
        /// later changes by the caller appear in the serialized combo.
        /// </summary>
        public Combo(
            Guid id,
            Guid sourceActionId,
            Guid programId,
            int amount,
            decimal price,
            Dictionary<Guid, Guid> orderRootItemsByGroups)
        {
            Id = id;
            SourceActionId = sourceActionId;
            ProgramId = programId;
            Amount = amount;
            Price = price;
            OrderRootItemsByGroups = orderRootItemsByGroups;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }
        
        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }
        
        [JsonProperty("programId")]
        public Guid ProgramId { get; set; }
        
        [JsonProperty("amount")]
        public int Amount { get; set; }
        
        [JsonProperty("price")]
        public decimal Price { get; set; }
        
        [JsonProperty("orderRootItemsByGroups")]
        public Dictionary<Guid, Guid> OrderRootItemsByGroups { get; set; }
    }
}
