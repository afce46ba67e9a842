/*
 * Reads one product from a remains payload: its id and whether it is allowed for sale.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Remains
{
    public class ProductRemain
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("allowedForSale")]
        public bool AllowedForSale { get; set; }
    }
}
