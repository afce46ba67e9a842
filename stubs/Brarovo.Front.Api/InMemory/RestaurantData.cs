// Stand-in for the Brarovo Front host API: the in-memory terminal's data, built from the restaurant JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.InMemory
{
    /// <summary>Everything the terminal holds. Only used under the terminal's lock.</summary>
    internal sealed class RestaurantData
    {
        public readonly List<RestaurantSection> Sections = new List<RestaurantSection>();
        public readonly List<TerminalTable> Tables = new List<TerminalTable>();
        public readonly List<User> Users = new List<User>();
        public User CurrentUser;
        public readonly List<ProductGroup> Groups = new List<ProductGroup>();
        public readonly List<Product> Products = new List<Product>();
        public readonly List<PaymentType> PaymentTypes = new List<PaymentType>();
        public readonly List<DiscountType> DiscountTypes = new List<DiscountType>();
        public readonly List<DonationType> DonationTypes = new List<DonationType>();
        public readonly List<RemovalType> RemovalTypes = new List<RemovalType>();
        public readonly List<OrderType> OrderTypes = new List<OrderType>();
        public readonly List<Region> Regions = new List<Region>();
        public readonly List<City> Cities = new List<City>();
        public readonly List<Street> Streets = new List<Street>();

        /// <summary>Orders and delivery orders, oldest first; each entry is replaced, never changed.</summary>
        public readonly List<TerminalOrder> Orders = new List<TerminalOrder>();

        public readonly List<ReserveRecord> Reserves = new List<ReserveRecord>();
        public readonly Dictionary<ProductAndSize, decimal> StopList = new Dictionary<ProductAndSize, decimal>();

        public static RestaurantData FromJson(string json)
        {
            var j = JsonConvert.DeserializeObject<RestaurantJson>(json, RestaurantJson.Settings)
                    ?? throw new InvalidOperationException("The restaurant JSON is empty.");
            var d = new RestaurantData();
            foreach (var s in j.Sections)
            {
                var tables = s.Tables.Select(t => new TerminalTable(t.Id, t.Number, t.Name, t.IsActive)).ToList();
                d.Tables.AddRange(tables);
                d.Sections.Add(new RestaurantSection(s.Id, s.Name, tables));
            }
            d.Users.AddRange(j.Users.Select(u => new User(u.Id, u.Name, u.Pin, u.Type, u.IsSessionOpen, u.IsDeleted)));
            d.CurrentUser = j.CurrentUserId == null ? null : d.User(j.CurrentUserId.Value);
            d.Groups.AddRange(j.ProductGroups.Select(g => new ProductGroup(g.Id, g.Name)));
            d.Products.AddRange(j.Products.Select(p => new Product(p.Id, p.Name, p.Price, p.CanSetOpenPrice, p.IsActive,
                p.CookingPlaceType, p.GroupId == null ? null : d.Group(p.GroupId.Value),
                p.Sizes.Select(s => new ProductSize(s.Id, s.Name, s.Price)).ToList())));
            d.PaymentTypes.AddRange(j.PaymentTypes.Select(p => new PaymentType(p.Id, p.Name, p.Kind)));
            d.DiscountTypes.AddRange(j.DiscountTypes.Select(t =>
                new DiscountType(t.Id, t.Name, t.IsActive, t.DiscountByFlexibleSum, t.IsSurcharge, t.Percent)));
            d.DonationTypes.AddRange(j.DonationTypes.Select(t =>
                new DonationType(t.Id, t.Name, t.PaymentTypeIds.Select(d.PaymentType).ToList())));
            d.RemovalTypes.AddRange(j.RemovalTypes.Select(t => new RemovalType(t.Id, t.Name, t.WriteoffType)));
            d.OrderTypes.AddRange(j.OrderTypes.Select(t => new OrderType(t.Id, t.Name, t.OrderServiceType)));
            d.Regions.AddRange(j.Regions.Select(r => new Region(r.Id, r.Name)));
            foreach (var c in j.Cities)
            {
                var city = new City(c.Id, c.Name);
                d.Cities.Add(city);
                d.Streets.AddRange(c.Streets.Select(s => new Street(s.Id, s.Name, city)));
            }

            Unique(d.Tables, t => t.Id, "table");
            Unique(d.Users, u => u.Id, "user");
            Unique(d.Products, p => p.Id, "product");
            Unique(d.PaymentTypes, p => p.Id, "payment type");
            Unique(d.DiscountTypes, t => t.Id, "discount type");
            Unique(d.Streets, s => s.Id, "street");

            var now = DateTime.Now;
            foreach (var o in j.Orders) d.Orders.Add(d.BuildOrder(o, false, now));
            foreach (var o in j.DeliveryOrders) d.Orders.Add(d.BuildOrder(o, true, now));
            foreach (var r in j.Reserves)
            {
                d.Order(r.OrderId);
                d.Reserves.Add(new ReserveRecord(r.Id, r.OrderId, r.Status));
            }
            foreach (var s in j.StopList)
            {
                var product = d.Product(s.ProductId);
                d.StopList[new ProductAndSize(product, Size(product, s.SizeId))] = s.Amount;
            }
            return d;
        }

        /// <summary>Builds an order from JSON, resolving its ids against this data (the order is not added).</summary>
        public TerminalOrder BuildOrder(OrderJson j, bool delivery, DateTime now)
        {
            var id = j.Id ?? Guid.NewGuid();
            if (FindOrder(id) != null) throw new InvalidOperationException($"An order with id {id} already exists.");
            if (!delivery && j.Address != null)
                throw new InvalidOperationException($"Order {id} has an address: put it among the delivery orders.");

            var number = j.Number ?? NextOrderNumber();
            var order = delivery ? new TerminalDeliveryOrder(id, number, j.OpenTime ?? now) : new TerminalOrder(id, number, j.OpenTime ?? now);
            order.Status = j.Status;
            order.BillTime = j.BillTime ?? (j.Status == OrderStatus.Bill ? now : (DateTime?)null);
            order.OrderTypeValue = j.OrderTypeId == null ? null : OrderType(j.OrderTypeId.Value);
            order.WaiterValue = j.WaiterId == null ? null : User(j.WaiterId.Value);
            order.CashierValue = j.CashierId == null ? null : User(j.CashierId.Value);
            order.TableList.AddRange(j.TableIds.Select(Table));
            if (j.Guests.Count == 0) order.GuestList.Add(new OrderGuestItem(Guid.NewGuid(), "Guest 1"));
            order.GuestList.AddRange(j.Guests.Select(g => new OrderGuestItem(g.Id, g.Name)));
            foreach (var item in j.Items) order.ItemList.Add(BuildItem(item, order));
            foreach (var discount in j.Discounts)
            {
                var type = DiscountType(discount.DiscountTypeId);
                if (type.DiscountByFlexibleSum && discount.Sum == null)
                    throw new InvalidOperationException($"Order {id}: the flexible discount {type.Name} needs a sum.");
                order.DiscountList.Add(new OrderDiscountItem(discount.Id ?? Guid.NewGuid(), type,
                    type.DiscountByFlexibleSum ? discount.Sum : null));
            }
            order.PaymentList.AddRange(j.Payments.Select(p =>
                new PaymentItem(p.Id ?? Guid.NewGuid(), PaymentType(p.PaymentTypeId), p.Sum)));
            order.ComboList.AddRange(j.Combos.Select(c => new OrderCombo(c.Id, c.SourceActionId, c.ProgramId, c.Amount,
                c.Price, new Dictionary<Guid, Guid>(c.OrderRootItemsByGroups))));
            foreach (var pair in j.ExternalData) order.ExternalData[pair.Key] = pair.Value;
            if (order is TerminalDeliveryOrder deliveryOrder && j.Address != null)
            {
                var a = j.Address;
                deliveryOrder.AddressValue = new Address
                {
                    Street = Street(a.StreetId),
                    Region = a.RegionId == null ? null : Region(a.RegionId.Value),
                    House = a.House,
                    Building = a.Building,
                    Flat = a.Flat,
                    Floor = a.Floor,
                    Entrance = a.Entrance,
                    Doorphone = a.Doorphone,
                    Index = a.Index,
                    ExternalCartographyId = a.ExternalCartographyId,
                    AdditionalInfo = a.AdditionalInfo,
                };
            }
            return order;
        }

        private OrderCookingItem BuildItem(ItemJson j, TerminalOrder order)
        {
            var id = j.Id ?? Guid.NewGuid();
            if (j.Amount <= 0) throw new InvalidOperationException($"Item {id}: the amount must be positive.");
            OrderCookingItem item;
            List<ModifierJson> modifiers;
            if (j.PrimaryComponent != null)
            {
                if (j.ProductId != null || j.Modifiers.Count > 0)
                    throw new InvalidOperationException($"Item {id}: a compound item has primaryComponent and commonModifiers.");
                var product = Product(j.PrimaryComponent.ProductId);
                var size = Size(product, j.SizeId);
                var compound = new OrderCompoundItem(id) { SizeValue = size };
                compound.SetPrimaryComponent(product, j.PrimaryComponent.Price ?? j.Price ?? product.PriceFor(size));
                item = compound;
                modifiers = j.CommonModifiers;
            }
            else
            {
                if (j.ProductId == null || j.CommonModifiers.Count > 0)
                    throw new InvalidOperationException($"Item {id}: a dish has productId and modifiers.");
                var product = Product(j.ProductId.Value);
                var size = Size(product, j.SizeId);
                item = new OrderProductItem(id, product, j.Price ?? product.PriceFor(size)) { SizeValue = size };
                modifiers = j.Modifiers;
            }
            item.Amount = j.Amount;
            item.Status = j.Status;
            item.Deleted = j.Deleted;
            item.GuestValue = j.GuestId == null
                ? order.GuestList[0]
                : order.GuestList.FirstOrDefault(g => g.Id == j.GuestId)
                  ?? throw new InvalidOperationException($"Item {id}: order {order.Id} has no guest {j.GuestId}.");
            foreach (var m in modifiers)
            {
                var product = Product(m.ProductId);
                item.ModifierList.Add(new OrderModifierItem(m.Id ?? Guid.NewGuid(), product,
                    m.GroupId == null ? product.Group : Group(m.GroupId.Value), m.Price ?? product.Price, m.Amount)
                {
                    Deleted = m.Deleted
                });
            }
            return item;
        }

        public int NextOrderNumber() => Orders.Count == 0 ? 1 : Orders.Max(o => o.Number) + 1;

        public TerminalOrder FindOrder(Guid id) => Orders.FirstOrDefault(o => o.Id == id);

        public TerminalOrder Order(Guid id) => FindOrder(id) ?? throw NotFound("order", id);

        public void ReplaceOrder(TerminalOrder order)
        {
            var index = Orders.FindIndex(o => o.Id == order.Id);
            if (index < 0) Orders.Add(order);
            else Orders[index] = order;
        }

        public TerminalTable Table(Guid id) => Tables.FirstOrDefault(t => t.Id == id) ?? throw NotFound("table", id);
        public User User(Guid id) => Users.FirstOrDefault(u => u.Id == id) ?? throw NotFound("user", id);
        public ProductGroup Group(Guid id) => Groups.FirstOrDefault(g => g.Id == id) ?? throw NotFound("product group", id);
        public Product Product(Guid id) => Products.FirstOrDefault(p => p.Id == id) ?? throw NotFound("product", id);
        public PaymentType PaymentType(Guid id) => PaymentTypes.FirstOrDefault(p => p.Id == id) ?? throw NotFound("payment type", id);
        public DiscountType DiscountType(Guid id) => DiscountTypes.FirstOrDefault(t => t.Id == id) ?? throw NotFound("discount type", id);
        public DonationType DonationType(Guid id) => DonationTypes.FirstOrDefault(t => t.Id == id) ?? throw NotFound("donation type", id);
        public OrderType OrderType(Guid id) => OrderTypes.FirstOrDefault(t => t.Id == id) ?? throw NotFound("order type", id);
        public Region Region(Guid id) => Regions.FirstOrDefault(r => r.Id == id) ?? throw NotFound("region", id);
        public City City(Guid id) => Cities.FirstOrDefault(c => c.Id == id) ?? throw NotFound("city", id);
        public Street Street(Guid id) => Streets.FirstOrDefault(s => s.Id == id) ?? throw NotFound("street", id);

        public static ProductSize Size(Product product, Guid? sizeId) =>
            sizeId == null
                ? null
                : product.Sizes.FirstOrDefault(s => s.Id == sizeId)
                  ?? throw new KeyNotFoundException($"Product {product.Name} has no size {sizeId}.");

        public static KeyNotFoundException NotFound(string what, Guid id) => new KeyNotFoundException($"Unknown {what} {id}.");

        private static void Unique<T>(IEnumerable<T> items, Func<T, Guid> key, string what)
        {
            var duplicate = items.GroupBy(key).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null) throw new InvalidOperationException($"Two of the {what}s have the id {duplicate.Key}.");
        }
    }

    internal sealed class ReserveRecord
    {
        public ReserveRecord(Guid id, Guid orderId, ReserveStatus status)
        {
            Id = id;
            OrderId = orderId;
            Status = status;
        }

        public Guid Id { get; }
        public Guid OrderId { get; }
        public ReserveStatus Status { get; }
    }
}
