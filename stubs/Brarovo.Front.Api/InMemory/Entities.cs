// Stand-in for the Brarovo Front host API: the in-memory terminal's restaurant entities (menu, staff, places).
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.InMemory
{
    public sealed class RestaurantSection : IRestaurantSection
    {
        internal RestaurantSection(Guid id, string name, IReadOnlyList<TerminalTable> tables)
        {
            Id = id;
            Name = name;
            Tables = tables;
        }

        public Guid Id { get; }
        public string Name { get; }
        public IReadOnlyList<ITable> Tables { get; }
    }

    public sealed class TerminalTable : ITable
    {
        internal TerminalTable(Guid id, int number, string name, bool isActive)
        {
            Id = id;
            Number = number;
            Name = name;
            IsActive = isActive;
        }

        public Guid Id { get; }
        public int Number { get; }
        public string Name { get; }
        public bool IsActive { get; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Number.ToString() : $"{Number} ({Name})";
    }

    public sealed class User : IUser
    {
        internal User(Guid id, string name, string pin, UserType type, bool isSessionOpen, bool isDeleted)
        {
            Id = id;
            Name = name;
            Pin = pin;
            Type = type;
            IsSessionOpen = isSessionOpen;
            IsDeleted = isDeleted;
        }

        public Guid Id { get; }
        public string Name { get; }
        internal string Pin { get; }
        public UserType Type { get; }
        public bool IsSessionOpen { get; }
        public bool IsDeleted { get; }

        public override string ToString() => Name;
    }

    internal sealed class Credentials : ICredentials
    {
        internal Credentials(User user)
        {
            User = user;
        }

        internal User User { get; }
    }

    public sealed class ProductGroup : IProductGroup
    {
        internal ProductGroup(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }

    public sealed class ProductSize : IProductSize
    {
        internal ProductSize(Guid id, string name, decimal? price)
        {
            Id = id;
            Name = name;
            Price = price;
        }

        public Guid Id { get; }
        public string Name { get; }

        /// <summary>The price of the product in this size; null means the product's price.</summary>
        public decimal? Price { get; }

        public override bool Equals(object obj) => obj is ProductSize other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    /// <summary>Equal by id, so products stay usable as keys across reloads.</summary>
    public sealed class Product : IProduct
    {
        internal Product(Guid id, string name, decimal price, bool canSetOpenPrice, bool isActive,
            Guid cookingPlaceType, ProductGroup group, IReadOnlyList<ProductSize> sizes)
        {
            Id = id;
            Name = name;
            Price = price;
            CanSetOpenPrice = canSetOpenPrice;
            IsActive = isActive;
            CookingPlaceType = cookingPlaceType;
            Group = group;
            Sizes = sizes;
        }

        public Guid Id { get; }
        public string Name { get; }
        public decimal Price { get; }
        public bool CanSetOpenPrice { get; }
        public bool IsActive { get; }
        public Guid CookingPlaceType { get; }
        public ProductGroup Group { get; }
        public IReadOnlyList<ProductSize> Sizes { get; }

        internal decimal PriceFor(ProductSize size) => size?.Price ?? Price;

        public override bool Equals(object obj) => obj is Product other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
        public override string ToString() => Name;
    }

    public sealed class PaymentType : IPaymentType
    {
        internal PaymentType(Guid id, string name, PaymentTypeKind kind)
        {
            Id = id;
            Name = name;
            Kind = kind;
        }

        public Guid Id { get; }
        public string Name { get; }
        public PaymentTypeKind Kind { get; }
    }

    /// <summary>
    /// A flexible-sum type takes the sum given when it is added; any other takes Percent of the
    /// order's full sum. A surcharge adds instead of taking off.
    /// </summary>
    public sealed class DiscountType : IDiscountType
    {
        internal DiscountType(Guid id, string name, bool isActive, bool discountByFlexibleSum, bool isSurcharge,
            decimal percent)
        {
            Id = id;
            Name = name;
            IsActive = isActive;
            DiscountByFlexibleSum = discountByFlexibleSum;
            IsSurcharge = isSurcharge;
            Percent = percent;
        }

        public Guid Id { get; }
        public string Name { get; }
        public bool IsActive { get; }
        public bool DiscountByFlexibleSum { get; }
        public bool IsSurcharge { get; }
        public decimal Percent { get; }
    }

    public sealed class DonationType : IDonationType
    {
        internal DonationType(Guid id, string name, IReadOnlyList<PaymentType> paymentTypes)
        {
            Id = id;
            Name = name;
            PaymentTypes = paymentTypes;
        }

        public Guid Id { get; }
        public string Name { get; }
        public IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }

    public sealed class RemovalType : IRemovalType
    {
        internal RemovalType(Guid id, string name, WriteoffType writeoffType)
        {
            Id = id;
            Name = name;
            WriteoffType = writeoffType;
        }

        public Guid Id { get; }
        public string Name { get; }
        public WriteoffType WriteoffType { get; }
    }

    public sealed class OrderType : IOrderType
    {
        internal OrderType(Guid id, string name, OrderServiceTypes orderServiceType)
        {
            Id = id;
            Name = name;
            OrderServiceType = orderServiceType;
        }

        public Guid Id { get; }
        public string Name { get; }
        public OrderServiceTypes OrderServiceType { get; }

        public override string ToString() => Name;
    }

    public sealed class City : ICity
    {
        internal City(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }

    public sealed class Street : IStreet
    {
        internal Street(Guid id, string name, City city)
        {
            Id = id;
            Name = name;
            City = city;
        }

        public Guid Id { get; }
        public string Name { get; }
        public ICity City { get; }
    }

    public sealed class Region : IRegion
    {
        internal Region(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }

    public sealed class Address : IAddress
    {
        public IStreet Street { get; internal set; }
        public IRegion Region { get; internal set; }
        public string AdditionalInfo { get; internal set; }
        public string House { get; internal set; }
        public string Building { get; internal set; }
        public string Doorphone { get; internal set; }
        public string Entrance { get; internal set; }
        public string ExternalCartographyId { get; internal set; }
        public string Flat { get; internal set; }
        public string Floor { get; internal set; }
        public string Index { get; internal set; }

        public override string ToString() =>
            $"{Street?.City?.Name}, {Street?.Name} {House}" +
            (string.IsNullOrEmpty(Flat) ? "" : $", flat {Flat}") +
            (string.IsNullOrEmpty(AdditionalInfo) ? "" : $" ({AdditionalInfo.Replace("\n", " / ")})");
    }

    public sealed class Reserve : IReserve
    {
        internal Reserve(Guid id, ReserveStatus status, IOrder order)
        {
            Id = id;
            Status = status;
            Order = order;
        }

        public Guid Id { get; }
        public ReserveStatus Status { get; }
        public IOrder Order { get; }
    }
}
