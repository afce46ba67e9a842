// Stand-in for the Brarovo Front host API: the in-memory terminal's operations on its data.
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

namespace Brarovo.Front.Api.InMemory
{
    public sealed partial class InMemoryTerminal
    {
        private T Read<T>(Func<RestaurantData, T> read)
        {
            lock (_sync) return read(_data);
        }

        /// <summary>Applies one change under the lock; the orders it changed are saved only if it succeeds.</summary>
        private T Edit<T>(ICredentials credentials, Func<EditContext, T> change)
        {
            lock (_sync)
            {
                var context = new EditContext(_data, UserOf(credentials));
                var result = change(context);
                context.Commit();
                return result;
            }
        }

        private User UserOf(ICredentials credentials)
        {
            if (credentials == null) throw new ArgumentNullException(nameof(credentials));
            var user = (credentials as Credentials)?.User
                       ?? throw new ArgumentException("Not credentials of this terminal.", nameof(credentials));
            return _data.User(user.Id);
        }

        public void AddNotificationMessage(string message, string source) =>
            _log.Info($"Terminal notification from {source}: {message}");

        public void AddErrorMessage(string message, string source) =>
            _log.Error($"Terminal error message from {source}: {message}");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<string> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            var button = new KeyValuePair<string, Action<string>>(caption, callback);
            lock (_sync) _buttons.Add(button);
            return new Unsubscriber(() =>
            {
                lock (_sync) _buttons.Remove(button);
            });
        }

        public ICredentials AuthenticateByPin(string pin) => Read(d =>
        {
            var user = d.Users.FirstOrDefault(u => !u.IsDeleted && !string.IsNullOrEmpty(pin) && u.Pin == pin)
                       ?? throw new UnauthorizedAccessException("No user has that PIN.");
            return (ICredentials)new Credentials(user);
        });

        public IUser GetCurrentUser() => Read(d => d.CurrentUser);

        public IReadOnlyList<IUser> GetUsers(bool includeDeleted = false) =>
            Read(d => d.Users.Where(u => includeDeleted || !u.IsDeleted).ToList());

        public IOrder GetOrderById(Guid orderId) => Read(d => d.Order(orderId));

