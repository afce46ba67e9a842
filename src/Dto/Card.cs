/*
 * Holds two string fields bound to the JSON keys "type" and "last4".
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Dto
{
    public class Card
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("last4")]
        public string Last4 { get; set; }
    }
}
