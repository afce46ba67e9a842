/*
 * Binds a single decimal amount to the JSON key "discount_sum".
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Dto
{
    public class Discount
    {
        [JsonProperty("discount_sum")]
        public decimal DiscountSum { get; set; }       
    }
}
