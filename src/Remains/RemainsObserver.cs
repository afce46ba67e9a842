/*
 * Watches stop-list remaining amounts and forwards the changes as RemainsList payloads through the
 * web-socket RPC service. A single instance, created by Initialize, subscribes to change
 * notifications. On each one it rereads all amounts, diffs them against the snapshot in
 * _productRemainingAmount, stores the new snapshot and builds entries for added, changed and
 * deleted products, sending only non-empty lists. SendRemainsWhenPluginStarted sends the whole
 * current snapshot, and Dispose ends the subscription.
 */
using Brarovo.Front.Api.PrideNix.Dto;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.PrideNix.Extension;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Brarovo.Front.Api.PrideNix.Remains
{
    class RemainsObserver : IDisposable
    {
        private static RemainsObserver _instance;
        private static readonly ILog _log = PluginContext.Log;

        private readonly IDisposable _subscription;

        /// <summary>
        /// Maps each product to its remaining amount; it is filled when the instance is created and
        /// replaced after each notification. ToDictionary throws if two entries share a product.
        /// </summary>
        private Dictionary<IProduct, decimal> _productRemainingAmount =
            PluginContext.Operations.GetStopListProductsRemainingAmounts().ToDictionary(k => k.Key.Product, v => v.Value);

        private static readonly IEqualityComparer<KeyValuePair<IProduct, decimal>> RemainingsComparer = new ProductsComparer();

        /// <summary>
        /// Matches pairs by product alone, so Except and Intersect count a product whose amount
        /// changed as present on both sides, and Intersect keeps the new pair.
        /// </summary>
        private sealed class ProductsComparer : IEqualityComparer<KeyValuePair<IProduct, decimal>>
        {
            public bool Equals(KeyValuePair<IProduct, decimal> x, KeyValuePair<IProduct, decimal> y)
            {
                return Equals(x.Key, y.Key);
            }

            public int GetHashCode(KeyValuePair<IProduct, decimal> obj)
            {
                return obj.Key.GetHashCode();
            }
        }

        private RemainsObserver()
        {
            // The notification payload is ignored and amounts are fetched fresh; the diff arrays
            // are materialized before Do swaps the snapshot. Example: old {A:3, B:1} and new {A:2,
            // C:0} give Added [C], Changed [A] and Deleted [B].
            _subscription = PluginContext.Notifications.StopListProductsRemainingAmountsChanged
                .Select(_ => PluginContext.Operations
                    .GetStopListProductsRemainingAmounts()
                    .ToDictionary(k => k.Key.Product, v => v.Value))
                .Select(currentAmounts => new
                {
                    AddedProducts = currentAmounts.Except(_productRemainingAmount, RemainingsComparer).ToArray(),
                    ChangedProducts = currentAmounts.Intersect(_productRemainingAmount, RemainingsComparer)
                        .Where(x => x.Value - _productRemainingAmount[x.Key] != decimal.Zero)
                        .Select(x => x.Key)
                        .ToArray(),
                    DeletedProducts = _productRemainingAmount.Except(currentAmounts, RemainingsComparer)
                        .ToArray(),
                    RemainingAmounts = currentAmounts
                })
                .Do(changes => { _productRemainingAmount = changes.RemainingAmounts; })
                .Select(changes =>
                {
                    // This runs after Do, so _productRemainingAmount already holds the new amounts
                    // that the changed-product filters below read.
                    var remainingProductsList = new RemainsList();

                    if (changes.AddedProducts.Length != 0)
                    {
                        // Only added products with an amount of at most one are reported, and only
                        // those at zero or below are marked sold out, so an amount of 1 goes out
                        // as not sold out.
                        foreach (var product in changes.AddedProducts.Where(p => p.Value <= decimal.One))
                        {
                            remainingProductsList.ProductsStopList.Add(new RemainsProduct
                            {
                                SoldOut = product.Value <= decimal.Zero,
                                ProductId = product.Key.Id,
                            });
                        }
                    }

                    if (changes.ChangedProducts.Length != 0)
                    {
                        // Changed products at or below the configured MinQuantityBeforeSoldOut go
                        // out as sold out; with a threshold of 0, an amount of 0 is sold out.
                        foreach (var product in changes.ChangedProducts.Where(p =>
                                     _productRemainingAmount[p] <= PluginConfigSettings.MinQuantityBeforeSoldOut))
                        {
                            remainingProductsList.ProductsStopList.Add(new RemainsProduct
                            {
                                SoldOut = true,
                                ProductId = product.Id,
                            });
                        }

                        // The remaining changed products, above the threshold, go out as
                        // available, so with a threshold of 0 an amount of 2 is not sold out.
                        foreach (var product in changes.ChangedProducts.Where(p =>
                                     _productRemainingAmount[p] > PluginConfigSettings.MinQuantityBeforeSoldOut))
                        {
                            remainingProductsList.ProductsStopList.Add(new RemainsProduct
                            {
                                SoldOut = false,
                                ProductId = product.Id,
                            });
                        }
                    }

                    if (changes.DeletedProducts.Length != 0)
                    {
                        // A product that has left the stop list is reported as not sold out.
                        foreach (var product in changes.DeletedProducts)
                        {
                            remainingProductsList.ProductsStopList.Add(new RemainsProduct
                            {
                                SoldOut = false,
                                ProductId = product.Key.Id,
                            });
                        }
                    }
                    
                    // Empty lists are filtered out next, so nothing is sent when no entry
                    // qualifies, for example when the only added product has an amount of 5.
                    return remainingProductsList;
                })
                .Where(remainingProductList => remainingProductList.ProductsStopList.Any())
                .Subscribe(SendRemains);
        }
        
        /// <summary>
        /// The subscription and initial snapshot are created only on the first call; later calls
        /// return the same object.
        /// </summary>
        public static RemainsObserver Initialize()
        {
            return _instance ?? (_instance = new RemainsObserver());
        }

        /// <summary>
        /// Sends every product in the current snapshot with no threshold filtering, marking it sold
        /// out when its amount is zero or below.
        /// </summary>
        public void SendRemainsWhenPluginStarted()
        {
            _log.StartMethod();
            
            // When the snapshot is empty, nothing is sent.
            if (_productRemainingAmount.Count > 0)
            {
                var remainingProductsList = new RemainsList();
                foreach (var remainingProduct in _productRemainingAmount)
                {
                    remainingProductsList.ProductsStopList.Add(new RemainsProduct
                    {
                        SoldOut = remainingProduct.Value <= decimal.Zero,
                        ProductId = remainingProduct.Key.Id
                    });
                }

                SendRemains(remainingProductsList);
            }
            
            _log.FinishMethod();
        }

        /// <summary>
        /// Errors from the RPC call are logged and swallowed, so a failed send does not surface
        /// through the subscription; when RpcService is null, the send is skipped.
        /// </summary>
        private static void SendRemains(RemainsList remainsList)
        {
            _log.StartMethod();
            try
            {
                WebSocketRpcManager.Current.RpcService?.SendRemains(remainsList);
            }
            catch (Exception e)
            {
                _log.DebugError(e);
            }
            _log.FinishMethod();
        }

        /// <summary>
        /// Stops the handling of further change notifications.
        /// </summary>
        public void Dispose()
        {
            _subscription?.Dispose();
        }
    }
}
