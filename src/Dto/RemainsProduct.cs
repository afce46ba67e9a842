/*
 * Pairs a product Guid with a sold-out flag, serialized under the keys "id" and "soldOut".
 */
using Newtonsoft.Json;

using System;

namespace Brarovo.Front.Api.PrideNix.Dto
{
    public class RemainsProduct
    {
        [JsonProperty("id")]
        public Guid ProductId { get; set; }

        [JsonProperty("soldOut")]
        public bool SoldOut { get; set; }
    }
}
