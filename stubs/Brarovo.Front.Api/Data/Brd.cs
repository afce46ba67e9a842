// Stand-in for the Brarovo Front host API: addresses, cities, streets and reserves.
using System;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.Data.Brd
{
    public interface IAddress
    {
        IStreet Street { get; }
        IRegion Region { get; }
        string AdditionalInfo { get; }
        string House { get; }
        string Building { get; }
        string Doorphone { get; }
        string Entrance { get; }
        string ExternalCartographyId { get; }
        string Flat { get; }
        string Floor { get; }
        string Index { get; }
    }

    public interface IStreet
    {
        Guid Id { get; }
        string Name { get; }
        ICity City { get; }
    }

    public interface ICity
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IRegion
    {
        Guid Id { get; }
    }

    /// <summary>A new delivery address; the street is given by id.</summary>
    public class AddressDto
    {
        public string AdditionalInfo { get; set; }
        public string House { get; set; }
        public string Building { get; set; }
        public string Doorphone { get; set; }
        public string Entrance { get; set; }
        public string ExternalCartographyId { get; set; }
        public string Flat { get; set; }
        public string Floor { get; set; }
        public string Index { get; set; }
        public Guid StreetId { get; set; }
        public Guid? RegionId { get; set; }
    }

    public interface IReserve
    {
        ReserveStatus Status { get; }
        IOrder Order { get; }
    }

    /// <summary>A reserve not yet Started holds its order for guests still to come.</summary>
    public enum ReserveStatus
    {
        New,
        Started
    }
}
