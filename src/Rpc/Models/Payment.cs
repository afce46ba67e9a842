/*
 * Pairs an id with a decimal sum, written to JSON as id and sum.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Payment
    {
        public Payment(Guid id, decimal sum)
        {
            Id = id;
            Sum = sum;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
    }
}
