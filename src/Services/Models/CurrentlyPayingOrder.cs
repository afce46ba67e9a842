/*
 * Mutable holder that pairs an order id with its table ids and an idempotency key. The constructor
 * stores the given list reference as passed.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Services.Models
{
    public class CurrentlyPayingOrder
    {
        public CurrentlyPayingOrder(Guid orderId, List<Guid> tableIds, string idempotencyKey)
        {
            OrderId = orderId;
            TableIds = tableIds;
            IdempotencyKey = idempotencyKey;
        }

        public Guid OrderId { get; set; }

        public List<Guid> TableIds { get; set; }

        public string IdempotencyKey { get; set; }
    }
}
