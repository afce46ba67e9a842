// Stand-in for the Brarovo Front host API: order types, restaurant sections and tables.
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.Data.Organization
{
    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryPickUp
    }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        Guid Id { get; }
        string Name { get; }
        IReadOnlyList<ITable> Tables { get; }
    }

    public interface ITable
    {
        Guid Id { get; }
        int Number { get; }
        string Name { get; }
        bool IsActive { get; }
    }
}
