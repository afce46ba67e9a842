/*
 * Turns an order's discounts and surcharges into flexible-sum discounts on another order, or on
 * the same order in place of the originals. The source order's applied discounts are summed and
 * turned into percents of its full sum. Those percents are cached by order id, then applied to the
 * target order's full sum. Each public method opens one edit session, queues all deletions and
 * additions in it, and submits them together with the plugin credentials.
 */
using Brarovo.Front.Api.PrideNix.Services.Caches;
using Brarovo.Front.Api.PrideNix.Services.Models;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Editors;
using System;
using System.Linq;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class DiscountHelper
    {
        /// <summary>
        /// Returns before creating a session if the source order has no discounts. Otherwise it
        /// adds discounts to the new order using the source order's percents.
        /// </summary>
        public static void AddFlexibleDiscountToOrder(Guid sourceOrderId, Guid newOrderId)
        {
            if (!IsSourceOrderContainDiscounts(sourceOrderId))
            {
                return;
            }

            var session = PluginContext.Operations.CreateEditSession();
            var discountData = GetSourceDiscounts(sourceOrderId);

            AddDiscountsToOrder(PluginContext.Operations.GetOrderById(newOrderId), discountData, session);

            PluginContext.Operations.SubmitChanges(session, BrarovoHelper.GetCredentials());
        }

        /// <summary>
        /// Queues a deletion of every current discount on the order, then queues flexible discounts
        /// that carry the same percents. Nothing takes effect until SubmitChanges.
        /// </summary>
        public static void ReplaceSourceDiscountsByFlexibleDiscount(Guid orderId)
        {
            if (!IsSourceOrderContainDiscounts(orderId))
            {
                return;
            }

            var session = PluginContext.Operations.CreateEditSession();
            var order = PluginContext.Operations.GetOrderById(orderId);

            foreach (var discount in order.Discounts)
            {
                session.DeleteDiscount(discount, order);
            }

            var discountData = GetSourceDiscounts(orderId);
            AddDiscountsToOrder(order, discountData, session);

            PluginContext.Operations.SubmitChanges(session, BrarovoHelper.GetCredentials());
        }

        private static void AddDiscountsToOrder(IOrder targetOrder, DiscountData sourceDiscountData, IEditSession session)
        {
            // The discount and the surcharge are added as two separate flexible discounts of
            // different types. A sum that is zero or below adds nothing.
            var discountSum = MathHelper.ApplyPercent(targetOrder.FullSum, sourceDiscountData.DiscountPercent);
            if (discountSum > 0)
            {
                session.AddFlexibleSumDiscount(discountSum, GetFlexibleDiscount(), targetOrder);
            }

            var surchargeSum = MathHelper.ApplyPercent(targetOrder.FullSum, sourceDiscountData.SurchargePercent);
            if (surchargeSum > 0)
            {
                session.AddFlexibleSumDiscount(surchargeSum, GetFlexibleSurcharge(), targetOrder);
            }
        }

        private static DiscountData GetSourceDiscounts(Guid orderId)
        {
            // The cache is checked first. On a miss, the percents are computed from the order and
            // stored, so later calls for the same order id reuse the stored percents.
            var discountData = OrderDiscountCache.Get(orderId);

            if (discountData == null)
            {
                var order = PluginContext.Operations.GetOrderById(orderId);
                var (discountsSum, surchargesSum) = GetAppliedDiscountsSum(order);

                var discountsSumPercent = MathHelper.GetPercent(discountsSum, order.FullSum);
                var surchargesSumPercent = MathHelper.GetPercent(surchargesSum, order.FullSum);

                discountData = new DiscountData()
                {
                    DiscountPercent = discountsSumPercent,
                    SurchargePercent = surchargesSumPercent,
                };

                OrderDiscountCache.Add(orderId, discountData);

                return discountData;
            }

            return discountData;
        }

        /// <summary>
        /// Positive DiscountSum values count as discounts and negative ones as surcharges, taken as
        /// their absolute value. Zero is ignored, so items of 30, -10 and 5 give (35, 10).
        /// </summary>
        private static (decimal, decimal) GetAppliedDiscountsSum(IOrder order)
        {
            var discounts = default(decimal);
            var surcharges = default(decimal);

            foreach (var item in order.AppliedDiscounts)
            {
                if (item.DiscountSum > 0)
                {
                    discounts += item.DiscountSum;
                }

                if (item.DiscountSum < 0)
                {
                    surcharges -= item.DiscountSum;
                }
            }

            return (discounts, surcharges);
        }

        private static IDiscountType GetFlexibleDiscount()
        {
            return PluginContext.Operations.GetDiscountTypeById(PluginConfigSettings.FlexibleDiscountId);
        }

        private static IDiscountType GetFlexibleSurcharge()
        {
            return PluginContext.Operations.GetDiscountTypeById(PluginConfigSettings.FlexibleSurchargeId);
        }

        /// <summary>
        /// Checks Discounts, while the percents are computed from AppliedDiscounts.
        /// </summary>
        private static bool IsSourceOrderContainDiscounts(Guid orderId)
        {
            return PluginContext.Operations.GetOrderById(orderId).Discounts.Any();
        }
    }
}