        /// <summary>Orders and delivery orders; deleted ones only when asked.</summary>
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted) =>
            Read(d => d.Orders.Where(o => includeDeleted || o.Status != OrderStatus.Deleted).ToList());

        public IDeliveryOrder GetDeliveryOrderById(Guid orderId) => Read(d =>
            d.Order(orderId) as TerminalDeliveryOrder ?? throw new KeyNotFoundException($"Order {orderId} is not a delivery order."));

        public IReadOnlyList<IReserve> GetReserves() =>
            Read(d => d.Reserves.Select(r => (IReserve)new Reserve(r.Id, r.Status, d.Order(r.OrderId))).ToList());

        public IReadOnlyList<IOrderType> GetOrderTypes() => Read(d => d.OrderTypes.ToList());

        public IReadOnlyList<IRemovalType> GetActiveRemovalTypes() => Read(d => d.RemovalTypes.ToList());

        public IEditSession CreateEditSession() => new EditSession();

        public ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            var session = editSession as EditSession
                          ?? throw new ArgumentException("Not an edit session of this terminal.", nameof(editSession));
            lock (_sync)
            {
                var context = new EditContext(_data, UserOf(credentials));
                foreach (var change in session.TakeChanges()) change(context);
                return context.Commit();
            }
        }

        /// <summary>
        /// One order per cooking place type of the order's live items: the first type's items stay,
        /// each other type's go to a new order on the same tables. Discounts stay on the source.
        /// </summary>
        public IReadOnlyList<IOrder> SplitOrderBetweenCashRegisters(IOrder order, ICredentials credentials)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            return Edit(credentials, c =>
            {
                var source = c.EditableOrder(order);
                var groups = source.ItemList.Where(i => !i.Deleted).GroupBy(i => i.MainProduct.CookingPlaceType).ToList();
                var orders = new List<IOrder> { source };
                foreach (var group in groups.Skip(1))
                {
                    var part = c.CreateOrder(Guid.NewGuid(), source.TableList, source.WaiterValue);
                    part.OrderTypeValue = source.OrderTypeValue;
                    var guest = c.AddGuest(part, Guid.NewGuid(), null);
                    foreach (var item in group)
                    {
                        source.ItemList.Remove(item);
                        item.GuestValue = guest;
                        part.ItemList.Add(item);
                    }
                    orders.Add(part);
                }
                return orders;
            });
        }

        public void PayOrder(IOrder order, bool print, ICredentials credentials, object reserved)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            var paid = Edit(credentials, c =>
            {
                var o = c.PayableOrder(order);
                if (o.PaidSum < o.ResultSum)
                    throw new InvalidOperationException(
                        $"Order #{o.Number}: payments {TerminalOrder.Money(o.PaidSum)} do not cover its sum {TerminalOrder.Money(o.ResultSum)}.");
                o.Status = OrderStatus.Closed;
                o.CashierValue = c.User;
                return o;
            });
            _log.Info($"Terminal: order #{paid.Number} paid and closed");
            if (print) PrintCheque(paid);
        }

        public void CancelBill(IOrder order, ICredentials credentials)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            Edit(credentials, c =>
            {
                var o = c.Order(order);
                if (o.Status != OrderStatus.Bill) throw new InvalidOperationException($"Order #{o.Number} is {o.Status}, not Bill.");
                o.Status = OrderStatus.New;
                o.BillTime = null;
                return o;
            });
        }

        public IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            return Read(d => d.DonationTypes.Where(t => t.PaymentTypes.Count > 0).ToList());
        }

        /// <summary>Records a tip on the order (closed or not); it counts neither in nor against its sum.</summary>
        public void AddDonation(IOrder order, IDonationType donationType, IPaymentType paymentType,
            IPaymentItemAdditionalData additionalData, bool isProcessedExternally, decimal sum, ICredentials credentials)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            if (donationType == null) throw new ArgumentNullException(nameof(donationType));
            if (paymentType == null) throw new ArgumentNullException(nameof(paymentType));
            if (sum <= 0) throw new ArgumentOutOfRangeException(nameof(sum), sum, "A tip must be positive.");
            Edit(credentials, c =>
            {
                var o = c.Order(order);
                if (o.Status == OrderStatus.Deleted) throw new InvalidOperationException($"Order #{o.Number} is deleted.");
                var type = c.Data.DonationType(((DonationType)donationType).Id);
                var payment = c.Data.PaymentType(paymentType.Id);
                if (type.PaymentTypes.All(p => p.Id != payment.Id))
                    throw new InvalidOperationException($"Tips {type.Name} cannot be paid by {payment.Name}.");
                o.DonationList.Add(new DonationItem(Guid.NewGuid(), type, payment, sum));
                return o;
            });
        }

        public IProduct GetProductById(Guid productId) => Read(d => d.Product(productId));

        public IProduct TryGetProductById(Guid productId) => Read(d => d.Products.FirstOrDefault(p => p.Id == productId));

        public IProductGroup TryGetProductGroupById(Guid productGroupId) =>
            Read(d => d.Groups.FirstOrDefault(g => g.Id == productGroupId));

        public IReadOnlyList<IProduct> GetActiveProducts() => Read(d => d.Products.Where(p => p.IsActive).ToList());

        public IReadOnlyDictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts() =>
            Read(d => new Dictionary<ProductAndSize, decimal>(d.StopList));

        public IDiscountType GetDiscountTypeById(Guid discountTypeId) => Read(d => d.DiscountType(discountTypeId));

        public IDiscountType TryGetDiscountTypeById(Guid discountTypeId) =>
            Read(d => d.DiscountTypes.FirstOrDefault(t => t.Id == discountTypeId));

        public IReadOnlyList<IDiscountType> GetDiscountTypes() => Read(d => d.DiscountTypes.ToList());

        public IPaymentType GetPaymentTypeById(Guid paymentTypeId) => Read(d => d.PaymentType(paymentTypeId));

        public IReadOnlyList<IRestaurantSection> GetRestaurantSections() => Read(d => d.Sections.ToList());

        public IReadOnlyList<ITable> GetTables() => Read(d => d.Tables.ToList());

        public IReadOnlyList<ICity> GetCities() => Read(d => d.Cities.ToList());

        public ICity GetCityById(Guid cityId) => Read(d => d.City(cityId));

        public IStreet GetStreetById(Guid streetId) => Read(d => d.Street(streetId));

        public IReadOnlyList<IStreet> SearchStreets(string name) => Read(d =>
            d.Streets.Where(s => string.Equals(s.Name.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase)).ToList());
    }
}
