/*
 * Helpers for incoming pay requests: a request counts as partial whenever it carries pay details,
 * and before paying an order the caller waits out any payment of the same order already in
 * progress, then refuses the order if an earlier attempt left it in the paid-error cache.
 */
using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services.Caches;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class PayRequestHelper
    {
        public static bool IsPartiallyPaidRequest(PayDetails details)
        {
            return details != null;
        }

        public static async Task WaitIfOrderProcessingByPreviousRequest(IOrder order, PluginLogger logger)
        {
            if (CurrentlyPayingOrderCache.Exists(order.Id))
            {
                logger.LogInfo(string.Format(Language.EPaymentConcurrent, order.Id, order.Number));
                await WaitHelper.WaitUntilOrderPaid(order.Id);
            }

            // Checked after the wait, so an error from the payment just waited on is also caught.
            if (OrderWithPaidErrorCache.Exists(order.Id))
            {
                throw new UserDefinedException(string.Format(Language.EPaymentPrevException, order.Number));
            }
        }

    }
}
