/*
 * Wraps the products array of a remains payload as a list of ProductRemain entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Remains
{
    public class RemainsInfo
    {
        [JsonProperty("products")]
        public List<ProductRemain> ProductRemains { get; set; }
    }
}
