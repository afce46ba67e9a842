/*
 * Keeps discount data per order id in a static dictionary. The first Add for an order wins and
 * later ones are ignored, and Get returns null for an order with nothing stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Brarovo.Front.Api.PrideNix.Services.Models;

namespace Brarovo.Front.Api.PrideNix.Services.Caches
{
    public static class OrderDiscountCache
    {
        private static readonly Dictionary<Guid, DiscountData> _orderDiscounts = new Dictionary<Guid, DiscountData>();

        public static void Add(Guid orderId, DiscountData discountData)
        {
            if (_orderDiscounts.ContainsKey(orderId))
                return;
            _orderDiscounts.Add(orderId, discountData);
        }

        public static DiscountData Get(Guid orderId)
        {
            var hasDiscount = _orderDiscounts.TryGetValue(orderId, out var discount);
            return hasDiscount ? discount : null;
        }
    }
}
