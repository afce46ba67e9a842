/*
 * Wraps the RemainsProduct entries that are serialized under the JSON key "items".
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Dto
{
    public class RemainsList
    {
        [JsonProperty("items")]
        public List<RemainsProduct> ProductsStopList;

        /// <summary>
        /// Starts the list empty, so callers can Add entries without a null check.
        /// </summary>
        public RemainsList()
        {
            ProductsStopList = new List<RemainsProduct>();
        }
    }
}
