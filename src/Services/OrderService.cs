/*
 * Pays point-of-sale orders through PluginContext.Operations, splitting them first when needed. A
 * partially paid order has its paid items moved into a new order. When dual fiscal support is on,
 * an order with items from distinct cooking places is split between cash registers. Each change is
 * built in a fresh edit session on a freshly reloaded order and submitted through
 * BrarovoHelper.TrySubmitOrderChanges; failed submits and in-use conflicts are retried, with
 * WaitAndLog called between attempts. An order in Bill status has its bill cancelled before
 * splitting. Tips are added as a separate dish order or as a payment type, and the final payment
 * step throws if the order stays unpaid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarovo.Front.Api.PrideNix.Extension;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services.Helpers;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Editors.Stubs;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.PrideNix.Resources;
using Guest = Brarovo.Front.Api.PrideNix.Rpc.Models.Guest;

namespace Brarovo.Front.Api.PrideNix.Services
{
    public class OrderService
    {
        /// <summary>
        /// User-facing logger whose WaitAndLog is called between retry attempts; _log below
        /// receives the debug and method-trace messages.
        /// </summary>
        private readonly PluginLogger _logger;
        private readonly ILog _log = PluginContext.Log;

        public OrderService(PluginLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Does nothing unless the order is in Bill status. Otherwise it repeats TryCancelBill
        /// until it returns true, so this call blocks for as long as the order stays in use
        /// elsewhere.
        /// </summary>
        public void CancelIfBillStatus(IOrder order, ICredentials credentials)
        {
            if (order.Status != OrderStatus.Bill)
                return;

            _logger.LogInfo($"Cancelling bill for order id '{order.Id}' number '{order.Number}'...", "", true);

            var isSuccessfulSubmit = false;
            // Passed by ref to WaitAndLog so the logger can keep state across the retries of this
            // one call.
            var hasWait = false;
            do
            {
                isSuccessfulSubmit = TryCancelBill(order, credentials);

                if (!isSuccessfulSubmit)
                    _logger.WaitAndLog(Language.ECancelBillFailedMessage, ref hasWait);
            } while (!isSuccessfulSubmit);

            _logger.LogInfo($"Bill cancelled in order id '{order.Id}' number '{order.Number}'.", "", true);
        }

        /// <summary>
        /// Each listed item's Amount is the quantity to take out of the matching order item. For
        /// example, an order item of 5 with a listed amount of 2 becomes 3, and a listed amount of
        /// 5 removes the item. The whole set of edits is rebuilt and resubmitted until a submit
        /// succeeds.
        /// </summary>
        public void DeleteOrChangeItemsInOrder(IOrder orderToChange, List<Rpc.Models.Item> itemsToChangeOrDeleteInOrder, ICredentials credentials)
        {
            _logger.LogInfo($"Deleting or changing quantity of items in source order id '{orderToChange.Id}' number '{orderToChange.Number}'...", "", true);

            var isSuccessfulSubmit = false;
            var hasWait = false;
            do
            {
                bool isNeedChangeOrDelete = false;
                // A new session and a freshly reloaded order on every attempt, so a retry never
                // reuses stubs from a failed submit.
                var newEditSession = PluginContext.Operations.CreateEditSession();
                var orderToChangeReloaded = PluginContext.Operations.GetOrderById(orderToChange.Id);

                foreach (var itemToChangeOrDelete in itemsToChangeOrDeleteInOrder)
                {
                    IOrderRootItem orderItem = orderToChangeReloaded.Items.FirstOrDefault(i => i.Id == itemToChangeOrDelete.ItemId);

                    if (orderItem == null)
                    {
                        _logger.LogError($"Item id: {itemToChangeOrDelete.ItemId} name: {itemToChangeOrDelete.Name} not found in order {orderToChangeReloaded.Id}");
                        continue;
                    }

                    // The cast assumes every order item matched by id is a cooking item; any other
                    // kind throws InvalidCastException here.
                    var itemToChangeAmount = (IOrderCookingItem)orderItem;
                    decimal newAmount = itemToChangeAmount.Amount - itemToChangeOrDelete.Amount;

                    if (newAmount == 0)
                    {
                        // Items still in Added status can simply be deleted. Items past that
                        // status go through DeletePrintedOrderItems with a removal type whose
                        // WriteoffType is None, and a missing removal type throws EUnableWriteOff.
                        if (orderItem.Status == OrderItemStatus.Added)
                        {
                            newEditSession.DeleteOrderItem(orderToChangeReloaded, orderItem);
                        }
                        else
                        {
                            var itemsToDel = new List<IOrderRootItem>() { orderItem };
                            var writeOffOption = WriteoffOptions.WithoutWriteoff(PluginContext.Operations.GetActiveRemovalTypes().FirstOrDefault(x => x.WriteoffType == WriteoffType.None) ?? throw new Exception(Language.EUnableWriteOff));
                            newEditSession.DeletePrintedOrderItems(reason: Language.RemoveItemWithoutWriteOff,
                                writeoffOptions: writeOffOption,
                                order: orderToChangeReloaded,
                                items: itemsToDel);
                        }

                        isNeedChangeOrDelete = true;
                        continue;
                    }

                    // Any non-zero remainder is set as the new amount on the reloaded item.
                    newEditSession.ChangeOrderCookingItemAmount(newAmount, itemToChangeAmount, orderToChangeReloaded);
                    isNeedChangeOrDelete = true;
                }

                // When no listed item is found in the order, there is nothing to submit and the
                // loop ends.
                if (isNeedChangeOrDelete)
                {
                    // The submitted entities are not needed here, so the out value is discarded.
                    isSuccessfulSubmit = BrarovoHelper.TrySubmitOrderChanges(credentials, newEditSession, out _);

                    if (!isSuccessfulSubmit)
                    {
                        _log.DebugError("ESubmitChangesFailed");
                        _logger.WaitAndLog(Language.ESubmitChangesFailedMessage, ref hasWait);
                    }
                }
                else
                    break;
            } while (!isSuccessfulSubmit);
        }

        /// <summary>
        /// Picks the user set as waiter on a new order. It tries the order's waiter, then its
        /// cashier, then the current user, then the first user with an open session, and throws
        /// ENoPersonalShiftsOpen when none of these is found.
        /// </summary>
        public IUser GetUserUsedAsWaiter(IOrder order)
        {
            _log.StartMethod();

            if (order.Waiter != null)
                return order.Waiter;

            _log.DebugInfo("There is no waiter in order.");
            if (order.Cashier != null)
            {
                _log.DebugInfo("Cashier will be used.");
                return order.Cashier;
            }

            if (PluginContext.Operations.GetCurrentUser() != null)
            {
                _log.DebugInfo("Current user will be used.");
                return PluginContext.Operations.GetCurrentUser();
            }

            _log.DebugInfo("Cannot get current user, then will be used random user.");
            return PluginContext.Operations.GetUsers(false).FirstOrDefault(x => x.IsSessionOpen) ?? throw new Exception(Language.ENoPersonalShiftsOpen);
        }

        /// <summary>
        /// When the helper reports that the payment request covers the whole order, the original
        /// order is returned unchanged. Otherwise the paid part is moved into a new order by
        /// SplitPartiallyPaidOrder, and that new order is returned.
        /// </summary>
        public IOrder GetOrderToPay(IOrder order, PayDetails payDetails)
        {
            if (ItemsHelper.IsOrderContainOnlyPartiallyPaidItems(order, payDetails))
            {
                _logger.LogInfo($"Plugin received partial payment request. Which is actually not partial payment. Order will be paid fully.", "", true);
                return order;
            }

            return SplitPartiallyPaidOrder(order, payDetails);
        }

        /// <summary>
        /// The split path cancels the bill first, pays each split order, and adds tips to the
        /// source order last. The other path adds tips first and then pays the order itself. Both
        /// paths use credentials from BrarovoHelper.GetCredentials.
        /// </summary>
        public void PayWholeOrder(IOrder order, PaymentInfo paymentInfo)
        {
            _log.StartMethod();

            if (DualFiscalOrderHelper.IsPluginHasDualFiscalSupport() && DualFiscalOrderHelper.IsOrderContainDistinctCookingPlaceItems(order))
            {
                _log.DebugInfo("Splitting order as plugin with dual fiscal support and order contains distinct kitchen items...");
                CancelIfBillStatus(order, BrarovoHelper.GetCredentials());
                SplitOrderByCookingPlaceAndPay(order, paymentInfo, BrarovoHelper.GetCredentials());
            }
            else
            {
                _log.DebugInfo("Paying whole order as plugin without dual fiscal support or order contains single kitchen items...");
                PayOrderWithoutSplitting(order, paymentInfo, BrarovoHelper.GetCredentials());
            }

            _log.FinishMethod();
        }

        /// <summary>
        /// Moves the items named in payDetails into a new order and returns it. The source order
        /// keeps the rest, and both get their discounts adjusted through DiscountHelper.
        /// </summary>
        public IOrder SplitPartiallyPaidOrder(IOrder orderToSplit, PayDetails payDetails)
        {
            _log.StartMethod("Splitting order as it partially paid...");

            // The bill is cancelled before any items are moved. The reload then picks up the order
            // state after cancellation.
            CancelIfBillStatus(orderToSplit, BrarovoHelper.GetCredentials());
            orderToSplit = PluginContext.Operations.GetOrderById(orderToSplit.Id); // need for avoiding STALE error on SubmitChanges

            var paidItemsForOrderToPay = ItemsHelper.GetPaidItemsMappedWithOrderItems(orderToSplit, payDetails);

            // An empty mapping means there is nothing to move, and the method throws instead of
            // creating an empty order.
            if (paidItemsForOrderToPay.Count == 0)
            {
                _logger.LogError($"Paid items list is empty. Nothing to do. It occurs when plugin is paying order and get in the same time multiple same pay requests from site.");
                throw new Exception(Language.EPartialPaymentRepeating);
            }

            var orderToPay = CreateOrderToPay(orderToSplit, paidItemsForOrderToPay, BrarovoHelper.GetCredentials());
            // Discounts are handled after the new order exists, because the flexible discount is
            // keyed by both order ids. The source order's discounts are replaced only after the
            // new order has received its share.
            DiscountHelper.AddFlexibleDiscountToOrder(orderToSplit.Id, orderToPay.Id);
            DiscountHelper.ReplaceSourceDiscountsByFlexibleDiscount(orderToSplit.Id);

            _log.FinishMethod();
            return orderToPay;
        }

        /// <summary>
        /// Each order returned by SplitOrderBetweenCashRegisters is paid in turn. Tips are added
        /// last to the source order, not to the split orders.
        /// </summary>
        public void SplitOrderByCookingPlaceAndPay(IOrder sourceOrder, PaymentInfo paymentInfo, ICredentials credentials)
        {
            _log.StartMethod();

            _log.DebugInfo($"Order source {sourceOrder.Number}[{sourceOrder.Id}]:");

            var splittedOrders = PluginContext.Operations.SplitOrderBetweenCashRegisters(sourceOrder, credentials);
            foreach (var orderToPay in splittedOrders)
            {
                PayOrder(orderToPay, paymentInfo, credentials);
            }
            
            AddTips(sourceOrder, paymentInfo, credentials);
            _log.FinishMethod();
        }

        /// <summary>
        /// A null or empty list adds nothing, which is how AddTips creates an order with no moved
        /// items. Products that cannot be found are logged and skipped, and the other items are
        /// still moved.
        /// </summary>
        private void AddItemsToOrder(IOrder sourceOrder, List<Item> itemsToAdd, IEditSession session, INewOrderStub newOrderStub, IOrderGuestItemStub guestStub)
        {
            _log.StartMethod();

            if (itemsToAdd == null || itemsToAdd.Count == 0)
                return;

            _log.DebugInfo("Adding paid items to new order...");
            foreach (var itemToAdd in itemsToAdd)
            {
                IProduct product = PluginContext.Operations.TryGetProductById(itemToAdd.ProductId);

                if (product == null)
                {
                    _log.DebugError($"Product with ID {itemToAdd.ProductId} Name {itemToAdd.Name} not found.");
                    continue;
                }
                _log.DebugInfo($"Adding '{itemToAdd.Name}' of amount '{itemToAdd.Amount}'.");
                // GetItemToMove returns either the whole order item or a part split from it within
                // this same session.
                var itemToMove = GetItemToMove(sourceOrder, itemToAdd, product, session);

                session.MoveOrderItemToAnotherOrder(itemToMove, sourceOrder, guestStub, newOrderStub);
            }

            _log.FinishMethod();
        }

        /// <summary>
        /// Matches the source order item by product id, guest id and item id. When the amount to
        /// move equals the item's amount, the item is moved as is. Otherwise the requested amount
        /// is split off: an item of 3 with a paid amount of 1 yields a new stub of 1, and 2 stays
        /// in the source. Returns null when no item matches.
        /// </summary>
        private IOrderRootItemStub GetItemToMove(IOrder sourceOrder, Item itemToAdd, IProduct product, IEditSession session)
        {
            var orderItem = sourceOrder.Items
                .FirstOrDefault(i => i is IOrderProductItem productOrderItem
                && productOrderItem.Product.Id == product.Id
                && productOrderItem.Guest.Id == itemToAdd.Guest.Id
                && i.Id == itemToAdd.ItemId)
                as IOrderProductItem;

            if (orderItem == null)
            {
                _log.DebugError($"Order item for product ID {itemToAdd.ProductId} Name {itemToAdd.Name} not found.");
                return null;
            }

            if (orderItem.Amount == itemToAdd.Amount)
                return orderItem;

            return session.SplitOrderCookingItem(itemToAdd.Amount, sourceOrder, orderItem);
        }

        /// <summary>
        /// Builds and submits a new order with the source order's tables, waiter and order type,
        /// one new guest, and the given items moved into it. It repeats until the submit succeeds,
        /// then returns the new order as reloaded by id.
        /// </summary>
        private IOrder CreateOrderToPay(IOrder orderToCopy, List<Item> paidItemsToAddToNewOrder, ICredentials credentials)
        {
            _log.StartMethod();

            // Table ids are captured once. The table objects are fetched again on every attempt so
            // they belong to the current operations context.
            var tableIds = orderToCopy.Tables.Select(x => x.Id).ToList();

            _log.DebugInfo($"Creating new order from order Id '{orderToCopy.Id}' Number '{orderToCopy.Number}'...");
            IOrder newOrder = null;
            var hasWait = false;
            var isOrderCreated = false;
            do
            {
                var newEditSession = PluginContext.Operations.CreateEditSession();
                var tables = PluginContext.Operations.GetTables().Where(brarovoTable => tableIds.Any(id => id == brarovoTable.Id)).ToList();
                var waiter = GetUserUsedAsWaiter(orderToCopy);
                var newOrderStub = newEditSession.CreateOrder(tables, waiter: waiter);

                IOrderType orderType = GetOrderType(orderToCopy);

                newEditSession.SetOrderType(orderType, newOrderStub);
                // A null name is passed for the single guest that receives all moved items.
                var guestStub = newEditSession.AddOrderGuest(null, newOrderStub);

                AddItemsToOrder(orderToCopy, paidItemsToAddToNewOrder, newEditSession, newOrderStub, guestStub);

                isOrderCreated = BrarovoHelper.TrySubmitOrderChanges(credentials, newEditSession, out var submittedEntities);

                if (!isOrderCreated)
                {
                    _log.DebugError("ESubmitChangesFailed");
                    _logger.WaitAndLog(Language.ESubmitChangesFailedMessage, ref hasWait);
                    continue;
                }

                // The created order is resolved from its stub through the submitted entities,
                // since the stub itself is not an IOrder.
                newOrder = submittedEntities.Get<IOrder>(newOrderStub);
            } while (!isOrderCreated);

            _log.FinishMethod($"Order created. Id '{newOrder.Id}' Number '{newOrder.Number}'.");
            return PluginContext.Operations.GetOrderById(newOrder.Id);
        }

        /// <summary>
        /// Uses the source order's type when it has one. Otherwise it takes the first order type
        /// whose service type is DeliveryByCourier, which can be null if none exists.
        /// </summary>
        private static IOrderType GetOrderType(IOrder orderToCopy)
        {
            return orderToCopy.OrderType ?? PluginContext.Operations.GetOrderTypes().FirstOrDefault(x => x.OrderServiceType == OrderServiceTypes.DeliveryByCourier);
        }

        /// <summary>
        /// Three cases: tips as a dish go into a separate new order that is then paid; tips with a
        /// known payment type are added to the reloaded source order; otherwise nothing is added.
        /// </summary>
        private void AddTips(IOrder sourceOrder, PaymentInfo paymentInfo, ICredentials credentials)
        {
            _log.StartMethod($"Adding tips '{TipHelper.GetTipsAmount(paymentInfo)}' to order with Id '{sourceOrder.Id}' Number '{sourceOrder.Number}'...");
            var hasWait = false;

            if (paymentInfo.Tips.TipsIsDish)
            {
                // A dish tip needs both a surcharge id and a dish id, and the method throws before
                // any order is created if either is missing.
                if (!paymentInfo.Tips.SurchargeId.HasValue || !paymentInfo.Tips.DishId.HasValue)
                    throw new Exception(Language.ETipsSurchargeOrDishIsNull);

                // Passing null items creates an empty order that copies the source order's tables,
                // waiter and order type, and it then receives only the tip dish.
                var orderWithTips = CreateOrderToPay(sourceOrder, null, credentials);
                TipHelper.AddTipsAsDish(orderWithTips, paymentInfo, credentials);
                _log.DebugInfo("Tips as dish and surcharge added to new order and paid.");
                PayOrder(orderWithTips, paymentInfo, credentials);
                _log.DebugInfo("Order with added tips as dish and surcharge paid.");
            }
            else if (!TipHelper.IsTipPaymentTypeUnknown(paymentInfo))
            {
                var isSuccessfulSubmit = false;
                do
                {
                    // Reloaded on each attempt so a retry after a conflict works on current order
                    // state.
                    var orderToPay = PluginContext.Operations.GetOrderById(sourceOrder.Id);
                    try
                    {
                        TipHelper.AddAsPaymentType(orderToPay, paymentInfo, credentials);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        _logger.WaitAndLog(Language.ESubmitChangesFailedMessage, ref hasWait);
                        continue;
                    }
                    isSuccessfulSubmit = true;
                } while (!isSuccessfulSubmit);
                _log.DebugInfo("Tips as payment type added to order.");
            }
            else
                _log.FinishMethod("There is no tip payment type to add.");
        }

        private void PayOrderWithoutSplitting(IOrder order, PaymentInfo paymentInfo, ICredentials credentials)
        {
            AddTips(order, paymentInfo, credentials);
            PayOrder(order, paymentInfo, credentials);
        }

        /// <summary>
        /// Adds an external payment item for the order's full ResultSum and submits it, retrying
        /// until the submit succeeds. It then waits 750 ms, reloads the order and calls
        /// TryPayOrder. The loop condition checks only the submit result, so a failed payment ends
        /// the loop and throws instead of adding a second payment item.
        /// </summary>
        private void PayOrder(IOrder order, PaymentInfo paymentInfo, ICredentials credentials)
        {
            _log.StartMethod($"Paying order id '{order.Id}' number '{order.Number}'...");

            var paymentType = PluginContext.Operations.GetPaymentTypeById(paymentInfo.PaymentTypeId);
            // Computed once before the loop and passed as commissionData on every attempt.
            var paymentTypeAdditionalData = BrarovoHelper.GetPaymentAdditionalData(paymentType);

            var isSuccessfulSubmit = false;
            var isOrderPayed = false;
            var hasWait = false;
            var hasDebugWait = false;
            do
            {
                var newEditSession = PluginContext.Operations.CreateEditSession();
                order = PluginContext.Operations.GetOrderById(order.Id); //need for avoiding Editors.Stubs.StubNotFoundException;
                // The sum is read from the order reloaded in this attempt, so it reflects any
                // changes made since the previous attempt.
                newEditSession.AddExternalPaymentItem(paymentSum: order.ResultSum,
                                                        needSurrender: false,
                                                        commissionData: paymentTypeAdditionalData,
                                                        organizationDetailsInfo: null,
                                                        paymentType: paymentType,
                                                        orderStub: order,
                                                        guestStub: null);

                isSuccessfulSubmit = BrarovoHelper.TrySubmitOrderChanges(credentials, newEditSession, out _);
                if (!isSuccessfulSubmit)
                {
                    _logger.WaitAndLog(Language.ESubmitChangesFailedMessage, ref hasWait);
                    _log.DebugError("ESubmitChangesFailed");
                    continue;
                }

                // Fixed 750 ms pause between submitting the payment item and paying the order.
                Thread.Sleep(750);
                order = PluginContext.Operations.GetOrderById(order.Id); //need for avoiding STALE error on PayOrder;

                isOrderPayed = TryPayOrder(credentials, order);
                if (!isOrderPayed)
                {
                    _log.DebugError("ESubmitChangesFailed");
                    // Uses its own wait flag, separate from the one used for submit failures.
                    _logger.WaitAndLog(Language.EPayOrderFailedMessage, ref hasDebugWait);
                }
            } while (!isSuccessfulSubmit);
            if (!isOrderPayed)
            {
                throw new Exception($"Order NOT payed. Id '{order.Id}' number '{order.Number}'. Payment type '{paymentType.Name}'. Sum '{order.ResultSum}'.");
            }
            _log.FinishMethod($"Order payed. Id '{order.Id}' number '{order.Number}'. Payment type '{paymentType.Name}'. Sum '{order.ResultSum}'.");
        }

        private bool TryPayOrder(ICredentials credentials, IOrder order)
        {
            _log.StartMethod();
            // Up to 10 immediate attempts with no pause between them; any exception counts as a
            // failed attempt and is only logged, and after the tenth failure the caller throws.
            int attemptsToPay = 10;
            for (int i = 0; i < attemptsToPay; i++)
            {
                try
                {
                    PluginContext.Operations.PayOrder(order, true, credentials, null);
                    return true;
                }
                catch (Exception e)
                {
                    _log.DebugError(e);
                }
            }
            _log.FinishMethod($"result is false");
            return false;
        }

        /// <summary>
        /// Returns false only on EntityAlreadyInUseException, which makes the caller retry. Any
        /// other exception propagates out of CancelIfBillStatus.
        /// </summary>
        private bool TryCancelBill(IOrder order, ICredentials credentials)
        {
            _log.StartMethod();
            try
            {
                // The bill is cancelled on a freshly fetched copy of the order, not on the
                // instance passed in.
                var orderFromBrarovoContext = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.CancelBill(orderFromBrarovoContext, credentials);

                _log.FinishMethod();
                return true;
            }
            catch (EntityAlreadyInUseException e)
            {
                _log.DebugError(e);
                return false;
            }
        }
    }
}
