// Stand-in for the Brarovo Front host API: the JSON shape of the in-memory terminal's restaurant and orders.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;
using Newtonsoft.Json;

#pragma warning disable CS0649 // The fields are set by the JSON reader.

namespace Brarovo.Front.Api.InMemory
{
    // Property names are matched case-insensitively (the files use camelCase); unknown names are errors.

    internal sealed class RestaurantJson
    {
        public Guid? CurrentUserId;
        public List<SectionJson> Sections = new List<SectionJson>();
        public List<UserJson> Users = new List<UserJson>();
        public List<NamedJson> ProductGroups = new List<NamedJson>();
        public List<ProductJson> Products = new List<ProductJson>();
        public List<PaymentTypeJson> PaymentTypes = new List<PaymentTypeJson>();
        public List<DiscountTypeJson> DiscountTypes = new List<DiscountTypeJson>();
        public List<DonationTypeJson> DonationTypes = new List<DonationTypeJson>();
        public List<RemovalTypeJson> RemovalTypes = new List<RemovalTypeJson>();
        public List<OrderTypeJson> OrderTypes = new List<OrderTypeJson>();
        public List<NamedJson> Regions = new List<NamedJson>();
        public List<CityJson> Cities = new List<CityJson>();
        public List<OrderJson> Orders = new List<OrderJson>();
        public List<OrderJson> DeliveryOrders = new List<OrderJson>();
        public List<ReserveJson> Reserves = new List<ReserveJson>();
        public List<StopListJson> StopList = new List<StopListJson>();

        /// <summary>The Brarovo server API account (login, password): read by the host, not by the terminal.</summary>
        public Newtonsoft.Json.Linq.JObject ServerApi;

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Error,
            DateParseHandling = DateParseHandling.DateTime,
        };
    }

    internal sealed class NamedJson
    {
        public Guid Id;
        public string Name;
    }

    internal sealed class SectionJson
    {
        public Guid Id;
        public string Name;
        public List<TableJson> Tables = new List<TableJson>();
    }

    internal sealed class TableJson
    {
        public Guid Id;
        public int Number;
        public string Name;
        public bool IsActive = true;
    }

    internal sealed class UserJson
    {
        public Guid Id;
        public string Name;
        public string Pin;
        public UserType Type;
        public bool IsSessionOpen;
        public bool IsDeleted;
    }

    internal sealed class ProductJson
    {
        public Guid Id;
        public string Name;
        public decimal Price;
        public bool CanSetOpenPrice;
        public bool IsActive = true;
        public Guid CookingPlaceType;
        public Guid? GroupId;
        public List<SizeJson> Sizes = new List<SizeJson>();
    }

    internal sealed class SizeJson
    {
        public Guid Id;
        public string Name;
        public decimal? Price;
    }

    internal sealed class PaymentTypeJson
    {
        public Guid Id;
        public string Name;
        public PaymentTypeKind Kind;
    }

    internal sealed class DiscountTypeJson
    {
        public Guid Id;
        public string Name;
        public bool IsActive = true;
        public bool DiscountByFlexibleSum;
        public bool IsSurcharge;
        public decimal Percent;
    }

    internal sealed class DonationTypeJson
    {
        public Guid Id;
        public string Name;
        public List<Guid> PaymentTypeIds = new List<Guid>();
    }

    internal sealed class RemovalTypeJson
    {
        public Guid Id;
        public string Name;
        public WriteoffType WriteoffType;
    }

    internal sealed class OrderTypeJson
    {
        public Guid Id;
        public string Name;
        public OrderServiceTypes OrderServiceType;
    }

    internal sealed class CityJson
    {
        public Guid Id;
        public string Name;
        public List<NamedJson> Streets = new List<NamedJson>();
    }

    /// <summary>An order, or a delivery order when it has an address. Ids and numbers left out are made up.</summary>
    internal sealed class OrderJson
    {
        public Guid? Id;
        public int? Number;
        public OrderStatus Status;
        public DateTime? OpenTime;
        public DateTime? BillTime;
        public Guid? OrderTypeId;
        public Guid? WaiterId;
        public Guid? CashierId;
        public List<Guid> TableIds = new List<Guid>();
        public List<NamedJson> Guests = new List<NamedJson>();
        public List<ItemJson> Items = new List<ItemJson>();
        public List<DiscountJson> Discounts = new List<DiscountJson>();
        public List<PaymentJson> Payments = new List<PaymentJson>();
        public List<ComboJson> Combos = new List<ComboJson>();
        public Dictionary<string, string> ExternalData = new Dictionary<string, string>();
        public AddressJson Address;
    }

    /// <summary>A dish (productId, modifiers) or a compound dish (primaryComponent, commonModifiers).</summary>
    internal sealed class ItemJson
    {
        public Guid? Id;
        public Guid? ProductId;
        public ComponentJson PrimaryComponent;
        public decimal Amount = 1;
        public Guid? SizeId;
        public decimal? Price;
        public OrderItemStatus Status;
        public Guid? GuestId;
        public bool Deleted;
        public List<ModifierJson> Modifiers = new List<ModifierJson>();
        public List<ModifierJson> CommonModifiers = new List<ModifierJson>();
    }

    internal sealed class ComponentJson
    {
        public Guid ProductId;
        public decimal? Price;
    }

    internal sealed class ModifierJson
    {
        public Guid? Id;
        public Guid ProductId;
        public Guid? GroupId;
        public decimal Amount = 1;
        public decimal? Price;
        public bool Deleted;
    }

    internal sealed class DiscountJson
    {
        public Guid? Id;
        public Guid DiscountTypeId;
        public decimal? Sum;
    }

    internal sealed class PaymentJson
    {
        public Guid? Id;
        public Guid PaymentTypeId;
        public decimal Sum;
    }

    internal sealed class ComboJson
    {
        public Guid Id;
        public Guid SourceActionId;
        public Guid ProgramId;
        public int Amount;
        public decimal Price;
        public Dictionary<Guid, Guid> OrderRootItemsByGroups = new Dictionary<Guid, Guid>();
    }

    internal sealed class AddressJson
    {
        public Guid StreetId;
        public Guid? RegionId;
        public string House;
        public string Building;
        public string Flat;
        public string Floor;
        public string Entrance;
        public string Doorphone;
        public string Index;
        public string ExternalCartographyId;
        public string AdditionalInfo;
    }

    internal sealed class ReserveJson
    {
        public Guid Id;
        public Guid OrderId;
        public ReserveStatus Status;
    }

    internal sealed class StopListJson
    {
        public Guid ProductId;
        public Guid? SizeId;
        public decimal Amount;
    }
}
