// Stand-in for the Brarovo Front host API: the in-memory terminal's edit sessions, their stubs and the changes they apply.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Editors.Stubs;

namespace Brarovo.Front.Api.InMemory
{
    /// <summary>Something an edit session creates, known by the id it will get.</summary>
    public abstract class NewEntityStub : INewEntityStub
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class NewOrderStub : NewEntityStub, INewOrderStub
    {
    }

    public sealed class NewOrderGuestStub : NewEntityStub, IOrderGuestItemStub
    {
    }

    public sealed class NewOrderProductItemStub : NewEntityStub, INewOrderProductItemStub
    {
    }

    public sealed class NewOrderCompoundItemStub : NewEntityStub, INewOrderCompoundItemStub
    {
    }

    /// <summary>Queues changes; the terminal applies them all at once on SubmitChanges.</summary>
    internal sealed class EditSession : IEditSession
    {
        private readonly List<Action<EditContext>> _changes = new List<Action<EditContext>>();
        private bool _submitted;

        internal IReadOnlyList<Action<EditContext>> TakeChanges()
        {
            if (_submitted) throw new InvalidOperationException("This edit session has already been submitted.");
            _submitted = true;
            return _changes;
        }

        private void Queue(Action<EditContext> change)
        {
            if (_submitted) throw new InvalidOperationException("This edit session has already been submitted.");
            _changes.Add(change);
        }

        private static T NotNull<T>(T value, string name) where T : class =>
            value ?? throw new ArgumentNullException(name);

        public INewOrderStub CreateOrder(IEnumerable<ITable> tables, IUser waiter = null)
        {
            var stub = new NewOrderStub();
            var tableIds = (tables ?? Enumerable.Empty<ITable>()).Select(t => t.Id).ToList();
            var waiterId = waiter?.Id;
            Queue(c => c.CreateOrder(stub.Id, tableIds.Select(c.Data.Table), waiterId == null ? null : c.Data.User(waiterId.Value)));
            return stub;
        }

