/*
 * Checks an order before a payment is applied and throws UserDefinedException at the first
 * failure: the order is closed or deleted, a partial-pay request lists items the order cannot
 * cover, or the payment is larger than the order total.
 */
namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    using System;
    using Brarovo.Front.Api.PrideNix.Resources;
    using Brarovo.Front.Api.PrideNix.Rpc.Models;
    using Brarovo.Front.Api.Data.Orders;

    public static class OrderValidation
    {
        public static void ThrowIfNotValidToProcess(Guid orderId, PaymentInfo paymentInfo,
            PayDetails payDetails)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            var orderStatus = PluginContext.Operations.GetOrderById(order.Id).Status;
            if (orderStatus == OrderStatus.Closed || orderStatus == OrderStatus.Deleted)
            {
                throw new UserDefinedException(string.Format(Language.EOrderStatus, order.Id, order.Number,
                    orderStatus));
            }

            // The item check runs only for requests that PayRequestHelper marks as partially paid.
            if (PayRequestHelper.IsPartiallyPaidRequest(payDetails) &&
                !ItemsHelper.IsOrderContainRequiredPartiallyPaidItems(order, payDetails))
            {
                throw new UserDefinedException(string.Format(Language.EOrderRequiredPartialPay, order.Number));
            }

            // сверяем полную стоимость заказа со стоимостью, которая придет с Оплатой (paymentInfo.PaymentAmount)
            var paymentAmount = MathHelper.ConvertToDecimal(paymentInfo.PaymentAmount);
            // PaymentAmount arrives in minor units. A payment equal to or below the order total
            // passes.
            if (paymentAmount > order.ResultSum)
            {
                throw new UserDefinedException(string.Format(Language.EOrderSum, order.Id, order.Number,
                    order.ResultSum, paymentAmount));
            }
        }
    }
}
