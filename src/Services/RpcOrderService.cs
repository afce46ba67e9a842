/*
 * Maps a front order into the RPC order model. It logs the order, then groups its dish items by
 * product id. Discounts, the waiter, tables, payments and combos are projected into their RPC
 * types, and all of these are passed to a single Order constructor.
 */
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services.Helpers;
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.PrideNix.Services
{
    public class RpcOrderService
    {
        /// <summary>
        /// Prefix that tags this service's log lines.
        /// </summary>
        private readonly string _source = "RpcOrderService";
        private readonly OrderService _orderService;

        public RpcOrderService(OrderService orderService)
        {
            _orderService = orderService;
        }

        public Rpc.Models.Order GetOrderForRpcResponse(IOrder rawOrder)
        {
            PluginContext.Log.Info($"[{_source}] Try get order: {rawOrder.Number} ({rawOrder.Id}) Status: {rawOrder.Status} Type of order {rawOrder.OrderType} with resultum : {rawOrder.ResultSum}");

            var dishes = ItemsHelper.GetItemsGroupedByProductId(rawOrder);

            // Each discount keeps only its type id and whether that type is by flexible sum.
            var discounts = rawOrder.Discounts
                .Select(discount => new Rpc.Models.Discount(discount.DiscountType.Id, discount.DiscountType.DiscountByFlexibleSum))
                .ToList();

            // OrderService chooses which user stands as the order's waiter, and only that user's
            // id and name are sent.
            var waiterUser = _orderService.GetUserUsedAsWaiter(rawOrder);
            var waiter = new Waiter(waiterUser.Id, waiterUser.Name);


            var tables = rawOrder.Tables
                .Select(t => new Rpc.Models.Table(t.Id, t.Number))
                .ToList();

            var payments = rawOrder.Payments
                .Select(payment => new Payment(payment.Id, payment.Sum))
                .ToList();

            var combos = rawOrder.Combos
                .Select(combo => new Combo(combo.Id, combo.SourceActionId, combo.ProgramId, combo.Amount, combo.Price, combo.OrderRootItemsByGroups))
                .ToList();

            // The arguments are positional, so their order must match the Rpc.Models.Order
            // constructor. FullSum and ResultSum are both passed.
            return new Rpc.Models.Order(rawOrder.Id, rawOrder.FullSum, rawOrder.Number, rawOrder.OpenTime, rawOrder.BillTime, dishes,
                discounts, waiter, tables, payments, combos, rawOrder.ResultSum);
        }
    }
}
