/*
 * Holds one entry of the cooking-places reply, mapping the server's id, name and placeType fields
 * onto product and place type identifiers.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.BrarovoApi
{
    public class ProductCookingPlace
    {
        [JsonProperty("id")]
        public Guid ProductId { get; set; }
        
        [JsonProperty("name")]
        public string ProductName { get; set; }

        [JsonProperty("placeType")]
        public Guid CookingPlaceTypeId { get; set; }
    }
}
