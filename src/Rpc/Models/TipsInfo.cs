/*
 * Reads tips details of a payment: payment type, whether tips are a dish, the dish or surcharge id
 * and a whole-number amount. The three ids are nullable, so any may be absent.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class TipsInfo
    {
        [JsonProperty("paymentTypeId")]
        public Guid? PaymentTypeId { get; set; }

        [JsonProperty("tipsIsDish")]
        public bool TipsIsDish { get; set; }
        
        [JsonProperty("tipsDishId")]
        public Guid? DishId { get; set; }
        
        [JsonProperty("tipsSurchargeId")]
        public Guid? SurchargeId { get; set; }

        [JsonProperty("tipsAmount")]
        public int Amount { get; set; }
    }
}
