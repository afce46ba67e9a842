/*
 * Groups a country string, a nested Card, an order number and a nested Rro, each bound to its own
 * JSON key for Newtonsoft serialization.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Dto
{
    public class PaymentCustomerDetails
    {
        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("card")]
        public Card Card { get; set; }

        [JsonProperty("paymentOrderNum")]
        public string PaymentOrderNum { get; set; }

        [JsonProperty("rro")]
        public Rro Rro { get; set; }
    }
}
