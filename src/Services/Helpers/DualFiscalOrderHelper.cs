/*
 * Decides whether an order's products belong to more than one cooking place type. It sends the
 * order's distinct product ids to the API client and groups the returned cooking places by type
 * id. It also exposes the config flag for dual fiscal support.
 */
using Brarovo.Front.Api.PrideNix.BrarovoApi;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class DualFiscalOrderHelper
    {
        public static bool IsOrderContainDistinctCookingPlaceItems(IOrder order)
        {
            // Each call makes a fresh API request. The result is true only when two or more
            // cooking place type groups exist.
            return GetProductsGroupedByCookingPlace(order).Count() > 1;
        }

        public static bool IsPluginHasDualFiscalSupport()
        {
            return PluginConfigSettings.IsDualFiscalSupport;
        }

        public static IEnumerable<IGrouping<Guid, ProductCookingPlace>> GetProductsGroupedByCookingPlace(IOrder order)
        {
            var productIds = ItemsHelper.GetItems(order).Select(x => x.ProductId).Distinct().ToList();
            return BrarovoApiClient.Instance.GetProductCookingPlaces(productIds).GroupBy(x => x.CookingPlaceTypeId);
        }
    }
}
