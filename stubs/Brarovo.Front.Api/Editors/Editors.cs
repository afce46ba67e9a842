// Stand-in for the Brarovo Front host API: edit sessions that queue order changes until submitted.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Editors.Stubs;

namespace Brarovo.Front.Api.Editors
{
    /// <summary>The entities a submit created, found by the stubs the session handed out.</summary>
    public interface ISubmittedEntities
    {
        T Get<T>(INewEntityStub stub);
    }

    /// <summary>
    /// Every call only queues a change; IOperationService.SubmitChanges applies them all or none.
    /// An order is given either as an existing order or as a new-order stub of the same session.
    /// </summary>
    public interface IEditSession
    {
        INewOrderStub CreateOrder(IEnumerable<ITable> tables, IUser waiter = null);
        void SetOrderType(IOrderType orderType, IOrderStub order);
        IOrderGuestItemStub AddOrderGuest(string name, IOrderStub order);

        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrderStub order,
            IOrderGuestItemStub guest, IProductSize size);
        INewOrderCompoundItemStub AddOrderCompoundItem(IProduct product, IOrderStub order,
            IOrderGuestItemStub guest, IProductSize size);
        void AddPrimaryComponent(IProduct product, IOrderStub order, INewOrderCompoundItemStub compoundItem);
        void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrderStub order,
            INewOrderProductItemStub productItem);
        void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrderStub order,
            INewOrderCompoundItemStub compoundItem);

        void ChangeOrderCookingItemAmount(decimal amount, IOrderCookingItemStub item, IOrderStub order);

        /// <summary>Splits that amount off the item into a new item; the stub stands for the new one.</summary>
        IOrderCookingItemStub SplitOrderCookingItem(decimal amount, IOrderStub order, IOrderCookingItemStub item);

        void MoveOrderItemToAnotherOrder(IOrderRootItemStub item, IOrderStub sourceOrder,
            IOrderGuestItemStub targetGuest, IOrderStub targetOrder);

        /// <summary>Removes an item not yet printed.</summary>
        void DeleteOrderItem(IOrderStub order, IOrderRootItemStub item);

        /// <summary>Marks printed items deleted.</summary>
        void DeletePrintedOrderItems(string reason, WriteoffOptions writeoffOptions, IOrderStub order,
            IEnumerable<IOrderRootItemStub> items);

        /// <param name="organizationDetailsInfo">Not used by the stand-in; callers pass null.</param>
        void AddExternalPaymentItem(decimal paymentSum, bool needSurrender, IPaymentItemAdditionalData commissionData,
            object organizationDetailsInfo, IPaymentType paymentType, IOrderStub orderStub, IOrderGuestItemStub guestStub);

        /// <summary>A discount, or a surcharge when the type is one, of that sum.</summary>
        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrderStub order);
        void DeleteDiscount(IOrderDiscountItem discount, IOrderStub order);
        void ChangeDeliveryAddress(AddressDto address, IDeliveryOrder order);
    }
}

namespace Brarovo.Front.Api.Editors.Stubs
{
    /// <summary>An existing order or a new one of an edit session.</summary>
    public interface IOrderStub
    {
    }

    /// <summary>Something an edit session will create; ISubmittedEntities gives the created entity.</summary>
    public interface INewEntityStub
    {
    }

    public interface INewOrderStub : IOrderStub, INewEntityStub
    {
    }

    public interface IOrderGuestItemStub
    {
    }

    public interface IOrderRootItemStub
    {
    }

    public interface IOrderCookingItemStub : IOrderRootItemStub
    {
    }

    public interface INewOrderRootItemStub : IOrderRootItemStub, INewEntityStub
    {
    }

    public interface INewOrderProductItemStub : INewOrderRootItemStub, IOrderCookingItemStub
    {
    }

    public interface INewOrderCompoundItemStub : INewOrderRootItemStub, IOrderCookingItemStub
    {
    }
}
