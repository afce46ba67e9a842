using System;
using System.Linq;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services.Caches;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Extensions;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    /// <summary>
    /// Helper class for operations with tips.
    /// </summary>
    public static class TipHelper
    {
        #region Public methods

        /// <summary>
        /// Adds tip as payment type.
        /// </summary>
        /// <param name="order">Order to pay.</param>
        /// <param name="paymentInfo">Payment info (with tips).</param>
        /// <param name="credentials">User credentials.</param>
        public static void AddAsPaymentType(IOrder order, PaymentInfo paymentInfo, ICredentials credentials)
        {
            // The tip goes to a donation type that accepts the tips payment type from the request;
            // if none fits the order, payment stops with an error.
            var paymentType = PluginContext.Operations.GetPaymentTypeById(paymentInfo.PaymentTypeId);
            var donationType = PluginContext.Operations.GetDonationTypesCompatibleWith(order).FirstOrDefault(d => d.PaymentTypes.Any(pt => pt.Id == paymentInfo.Tips.PaymentTypeId)) ?? throw new Exception(Language.ETipsPaymentType);
            // The tip is booked under the tips payment type the request named.
            var tipsPaymentType = donationType.PaymentTypes.FirstOrDefault(pt => pt.Id == paymentInfo.Tips.PaymentTypeId);
            PluginContext.Operations.AddDonation(order, donationType, tipsPaymentType, null, true, GetTipsAmount(paymentInfo), credentials);
        }

        /// <summary>
        /// Adds tip as separate dish.
        /// </summary>
        /// <param name="order">Order to pay.</param>
        /// <param name="paymentInfo">Payment info (with tips).</param>
        /// <param name="credentials">User credentials.</param>
        public static void AddTipsAsDish(IOrder order, PaymentInfo paymentInfo, ICredentials credentials)
        {
            // Both ids must be present; a missing one throws on Value before the null check below
            // runs.
            var surcharge = PluginContext.Operations.GetDiscountTypeById(paymentInfo.Tips.SurchargeId.Value);
            var dish = PluginContext.Operations.GetProductById(paymentInfo.Tips.DishId.Value);
            if (surcharge == null || dish == null)
            {
                throw new Exception(Language.ETipsSurchargeOrDish);
            }
            // One dish for the first guest, priced at the tip amount, so the dish must allow an
            // open price.
            PluginContext.Operations.AddOrderProductItem(1, dish, order, order.Guests.First(), null, credentials, (OrderItemCourse)(-1), GetTipsAmount(paymentInfo));
        }

        /// <summary>
        /// Computes tips amount from payment info:
        /// paymentInfo.Tips.Amount = value in kopecks (integer).
        /// </summary>
        /// <param name="paymentInfo">Payment info.</param>
        /// <returns>Tips amount.</returns>
        public static decimal GetTipsAmount(PaymentInfo paymentInfo)
        {
            // Example: 1550 kopecks gives 15.50.
            return (decimal)paymentInfo.Tips.Amount / 100;
        }

        /// <summary>
        /// Check if request has tips payment type unknown (Guid.Empty value).
        /// </summary>
        /// <param name="paymentInfo">Payment info.</param>
        /// <returns>True - tip payment type is equal to guid empty, false otherwise.</returns>
        public static bool IsTipPaymentTypeUnknown(PaymentInfo paymentInfo)
        {
            // A missing id counts as unknown, the same as Guid.Empty.
            return paymentInfo.Tips.PaymentTypeId?.Equals(Guid.Empty) ?? true;
        }
        #endregion
    }
}
