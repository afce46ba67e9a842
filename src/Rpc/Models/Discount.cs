/*
 * Pairs a discount id with the discountByFlexibleSum flag for JSON output, both set through the
 * constructor and still writable afterwards.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Dto;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Discount
    {
        public Discount(Guid id, bool discountByFlexibleSum)
        {
            Id = id;
            DiscountByFlexibleSum = discountByFlexibleSum;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("discountByFlexibleSum")]
        public bool DiscountByFlexibleSum { get; set; }
    }
}
