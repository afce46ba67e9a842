/*
 * Parameters of an incoming message: order and table ids as strings, payment info, paid item
 * details and an idempotency key, which BaseMessage also has at top level.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class ResponseParams
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("paymentInfo")]
        public PaymentInfo PaymentInfo { get; set; }

        [JsonProperty("details")]
        public PayDetails Details { get; set; }

        [JsonProperty("tableId")]
        public string TableId { get; set; }

        [JsonProperty("idempotencyKey")]
        public string IdempotencyKey { get; set; }
    }
}
