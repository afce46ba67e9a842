/*
 * Snapshot of one order sent as JSON: id, sums, number, times, the waiter and lists of items,
 * discounts, tables, payments and combos built from the Rpc model types. All values come in
 * through one constructor and are exposed as settable properties.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Dto;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Order
    {
        /// <summary>
        /// Takes twelve values and assigns each unchanged, with no validation; lists are kept by
        /// reference, so a caller editing them later changes what gets serialized.
        /// </summary>
        public Order(
            Guid id,
            decimal fullSum,
            int number,
            DateTime openTime,
            DateTime? billTime,
            List<Item> items,
            List<Discount> discounts,
            Waiter waiter,
            List<Table> tables,
            List<Payment> payments,
            List<Combo> combos,
            decimal resultSum)
        {
            Id = id;
            FullSum = fullSum;
            Number = number;
            OpenTime = openTime;
            BillTime = billTime;
            Items = items;
            Discounts = discounts;
            Waiter = waiter;
            Tables = tables;
            Payments = payments;
            Combos = combos;
            ResultSum = resultSum;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("fullSum")]
        public decimal FullSum { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("openTime")]
        public DateTime OpenTime { get; set; }

        /// <summary>
        /// Nullable unlike OpenTime, so an order can be sent without a bill time.
        /// </summary>
        [JsonProperty("billTime")]
        public DateTime? BillTime { get; set; }

        [JsonProperty("items")]
        public List<Item> Items { get; set; }

        [JsonProperty("discounts")]
        public List<Discount> Discounts { get; set; }

        [JsonProperty("waiter")]
        public Waiter Waiter { get; set; }

        [JsonProperty("tables")]
        public List<Table> Tables { get; set; }

        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }
        
        [JsonProperty("combos")]
        public List<Combo> Combos { get; set; }

        /// <summary>
        /// Kept separate from FullSum; both come straight from the caller.
        /// </summary>
        [JsonProperty("resultSum")]
        public decimal ResultSum { get; set; }
    }
}
