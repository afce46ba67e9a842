/*
 * Tracks in static memory which orders are being paid right now, keyed by order id plus
 * idempotency key and carrying the tables of each order. Add and Remove bracket a payment, while
 * the id-only Exists lets other code detect a concurrent payment of the same order, and WaitHelper
 * polls it until the entry is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.PrideNix.Services.Models;

namespace Brarovo.Front.Api.PrideNix.Services.Caches
{
    public static class CurrentlyPayingOrderCache
    {
        private static readonly SynchronizedCollection<CurrentlyPayingOrder> _orders = new SynchronizedCollection<CurrentlyPayingOrder>();

        /// <summary>
        /// A repeated Add with the same order id and key is ignored, but the same order under a
        /// different key gets a second entry.
        /// </summary>
        public static void Add(Guid orderId, List<Guid> tablesIds, string idempotencyKey)
        {
            if (Exists(orderId, idempotencyKey))
                return;

            _orders.Add(new CurrentlyPayingOrder(orderId, tablesIds, idempotencyKey));
        }

        public static bool Exists(Guid orderId)
        {
            var order = _orders.FirstOrDefault(x => x.OrderId == orderId);
            return order != null;
        }

        public static bool Exists(Guid orderId, string idempotencyKey)
        {
            var order = _orders.FirstOrDefault(x => x.OrderId == orderId && x.IdempotencyKey == idempotencyKey);
            return order != null;
        }

        public static Guid? GetOrderIdByTableId(Guid tableId)
        {
            // Returns the id of the first entry whose table list contains this table, or null when
            // no listed order uses it.
            return _orders.FirstOrDefault(o => o.TableIds.Any(t => t == tableId))?.OrderId;
        }

        /// <summary>
        /// Removal needs both id and key, so an entry added under one key survives a Remove with
        /// another; an unknown pair does nothing.
        /// </summary>
        public static void Remove(Guid orderId, string idempotencyKey)
        {
            var order = _orders.FirstOrDefault(x => x.OrderId == orderId && x.IdempotencyKey == idempotencyKey);
            if (order == null)
                return;
            _orders.Remove(order);
        }
    }
}
