// Stand-in for the Brarovo Front host API: the terminal operations a plug-in calls.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Editors;

namespace Brarovo.Front.Api
{
    /// <summary>
    /// Get...ById throws for an unknown id; TryGet...ById answers null.
    /// </summary>
    public interface IOperationService
    {
        void AddNotificationMessage(string message, string source);
        void AddErrorMessage(string message, string source);

        /// <summary>The callback gets the button's caption; disposing the result removes the button.</summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<string> callback);

        ICredentials AuthenticateByPin(string pin);
        IUser GetCurrentUser();
        IReadOnlyList<IUser> GetUsers(bool includeDeleted = false);

        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted);
        IDeliveryOrder GetDeliveryOrderById(Guid orderId);
        IReadOnlyList<IReserve> GetReserves();
        IReadOnlyList<IOrderType> GetOrderTypes();
        IReadOnlyList<IRemovalType> GetActiveRemovalTypes();

        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials);
        IReadOnlyList<IOrder> SplitOrderBetweenCashRegisters(IOrder order, ICredentials credentials);

        /// <summary>Closes the order when its payments cover its result sum.</summary>
        /// <param name="reserved">Not used by the stand-in; callers pass null.</param>
        void PayOrder(IOrder order, bool print, ICredentials credentials, object reserved);
        void CancelBill(IOrder order, ICredentials credentials);
        IReadOnlyList<IDonationType> GetDonationTypesCompatibleWith(IOrder order);
        void AddDonation(IOrder order, IDonationType donationType, IPaymentType paymentType,
            IPaymentItemAdditionalData additionalData, bool isProcessedExternally, decimal sum, ICredentials credentials);

        IProduct GetProductById(Guid productId);
        IProduct TryGetProductById(Guid productId);
        IProductGroup TryGetProductGroupById(Guid productGroupId);
        IReadOnlyList<IProduct> GetActiveProducts();
        IReadOnlyDictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts();

        IDiscountType GetDiscountTypeById(Guid discountTypeId);
        IDiscountType TryGetDiscountTypeById(Guid discountTypeId);
        IReadOnlyList<IDiscountType> GetDiscountTypes();
        IPaymentType GetPaymentTypeById(Guid paymentTypeId);

        IReadOnlyList<IRestaurantSection> GetRestaurantSections();
        IReadOnlyList<ITable> GetTables();
        IReadOnlyList<ICity> GetCities();
        ICity GetCityById(Guid cityId);
        IStreet GetStreetById(Guid streetId);

        /// <summary>The streets (of any city) with that name, ignoring case.</summary>
        IReadOnlyList<IStreet> SearchStreets(string name);
    }

    public static class OperationArgumentExtensions
    {
        /// <summary>The order's external data under that key, or null.</summary>
        public static string TryGetOrderExternalDataByKey(this IOrder order, string key)
        {
            if (order == null) throw new ArgumentNullException(nameof(order));
            if (key == null) throw new ArgumentNullException(nameof(key));
            return order is InMemory.TerminalOrder o && o.ExternalData.TryGetValue(key, out var value) ? value : null;
        }
    }
}
