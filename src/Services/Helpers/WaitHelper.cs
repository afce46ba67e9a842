/*
 * Polls CurrentlyPayingOrderCache every two seconds until the order is no longer listed. The delay
 * runs before the first check, so even an unlisted order waits two seconds, and there is no
 * timeout.
 */
using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.PrideNix.Services.Caches;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class WaitHelper
    {
        private static readonly TimeSpan WaitDelay = TimeSpan.FromSeconds(2);

        public static async Task WaitUntilOrderPaid(Guid orderId)
        {
            do
            {
                await Task.Delay(WaitDelay);
            } while (CurrentlyPayingOrderCache.Exists(orderId));
        }
    }
}
