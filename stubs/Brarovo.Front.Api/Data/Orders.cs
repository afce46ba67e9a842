// Stand-in for the Brarovo Front host API: orders, their items, discounts and statuses.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Editors.Stubs;

namespace Brarovo.Front.Api.Data.Orders
{
    /// <summary>
    /// ResultSum = FullSum less discounts plus surcharges; FullSum counts the items not deleted.
    /// The stand-in's orders are equal when their ids are.
    /// </summary>
    public interface IOrder : IOrderStub
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        DateTime OpenTime { get; }
        DateTime? BillTime { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        IOrderType OrderType { get; }
        IUser Waiter { get; }
        IUser Cashier { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IOrderDiscountItem> Discounts { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IOrderCombo> Combos { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IAddress Address { get; }
    }

    public interface IOrderRootItem : IOrderRootItemStub
    {
        Guid Id { get; }
        OrderItemStatus Status { get; }
        bool Deleted { get; }
    }

    public interface IOrderCookingItem : IOrderRootItem, IOrderCookingItemStub
    {
        decimal Amount { get; }
        IProductSize Size { get; }
        IOrderGuestItem Guest { get; }
    }

    /// <summary>ResultSum = Price x Amount plus the modifiers not deleted.</summary>
    public interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    /// <summary>A dish made of components (such as pizza halves); its sum is its primary component's.</summary>
    public interface IOrderCompoundItem : IOrderCookingItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    /// <summary>ResultSum = Price x the compound item's Amount plus its common modifiers not deleted.</summary>
    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
    }

    /// <summary>ResultSum = Price x Amount; Amount is the total for the whole item, not per portion.</summary>
    public interface IOrderModifierItem
    {
        bool Deleted { get; }
        IProduct Product { get; }
        IProductGroup ProductGroup { get; }
        decimal Price { get; }
        decimal Amount { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderGuestItem : IOrderGuestItemStub
    {
        Guid Id { get; }
    }

    public interface IOrderDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    /// <summary>What a discount takes off the order: positive for a discount, negative for a surcharge.</summary>
    public interface IAppliedDiscountItem
    {
        decimal DiscountSum { get; }
    }

    public interface IOrderCombo
    {
        Guid Id { get; }
        Guid SourceActionId { get; }
        Guid ProgramId { get; }
        int Amount { get; }
        decimal Price { get; }
        Dictionary<Guid, Guid> OrderRootItemsByGroups { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsActive { get; }
        bool DiscountByFlexibleSum { get; }
    }

    public interface IRemovalType
    {
        WriteoffType WriteoffType { get; }
    }

    public enum WriteoffType
    {
        None,
        Writeoff
    }

    /// <summary>How printed items being deleted are written off.</summary>
    public sealed class WriteoffOptions
    {
        private WriteoffOptions(IRemovalType removalType)
        {
            RemovalType = removalType;
        }

        internal IRemovalType RemovalType { get; }

        public static WriteoffOptions WithoutWriteoff(IRemovalType removalType)
        {
            if (removalType == null) throw new ArgumentNullException(nameof(removalType));
            return new WriteoffOptions(removalType);
        }
    }

    public enum OrderStatus
    {
        New = 0,
        Bill = 1,
        Closed = 2,
        Deleted = 3
    }

    public enum OrderItemStatus
    {
        Added,
        Printed
    }

    /// <summary>The stand-in has no courses; -1 stands for "not set".</summary>
    public enum OrderItemCourse
    {
    }
}
