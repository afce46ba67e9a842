/*
 * Reads the payment part of an incoming message: payment type, a whole-number amount and nested
 * tips details.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class PaymentInfo
    {
        [JsonProperty("paymentTypeId")]
        public Guid PaymentTypeId { get; set; }

        [JsonProperty("paymentAmount")]
        public int PaymentAmount { get; set; }

        [JsonProperty("tipsInfo")]
        public TipsInfo Tips { get; set; }
    }
}