        public void SetOrderType(IOrderType orderType, IOrderStub order)
        {
            NotNull(order, nameof(order));
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                o.OrderTypeValue = orderType == null ? null : c.Data.OrderType(((OrderType)orderType).Id);
            });
        }

        public IOrderGuestItemStub AddOrderGuest(string name, IOrderStub order)
        {
            NotNull(order, nameof(order));
            var stub = new NewOrderGuestStub();
            Queue(c => c.AddGuest(c.EditableOrder(order), stub.Id, name));
            return stub;
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order,
            IOrderGuestItemStub guest, IProductSize size) =>
            AddOrderProductItem(amount, product, order, guest, size, null);

        /// <summary>With a price, the dish is sold at that price; its product must allow an open price.</summary>
        internal INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order,
            IOrderGuestItemStub guest, IProductSize size, decimal? openPrice)
        {
            NotNull(product, nameof(product));
            NotNull(order, nameof(order));
            var stub = new NewOrderProductItemStub();
            Queue(c =>
            {
                if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount), amount, "The amount must be positive.");
                var o = c.EditableOrder(order);
                var p = c.Data.Product(product.Id);
                if (!p.IsActive) throw new InvalidOperationException($"Product {p.Name} is not active.");
                if (openPrice != null && !p.CanSetOpenPrice)
                    throw new InvalidOperationException($"Product {p.Name} does not allow an open price.");
                var s = c.SizeOf(p, size);
                c.MarkCreated(stub.Id);
                o.ItemList.Add(new OrderProductItem(stub.Id, p, openPrice ?? p.PriceFor(s))
                {
                    Amount = amount,
                    SizeValue = s,
                    GuestValue = c.Guest(o, guest),
                    Status = OrderItemStatus.Added,
                });
            });
            return stub;
        }

        public INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrderStub order,
            IOrderGuestItemStub guest, IProductSize size)
        {
            NotNull(product, nameof(product));
            NotNull(order, nameof(order));
            var stub = new NewOrderCompoundItemStub();
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                var p = c.Data.Product(product.Id);
                c.MarkCreated(stub.Id);
                o.ItemList.Add(new OrderCompoundItem(stub.Id)
                {
                    Amount = 1,
                    SizeValue = c.SizeOf(p, size),
                    GuestValue = c.Guest(o, guest),
                    Status = OrderItemStatus.Added,
                });
            });
            return stub;
        }

        public void AddPrimaryComponent(IProduct product, IOrderStub order, INewOrderCompoundItemStub compoundItem)
        {
            NotNull(product, nameof(product));
            NotNull(order, nameof(order));
            NotNull(compoundItem, nameof(compoundItem));
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                var item = c.Item(o, compoundItem) as OrderCompoundItem
                           ?? throw new InvalidOperationException("Only a compound item has a primary component.");
                var p = c.Data.Product(product.Id);
                item.SetPrimaryComponent(p, p.PriceFor(item.SizeValue));
            });
        }

        public void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrderStub order,
            INewOrderProductItemStub productItem) =>
            AddModifier(amount, product, productGroup, order, NotNull(productItem, nameof(productItem)));

        public void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrderStub order,
            INewOrderCompoundItemStub compoundItem) =>
            AddModifier(amount, product, productGroup, order, NotNull(compoundItem, nameof(compoundItem)));

        private void AddModifier(int amount, IProduct product, IProductGroup productGroup, IOrderStub order, object item)
        {
            NotNull(product, nameof(product));
            NotNull(order, nameof(order));
            Queue(c =>
            {
                if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount), amount, "The amount must be positive.");
                var o = c.EditableOrder(order);
                var target = c.Item(o, item);
                var p = c.Data.Product(product.Id);
                var group = productGroup == null ? p.Group : c.Data.Group(productGroup.Id);
                target.ModifierList.Add(new OrderModifierItem(Guid.NewGuid(), p, group, p.Price, amount));
            });
        }

        public void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, IOrderStub order)
        {
            NotNull(item, nameof(item));
            NotNull(order, nameof(order));
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                c.LiveItem(o, item).ChangeAmount(amount);
            });
        }

        public IOrderCookingItemStub SplitOrderCookingItem(decimal amount, IOrderStub order, IOrderCookingItemStub item)
        {
            NotNull(order, nameof(order));
            NotNull(item, nameof(item));
            NewEntityStub stub = item is IOrderCompoundItem || item is INewOrderCompoundItemStub
                ? new NewOrderCompoundItemStub()
                : (NewEntityStub)new NewOrderProductItemStub();
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                var source = c.LiveItem(o, item);
                var part = source.SplitOff(stub.Id, amount);
                o.ItemList.Insert(o.ItemList.IndexOf(source) + 1, part);
                c.MarkCreated(stub.Id);
            });
            return (IOrderCookingItemStub)stub;
        }

        public void MoveOrderItemToAnotherOrder(IOrderRootItemStub item, IOrderStub sourceOrder,
            IOrderGuestItemStub targetGuest, IOrderStub targetOrder)
        {
            NotNull(item, nameof(item));
            NotNull(sourceOrder, nameof(sourceOrder));
            NotNull(targetOrder, nameof(targetOrder));
            Queue(c =>
            {
                var source = c.EditableOrder(sourceOrder);
                var target = c.EditableOrder(targetOrder);
                if (ReferenceEquals(source, target)) throw new InvalidOperationException("An item cannot move to its own order.");
                var moving = c.LiveItem(source, item);
                source.ItemList.Remove(moving);
                moving.GuestValue = c.Guest(target, targetGuest);
                target.ItemList.Add(moving);
            });
        }

        public void DeleteOrderItem(IOrderStub order, IOrderRootItemStub item)
        {
            NotNull(order, nameof(order));
            NotNull(item, nameof(item));
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                var target = c.LiveItem(o, item);
                if (target.Status != OrderItemStatus.Added)
                    throw new InvalidOperationException($"Item {target.Id} has been printed: delete it as a printed item.");
                o.ItemList.Remove(target);
            });
        }

        public void DeletePrintedOrderItems(string reason, WriteoffOptions writeoffOptions, IOrderStub order,
            IEnumerable<IOrderRootItemStub> items)
        {
            NotNull(writeoffOptions, nameof(writeoffOptions));
            NotNull(order, nameof(order));
            var list = NotNull(items, nameof(items)).ToList();
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                foreach (var item in list) c.LiveItem(o, item).Deleted = true;
            });
        }

        public void AddExternalPaymentItem(decimal paymentSum, bool needSurrender,
            IPaymentItemAdditionalData commissionData, object organizationDetailsInfo, IPaymentType paymentType,
            IOrderStub orderStub, IOrderGuestItemStub guestStub)
        {
            NotNull(paymentType, nameof(paymentType));
            NotNull(orderStub, nameof(orderStub));
            Queue(c =>
            {
                if (paymentSum < 0) throw new ArgumentOutOfRangeException(nameof(paymentSum), paymentSum, "A payment cannot be negative.");
                var o = c.PayableOrder(orderStub);
                o.PaymentList.Add(new PaymentItem(Guid.NewGuid(), c.Data.PaymentType(paymentType.Id), paymentSum));
            });
        }

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrderStub order)
        {
            NotNull(discountType, nameof(discountType));
            NotNull(order, nameof(order));
            Queue(c =>
            {
                var type = c.Data.DiscountType(discountType.Id);
                if (!type.DiscountByFlexibleSum) throw new InvalidOperationException($"Discount {type.Name} is not by a flexible sum.");
                if (sum <= 0) throw new ArgumentOutOfRangeException(nameof(sum), sum, "The sum must be positive.");
                c.EditableOrder(order).DiscountList.Add(new OrderDiscountItem(Guid.NewGuid(), type, sum));
            });
        }

        public void DeleteDiscount(IOrderDiscountItem discount, IOrderStub order)
        {
            var id = (NotNull(discount, nameof(discount)) as OrderDiscountItem
                      ?? throw new ArgumentException("Not a discount of this terminal.", nameof(discount))).Id;
            NotNull(order, nameof(order));
            Queue(c =>
            {
                var o = c.EditableOrder(order);
                if (o.DiscountList.RemoveAll(d => d.Id == id) == 0)
                    throw new InvalidOperationException($"Order #{o.Number} has no discount {id}.");
            });
        }

        public void ChangeDeliveryAddress(AddressDto address, IDeliveryOrder order)
        {
            NotNull(address, nameof(address));
            NotNull(order, nameof(order));
            var a = new AddressDto
            {
                AdditionalInfo = address.AdditionalInfo, House = address.House, Building = address.Building,
                Doorphone = address.Doorphone, Entrance = address.Entrance,
                ExternalCartographyId = address.ExternalCartographyId, Flat = address.Flat, Floor = address.Floor,
                Index = address.Index, StreetId = address.StreetId, RegionId = address.RegionId,
            };
            Queue(c =>
            {
                var o = c.EditableOrder(order) as TerminalDeliveryOrder
                        ?? throw new InvalidOperationException($"Order {order.Id} is not a delivery order.");
                o.AddressValue = new Address
                {
                    Street = c.Street(a.StreetId),
                    Region = a.RegionId == null ? null : c.Data.Region(a.RegionId.Value),
                    AdditionalInfo = a.AdditionalInfo, House = a.House, Building = a.Building,
                    Doorphone = a.Doorphone, Entrance = a.Entrance, ExternalCartographyId = a.ExternalCartographyId,
                    Flat = a.Flat, Floor = a.Floor, Index = a.Index,
                };
            });
        }

        internal void CreateStreet(Guid id, string name, ICity city)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A street needs a name.", nameof(name));
            NotNull(city, nameof(city));
            Queue(c => c.CreateStreet(id, name, c.Data.City(city.Id)));
        }
    }

    /// <summary>
    /// One submit: changes work on copies of the orders they touch, which replace the saved ones
    /// only when every change has been applied.
    /// </summary>
    internal sealed class EditContext
    {
        private readonly Dictionary<Guid, TerminalOrder> _orders = new Dictionary<Guid, TerminalOrder>();
        private readonly List<Street> _newStreets = new List<Street>();
        private readonly HashSet<Guid> _createdIds = new HashSet<Guid>();

        public EditContext(RestaurantData data, User user)
        {
            Data = data;
            User = user;
        }

        public RestaurantData Data { get; }
        public User User { get; }
        public DateTime Now { get; } = DateTime.Now;

        public static Guid IdOf(object stub)
        {
            switch (stub)
            {
                case null: throw new ArgumentNullException(nameof(stub));
                case NewEntityStub s: return s.Id;
                case IOrder o: return o.Id;
                case IOrderRootItem i: return i.Id;
                case IOrderGuestItem g: return g.Id;
                default: throw new ArgumentException($"{stub.GetType().Name} is not a stub of this terminal.");
            }
        }

        /// <summary>The copy of the order this submit works on.</summary>
        public TerminalOrder Order(object stub)
        {
            var id = IdOf(stub);
            if (_orders.TryGetValue(id, out var order)) return order;
            order = Data.FindOrder(id)?.Clone()
                    ?? throw new KeyNotFoundException($"Unknown order {id}" + (stub is NewOrderStub ? " (a new order of another session?)." : "."));
            _orders.Add(id, order);
            return order;
        }

        /// <summary>An order whose items and discounts may change: one not billed, closed or deleted.</summary>
        public TerminalOrder EditableOrder(object stub)
        {
            var order = Order(stub);
            if (order.Status == OrderStatus.Bill)
                throw new InvalidOperationException($"Order #{order.Number} has its bill printed: cancel the bill first.");
            if (order.Status != OrderStatus.New)
                throw new InvalidOperationException($"Order #{order.Number} is {order.Status}.");
            return order;
        }

        /// <summary>An order that may still be paid: new or billed.</summary>
        public TerminalOrder PayableOrder(object stub)
        {
            var order = Order(stub);
            if (order.Status != OrderStatus.New && order.Status != OrderStatus.Bill)
                throw new InvalidOperationException($"Order #{order.Number} is {order.Status}.");
            return order;
        }

        public TerminalOrder CreateOrder(Guid id, IEnumerable<TerminalTable> tables, User waiter)
        {
            var number = Math.Max(Data.NextOrderNumber(), _orders.Values.Select(o => o.Number + 1).DefaultIfEmpty(1).Max());
            var order = new TerminalOrder(id, number, Now) { Status = OrderStatus.New, WaiterValue = waiter };
            order.TableList.AddRange(tables);
            _orders.Add(id, order);
            _createdIds.Add(id);
            return order;
        }

        public OrderGuestItem AddGuest(TerminalOrder order, Guid id, string name)
        {
            var guest = new OrderGuestItem(id, string.IsNullOrEmpty(name) ? $"Guest {order.GuestList.Count + 1}" : name);
            order.GuestList.Add(guest);
            _createdIds.Add(id);
            return guest;
        }

        /// <summary>The order's guest given by the stub; with none given, its first guest (added if it has none).</summary>
        public OrderGuestItem Guest(TerminalOrder order, IOrderGuestItemStub stub)
        {
            if (stub == null)
                return order.GuestList.FirstOrDefault() ?? AddGuest(order, Guid.NewGuid(), null);
            var id = IdOf(stub);
            return order.GuestList.FirstOrDefault(g => g.Id == id)
                   ?? throw new KeyNotFoundException($"Order #{order.Number} has no guest {id}.");
        }

        public OrderCookingItem Item(TerminalOrder order, object stub)
        {
            var id = IdOf(stub);
            return order.ItemList.FirstOrDefault(i => i.Id == id)
                   ?? throw new KeyNotFoundException($"Order #{order.Number} has no item {id}.");
        }

        public OrderCookingItem LiveItem(TerminalOrder order, object stub)
        {
            var item = Item(order, stub);
            if (item.Deleted) throw new InvalidOperationException($"Item {item.Id} of order #{order.Number} is deleted.");
            return item;
        }

        public ProductSize SizeOf(Product product, IProductSize size) =>
            size == null ? null : RestaurantData.Size(product, ((ProductSize)size).Id);

        public Street Street(Guid id) => _newStreets.FirstOrDefault(s => s.Id == id) ?? Data.Street(id);

        public void CreateStreet(Guid id, string name, City city)
        {
            if (Data.Streets.Concat(_newStreets).Any(s => s.Id == id))
                throw new InvalidOperationException($"A street with id {id} already exists.");
            _newStreets.Add(new Street(id, name, city));
            _createdIds.Add(id);
        }

        /// <summary>Checks the changed orders, then saves them.</summary>
        public SubmittedEntities Commit()
        {
            foreach (var order in _orders.Values)
            {
                var unfinished = order.ItemList.OfType<OrderCompoundItem>().FirstOrDefault(i => i.PrimaryComponentValue == null);
                if (unfinished != null)
                    throw new InvalidOperationException($"Compound item {unfinished.Id} of order #{order.Number} has no primary component.");
            }

            foreach (var order in _orders.Values) Data.ReplaceOrder(order);
            Data.Streets.AddRange(_newStreets);

            var created = new Dictionary<Guid, object>();
            foreach (var id in _createdIds)
            {
                created[id] = (object)_orders.Values.FirstOrDefault(o => o.Id == id)
                              ?? _newStreets.FirstOrDefault(s => s.Id == id)
                              ?? (object)_orders.Values.SelectMany(o => o.GuestList).FirstOrDefault(g => g.Id == id)
                              ?? _orders.Values.SelectMany(o => o.ItemList).FirstOrDefault(i => i.Id == id);
            }
            return new SubmittedEntities(created);
        }

        public void MarkCreated(Guid id) => _createdIds.Add(id);
    }

    internal sealed class SubmittedEntities : ISubmittedEntities
    {
        private readonly IReadOnlyDictionary<Guid, object> _entities;

        public SubmittedEntities(IReadOnlyDictionary<Guid, object> entities)
        {
            _entities = entities;
        }

        public T Get<T>(INewEntityStub stub)
        {
            var id = EditContext.IdOf(stub);
            if (!_entities.TryGetValue(id, out var entity) || entity == null)
                throw new KeyNotFoundException($"Nothing was created for stub {id}.");
            return (T)entity;
        }
    }
}
