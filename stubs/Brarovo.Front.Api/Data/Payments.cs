// Stand-in for the Brarovo Front host API: payment types, payment items and donations.
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public enum PaymentTypeKind
    {
        Cash,
        Card,
        Credit,
        External
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
    }

    public interface IPaymentItemAdditionalData
    {
    }

    public class CardPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CardNumber { get; set; }
    }

    public class CreditPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public Guid CounteragentUserId { get; set; }
    }

    public class ExternalPaymentItemAdditionalData : IPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    /// <summary>A kind of tip, paid with one of its payment types.</summary>
    public interface IDonationType
    {
        IReadOnlyList<IPaymentType> PaymentTypes { get; }
    }
}
