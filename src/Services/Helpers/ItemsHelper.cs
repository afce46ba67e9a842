/*
 * Builds payment and order-editing data from order lines. GetItems reloads the order and turns
 * each non-deleted root line into an Item with its non-deleted modifiers.
 * GetItemsGroupedByProductId merges those Items by product and modifier set, and the two
 * validation methods compare paid items from a request against these groups.
 * GetPaidItemsMappedWithOrderItems works on the ungrouped lines instead, and may split a line into
 * a paid share and a remainder; this changes only the Item objects. AddItemToOrder copies a
 * matching product from an existing order into a new order stub through an edit session.
 */
namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    using Brarovo.Front.Api.PrideNix.Resources;
    using Brarovo.Front.Api.PrideNix.Rpc.Models;
    using Brarovo.Front.Api.Data.Assortment;
    using Brarovo.Front.Api.Data.Orders;
    using Brarovo.Front.Api.Editors;
    using Brarovo.Front.Api.Editors.Stubs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public static class ItemsHelper
    {
        #region Public Methods

        /// <summary>
        /// Scans the source order in order and acts only on the first line whose product, or whose
        /// compound primary component product, equals itemToAdd.ProductId. It uses that line's
        /// product object with the requested amount and size, then adds the requested modifiers. If
        /// no line matches, nothing is added to the new order.
        /// </summary>
        public static void AddItemToOrder(
            IOrder sourceOrder,
            INewOrderStub newOrderStub,
            Item itemToAdd,
            IEditSession session,
            IOrderGuestItemStub guestStub)
        {
            foreach (IOrderRootItem item in sourceOrder.Items)
            {
                if (item is IOrderProductItem productItem && productItem.Product.Id == itemToAdd.ProductId)
                {
                    INewOrderProductItemStub itemStub = session.AddOrderProductItem(
                        itemToAdd.Amount,
                        productItem.Product,
                        newOrderStub,
                        guestStub,
                        itemToAdd.Size);
                    FillItemModifiersInOrder(
                        itemToAdd,
                        session,
                        newOrderStub,
                        itemStub);
                    return;
                }

                // Any line that is not a compound line with a matching primary component is
                // skipped here, because a matching product line has already returned.
                if (!(item is IOrderCompoundItem compoundItem && compoundItem.PrimaryComponent.Product.Id == itemToAdd.ProductId))
                {
                    continue;
                }

                // A compound line is built in steps: the item itself, then its primary component,
                // then its amount, and only then its modifiers.
                INewOrderCompoundItemStub compoundItemStub = session.AddOrderCompoundItem(
                    compoundItem.PrimaryComponent.Product,
                    newOrderStub,
                    guestStub,
                    itemToAdd.Size);
                session.AddPrimaryComponent(
                    compoundItem.PrimaryComponent.Product,
                    newOrderStub,
                    compoundItemStub);
                // A compound item is added with an amount of one; it gets the requested amount here.
                session.ChangeOrderCookingItemAmount(itemToAdd.Amount, compoundItemStub, newOrderStub);
                FillItemModifiersInOrder(
                    itemToAdd,
                    session,
                    newOrderStub,
                    compoundItemStub);
                return;
            }
        }

        /// <summary>
        /// Проверка что пришедшие оплачиваемые позиции в запросе — это все позиции, которые есть в заказе.
        /// </summary>
        public static bool IsOrderContainOnlyPartiallyPaidItems(IOrder order, PayDetails payDetails)
        {
            // The comparison is made against groups, not raw lines. For example, two lines of the
            // same product with no modifiers and amounts 1 and 2 form one group of 3, so the
            // request must hold exactly one entry with amount 3.
            var rawOrderItems = GetItemsGroupedByProductId(order);
            if (payDetails.Items.Count != rawOrderItems.Count)
            {
                return false;
            }

            foreach (var paidItem in payDetails.Items)
            {
                // Find returns only the first group with this product. A matched group is taken
                // out, so each paid item is compared against a group of its own.
                Item itemInOrder = rawOrderItems.Find(oi => oi.ProductId == paidItem.ProductId);
                if (itemInOrder == null)
                {
                    return false;
                }

                // The amount must match exactly. Modifiers are not compared in this method.
                if (paidItem.Amount != itemInOrder.Amount)
                {
                    return false;
                }

                rawOrderItems.Remove(itemInOrder);
            }

            return true;
        }

        /// <summary>
        /// Проверка что пришедшие оплачиваемые позиции в запросе — это часть всех позиций, которые есть в заказе.
        /// </summary>
        public static bool IsOrderContainRequiredPartiallyPaidItems(IOrder order, PayDetails payDetails)
        {
            var orderItems = GetItemsGroupedByProductId(order);
            // Each paid item needs some group with the same product, an amount at least as large,
            // and every modifier of that group present among the paid item's modifiers by product
            // id. Extra paid modifiers are allowed. Groups are not used up, so two paid items may
            // match the same group. An empty request passes.
            return payDetails.Items.All(paidItem => orderItems.Any(orderItem =>
                orderItem.ProductId == paidItem.ProductId
                && orderItem.Amount >= paidItem.Amount
                && orderItem.Modifiers.All(orderItemModifier => paidItem.Modifiers.Any(paidItemModifier => paidItemModifier.ProductId == orderItemModifier.ProductId))));
        }

        public static List<Item> GetItemsGroupedByProductId(IOrder rawOrder)
        {
            var result = new List<Item>();
            // The key ignores size, modifier amounts and modifier order, so lines with the same
            // product and the same set of modifier products end up in one group.
            var groups = GetItems(rawOrder)
                .GroupBy(x => new
                    {
                        x.ProductId,
                        modifiers = GetModifiersStringView(
                            x.Modifiers),
                    });
            foreach (var grouping in groups)
            {
                // Inside a group, modifiers are merged by product id: amounts and result sums are
                // added, and name, price and group come from the first one.
                var modifierGroups = grouping.SelectMany(x => x.Modifiers)
                    .GroupBy(x => x.ProductId);
                var modifiers = new List<ItemModifier>();
                foreach (var modifierGroup in modifierGroups)
                {
                    var modifier = modifierGroup.First();
                    var amount = modifierGroup.Sum(x => x.Amount);
                    var resultSum = modifierGroup.Sum(x => x.ResultSum);
                    var modifierCombined = new ItemModifier(modifier.ProductId, modifier.Name, modifier.Price, amount, resultSum, modifier.GroupId);
                    modifiers.Add(modifierCombined);
                }

                var itemAmount = grouping.Sum(x => x.Amount);
                var resultItemSum = grouping.Sum(x => x.ResultSum);
                var orderItem = grouping.First();
                // A grouped Item has no ItemId because it can stand for several lines. Name, size,
                // price and guest are taken from the group's first line.
                var item = new Item(null, orderItem.ProductId, orderItem.Name, orderItem.Size, orderItem.Price, resultItemSum, itemAmount, modifiers, orderItem.Guest);
                result.Add(item);
            }

            return result;
        }

        public static List<Item> GetItems(IOrder rawOrder)
        {
            var result = new List<Item>();
            // Lines come from the order fetched again by rawOrder.Id, not from rawOrder's own
            // Items. Deleted root lines are skipped.
            var rootOrderItems = PluginContext.Operations.GetOrderById(rawOrder.Id)
                .Items.Where(x => !x.Deleted).ToList();
            foreach (var orderItem in rootOrderItems)
            {
                result.Add(GetItemWithModifiersFromOrderItem(orderItem));
            }

            return result;
        }

        /// <summary>
        /// Метод для того, чтобы записать фактическую оплату в заказе в ОсП. 
        /// Из-за того, что позиции считаются не только по productId, присылаемые позиции к оплате
        /// мапятся с позициями в заказе. При этом сами позиции в заказе никак не меняются.
        /// </summary>
        public static List<Item> GetPaidItemsMappedWithOrderItems(IOrder partiallyPaidOrder, PayDetails payDetails)
        {
            var result = new List<Item>();
            var itemsInOrder = GetItems(partiallyPaidOrder);
            // Received items are handled in request order, so an earlier item for a product gets
            // first claim on the matching lines.
            foreach (var receivedPaidItem in payDetails.Items)
            {
                // если есть совпадения по наборам модификаторов — отдаем соответствующие позиции, иначе подстановка по кол-ву
                var possibleOrderItems = itemsInOrder
                    .Where(itemInOrder => itemInOrder.ProductId == receivedPaidItem.ProductId
                                          && itemInOrder.Modifiers.All(modifierInOrder =>
                                              receivedPaidItem.Modifiers.Any(paidModifier => paidModifier.ProductId == modifierInOrder.ProductId)))
                    .ToList();

                // Each received item consumes candidate lines in order until its amount is used
                // up. Lines it takes whole are removed, so a later received item for the same
                // product maps only to what is left.
                var itemsMappedWithReceivedPaidItem = GetOrderItemsMappedWithReceivedPaidItem(receivedPaidItem, possibleOrderItems);

                // If the candidates run out, the mapped lines cover less than the received amount.
                // A received item with no candidates adds nothing.
                result.AddRange(itemsMappedWithReceivedPaidItem);
                itemsInOrder.RemoveAll(itemsMappedWithReceivedPaidItem.Contains);
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The stub is passed as dynamic, so the AddOrderModifierItem overload is picked at run
        /// time from its actual type, product or compound. The (int) cast drops any fractional part
        /// of a modifier amount, such as one produced by a split.
        /// </summary>
        private static void FillItemModifiersInOrder(Item item, IEditSession session, INewOrderStub orderStub, INewOrderRootItemStub itemStub)
        {
            foreach (ItemModifier modifier in item.Modifiers)
            {
                IProduct product = PluginContext.Operations.TryGetProductById(modifier.ProductId);
                IProductGroup group = null;

                // A group is looked up only for a present, non-empty GroupId. Otherwise the
                // modifier is added with a null group.
                if (modifier.GroupId.HasValue && !modifier.GroupId.Equals(Guid.Empty))
                {
                    group = PluginContext.Operations.TryGetProductGroupById((Guid)modifier.GroupId);
                }

                session.AddOrderModifierItem((int)modifier.Amount, product, group, orderStub, (dynamic)itemStub);
            }
        }

        /// <summary>
        /// Product lines take price, sum and modifiers from the line and its AssignedModifiers.
        /// Compound lines take product, name, price and sum from the primary component, and
        /// modifiers from CommonModifiers. Amount, size and guest come from the line in both cases.
        /// </summary>
        private static Item GetItemWithModifiersFromOrderItem(IOrderRootItem orderItem)
        {
            switch (orderItem)
            {
                case IOrderProductItem productItem:
                {
                    return new Item(
                        productItem.Id,
                        productItem.Product.Id,
                        productItem.Product.Name,
                        productItem.Size,
                        productItem.Price,
                        productItem.ResultSum,
                        productItem.Amount,
                        new List<ItemModifier>(productItem.AssignedModifiers.Where(x => !x.Deleted)
                            .Select(CreateModifier)),
                        productItem.Guest);
                }

                case IOrderCompoundItem compoundItem:
                {
                    return new Item(
                        compoundItem.Id,
                        compoundItem.PrimaryComponent.Product.Id,
                        compoundItem.PrimaryComponent.Product.Name,
                        compoundItem.Size,
                        compoundItem.PrimaryComponent.Price,
                        compoundItem.PrimaryComponent.ResultSum,
                        compoundItem.Amount,
                        new List<ItemModifier>(compoundItem.CommonModifiers.Where(x => !x.Deleted).Select(CreateModifier)),
                        compoundItem.Guest);
                }

                // Any other root item type stops the whole conversion with an exception.
                default: throw new Exception(string.Format(Language.EUndefinedProductType, orderItem));
            }
        }

        /// <summary>
        /// A modifier without a product group gets a null GroupId.
        /// </summary>
        private static ItemModifier CreateModifier(IOrderModifierItem orderModifier)
        {
            return new ItemModifier(
                orderModifier.Product.Id,
                orderModifier.Product.Name,
                orderModifier.Price,
                orderModifier.Amount,
                orderModifier.ResultSum,
                orderModifier.ProductGroup?.Id);
        }

        /// <summary>
        /// Concatenates modifier product ids in sorted order with no separator, so the same set
        /// gives the same string whatever its input order. It is used only as a grouping key.
        /// </summary>
        private static string GetModifiersStringView(List<ItemModifier> modifiers)
        {
            var stringView = new StringBuilder();
            foreach (var modifier in modifiers.OrderBy(x => x.ProductId))
            {
                stringView.Append(modifier.ProductId);
            }

            return stringView.ToString();
        }

        /// <summary>
        /// Walks the candidates in list order until the received amount is used up. A line that
        /// fits into the remainder is added as the same object. For example, with 5 to pay and
        /// lines of 2 and 4, the first is taken whole, leaving 3; the second is split into a copy
        /// of 3 while the line keeps 1.
        /// </summary>
        private static List<Item> GetOrderItemsMappedWithReceivedPaidItem(ReceivedPayedItem receivedPaidItem, List<Item> possibleOrderItems)
        {
            var electedOrderItems = new List<Item>();
            var receivedPaidItemAmount = (decimal)receivedPaidItem.Amount;
            foreach (var item in possibleOrderItems)
            {
                if (receivedPaidItemAmount == decimal.Zero)
                {
                    break;
                }

                if (item.Amount <= receivedPaidItemAmount)
                {
                    electedOrderItems.Add(item);
                    receivedPaidItemAmount -= item.Amount;
                }
                else if (item.Amount > receivedPaidItemAmount)
                {
                    // This line is partly paid. A copy of it takes what remains to be paid, with
                    // the same share of the line's sum and of every modifier's amount and sum; the
                    // line keeps the rest. For example, with 1.5 remaining and a line of 3, the
                    // copy gets 1.5 and half of each, and the remainder drops to zero. This changes
                    // the Item objects, not the order.
                    var paidShare = receivedPaidItemAmount / item.Amount;
                    var paidItem = new Item(item.ItemId, item.ProductId, item.Name, item.Size, item.Price, item.ResultSum * paidShare, receivedPaidItemAmount,
                        item.Modifiers.Select(m => new ItemModifier(m.ProductId, m.Name, m.Price, m.Amount * paidShare, m.ResultSum * paidShare, m.GroupId)).ToList(), item.Guest);
                    item.Amount -= paidItem.Amount;
                    item.ResultSum -= paidItem.ResultSum;
                    foreach (var modifier in item.Modifiers)
                    {
                        modifier.Amount -= modifier.Amount * paidShare;
                        modifier.ResultSum -= modifier.ResultSum * paidShare;
                    }

                    electedOrderItems.Add(paidItem);
                    // Subtracting the whole split amount brings the remainder to zero, so the loop
                    // stops at the next line.
                    receivedPaidItemAmount -= paidItem.Amount;
                }
            }

            return electedOrderItems;
        }

        #endregion
    }
}
