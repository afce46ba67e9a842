// Stand-in for the Brarovo Front host API: one-step edits, each applied at once through an edit session.
using System;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.InMemory;

namespace Brarovo.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static void AddFlexibleSumDiscount(this IOperationService operations, decimal sum,
            IDiscountType discountType, IOrder order, ICredentials credentials)
        {
            var session = operations.CreateEditSession();
            session.AddFlexibleSumDiscount(sum, discountType, order);
            operations.SubmitChanges(session, credentials);
        }

        public static void ChangeDeliveryAddress(this IOperationService operations, AddressDto address,
            IDeliveryOrder order, ICredentials credentials)
        {
            var session = operations.CreateEditSession();
            session.ChangeDeliveryAddress(address, order);
            operations.SubmitChanges(session, credentials);
        }

        public static IStreet CreateStreet(this IOperationService operations, Guid id, string name, ICity city,
            ICredentials credentials)
        {
            var session = InMemorySession(operations);
            session.CreateStreet(id, name, city);
            operations.SubmitChanges(session, credentials);
            return operations.GetStreetById(id);
        }

        /// <summary>Adds a dish at the given price; the product must allow an open price.</summary>
        public static void AddOrderProductItem(this IOperationService operations, decimal amount, IProduct product,
            IOrder order, IOrderGuestItem guest, IProductSize size, ICredentials credentials, OrderItemCourse course,
            decimal price)
        {
            var session = InMemorySession(operations);
            session.AddOrderProductItem(amount, product, order, guest, size, price);
            operations.SubmitChanges(session, credentials);
        }

        private static EditSession InMemorySession(IOperationService operations) =>
            operations.CreateEditSession() as EditSession
            ?? throw new NotSupportedException("Only the in-memory terminal's edit sessions are supported.");
    }
}
