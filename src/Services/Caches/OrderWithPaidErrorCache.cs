/*
 * Holds the ids of orders whose payment ended in an error. PayRequestHelper refuses new payments
 * for any id listed here until Remove clears it, and Add ignores ids already present.
 */
using System;
using System.Collections.Generic;


namespace Brarovo.Front.Api.PrideNix.Services.Caches
{
    public static class OrderWithPaidErrorCache
    {
        private static readonly SynchronizedCollection<Guid> _orders = new SynchronizedCollection<Guid>();

        public static void Add(Guid orderId)
        {
            if (Exists(orderId))
                return;
            _orders.Add(orderId);
        }

        public static bool Exists(Guid orderId)
        {
            return _orders.Contains(orderId);
        }

        public static void Remove(Guid orderId)
        {
            _orders.Remove(orderId);
        }
    }
}
