// Stand-in for the Brarovo Front host API: the in-memory terminal's orders, items, discounts and payments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Brd;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.InMemory
{
    /// <summary>
    /// An order as the terminal last saved it. Saved orders are never changed: a change works on a
    /// copy that replaces the saved order, so an order once handed out stays as it was. Orders are
    /// equal when their ids are.
    /// </summary>
    public class TerminalOrder : IOrder
    {
        internal TerminalOrder(Guid id, int number, DateTime openTime)
        {
            Id = id;
            Number = number;
            OpenTime = openTime;
        }

        /// <summary>A deep copy, for a change to work on.</summary>
        protected TerminalOrder(TerminalOrder source)
        {
            Id = source.Id;
            Number = source.Number;
            Status = source.Status;
            OpenTime = source.OpenTime;
            BillTime = source.BillTime;
            OrderTypeValue = source.OrderTypeValue;
            WaiterValue = source.WaiterValue;
            CashierValue = source.CashierValue;
            TableList.AddRange(source.TableList);
            GuestList.AddRange(source.GuestList);
            ItemList.AddRange(source.ItemList.Select(i => i.Clone()));
            DiscountList.AddRange(source.DiscountList);
            PaymentList.AddRange(source.PaymentList);
            DonationList.AddRange(source.DonationList);
            ComboList.AddRange(source.ComboList);
            foreach (var pair in source.ExternalData) ExternalData.Add(pair.Key, pair.Value);
        }

        internal virtual TerminalOrder Clone() => new TerminalOrder(this);

        internal OrderType OrderTypeValue { get; set; }
        internal User WaiterValue { get; set; }
        internal User CashierValue { get; set; }
        internal List<TerminalTable> TableList { get; } = new List<TerminalTable>();
        internal List<OrderGuestItem> GuestList { get; } = new List<OrderGuestItem>();
        internal List<OrderCookingItem> ItemList { get; } = new List<OrderCookingItem>();
        internal List<OrderDiscountItem> DiscountList { get; } = new List<OrderDiscountItem>();
        internal List<PaymentItem> PaymentList { get; } = new List<PaymentItem>();
        internal List<DonationItem> DonationList { get; } = new List<DonationItem>();
        internal List<OrderCombo> ComboList { get; } = new List<OrderCombo>();
        internal Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();

        public Guid Id { get; }
        public int Number { get; }
        public OrderStatus Status { get; internal set; }
        public DateTime OpenTime { get; }
        public DateTime? BillTime { get; internal set; }
        public IOrderType OrderType => OrderTypeValue;
        public IUser Waiter => WaiterValue;
        public IUser Cashier => CashierValue;
        public IReadOnlyList<ITable> Tables => TableList;
        public IReadOnlyList<IOrderGuestItem> Guests => GuestList;
        public IReadOnlyList<IOrderRootItem> Items => ItemList;
        public IReadOnlyList<IOrderDiscountItem> Discounts => DiscountList;
        public IReadOnlyList<IPaymentItem> Payments => PaymentList;
        public IReadOnlyList<IOrderCombo> Combos => ComboList;

        /// <summary>Tips; they count neither in ResultSum nor against it.</summary>
        public IReadOnlyList<DonationItem> Donations => DonationList;

        /// <summary>The items not deleted.</summary>
        public decimal FullSum => ItemList.Where(i => !i.Deleted).Sum(i => i.ResultSum);

        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts
        {
            get
            {
                var fullSum = FullSum;
                return DiscountList.Select(d => new AppliedDiscountItem(d.DiscountType, d.SumFor(fullSum))).ToList();
            }
        }

        public decimal ResultSum => FullSum - AppliedDiscounts.Sum(d => d.DiscountSum);

        public decimal PaidSum => PaymentList.Sum(p => p.Sum);

        public override bool Equals(object obj) => obj is TerminalOrder other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
        public override string ToString() => $"#{Number} ({Status})";

        /// <summary>The order as text: header, items, sums, discounts, payments and tips.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            text.Append($"Order #{Number} [{Id}] {Status}");
            if (OrderTypeValue != null) text.Append($", {OrderTypeValue.Name}");
            text.AppendLine();
            if (TableList.Count > 0) text.AppendLine("  Tables: " + string.Join(", ", TableList));
            DescribeAddress(text);
            text.AppendLine($"  Opened {OpenTime:yyyy-MM-dd HH:mm}" + (BillTime == null ? "" : $", bill {BillTime:yyyy-MM-dd HH:mm}") +
                            $"; waiter: {WaiterValue?.Name ?? "-"}; cashier: {CashierValue?.Name ?? "-"}");
            foreach (var item in ItemList) item.Describe(text);
            text.AppendLine($"  Full sum: {Money(FullSum)}");
            var fullSum = FullSum;
            foreach (var discount in DiscountList)
            {
                var sum = discount.SumFor(fullSum);
                text.AppendLine(sum >= 0
                    ? $"  Discount {discount.DiscountType.Name}: -{Money(sum)}"
                    : $"  Surcharge {discount.DiscountType.Name}: +{Money(-sum)}");
            }
            text.AppendLine($"  Result sum: {Money(ResultSum)}");
            foreach (var payment in PaymentList) text.AppendLine($"  Payment {payment.PaymentType.Name}: {Money(payment.Sum)}");
            foreach (var donation in DonationList)
                text.AppendLine($"  Tips {donation.DonationType.Name} ({donation.PaymentType.Name}): {Money(donation.Sum)}");
            foreach (var pair in ExternalData) text.AppendLine($"  External data {pair.Key}: {pair.Value}");
            return text.ToString();
        }

        protected virtual void DescribeAddress(StringBuilder text)
        {
        }

        internal static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public sealed class TerminalDeliveryOrder : TerminalOrder, IDeliveryOrder
    {
        internal TerminalDeliveryOrder(Guid id, int number, DateTime openTime) : base(id, number, openTime)
        {
        }

        private TerminalDeliveryOrder(TerminalDeliveryOrder source) : base(source)
        {
            AddressValue = source.AddressValue;
        }

        internal override TerminalOrder Clone() => new TerminalDeliveryOrder(this);

        internal Address AddressValue { get; set; }

        public IAddress Address => AddressValue;

        protected override void DescribeAddress(StringBuilder text)
        {
            if (AddressValue != null) text.AppendLine("  Address: " + AddressValue);
        }
    }

    public sealed class OrderGuestItem : IOrderGuestItem
    {
        internal OrderGuestItem(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }

    /// <summary>A root item of an order: a dish or a compound dish.</summary>
    public abstract class OrderCookingItem : IOrderCookingItem
    {
        protected OrderCookingItem(Guid id)
        {
            Id = id;
        }

        protected OrderCookingItem(OrderCookingItem source, Guid id)
        {
            Id = id;
            Status = source.Status;
            Deleted = source.Deleted;
            Amount = source.Amount;
            SizeValue = source.SizeValue;
            GuestValue = source.GuestValue;
            ModifierList.AddRange(source.ModifierList.Select(m => m.Clone()));
        }

        internal OrderCookingItem Clone() => CloneAs(Id);

        /// <summary>A copy under another id (the new item of a split).</summary>
        internal abstract OrderCookingItem CloneAs(Guid id);

        internal ProductSize SizeValue { get; set; }
        internal OrderGuestItem GuestValue { get; set; }
        internal List<OrderModifierItem> ModifierList { get; } = new List<OrderModifierItem>();

        /// <summary>The product that says where the item is cooked.</summary>
        internal abstract Product MainProduct { get; }

        public Guid Id { get; }
        public OrderItemStatus Status { get; internal set; }
        public bool Deleted { get; internal set; }
        public decimal Amount { get; internal set; }
        public IProductSize Size => SizeValue;
        public IOrderGuestItem Guest => GuestValue;

        /// <summary>Price x Amount plus the modifiers not deleted.</summary>
        public abstract decimal ResultSum { get; }

        protected decimal ModifiersSum => ModifierList.Where(m => !m.Deleted).Sum(m => m.ResultSum);

        /// <summary>Changes the amount; modifiers keep their share of it.</summary>
        internal void ChangeAmount(decimal amount)
        {
            if (amount <= 0) throw new ArgumentOutOfRangeException(nameof(amount), amount, "An item's amount must be positive.");
            foreach (var modifier in ModifierList)
                modifier.Amount = Math.Round(modifier.Amount * amount / Amount, 3);
            Amount = amount;
        }

        /// <summary>Takes that amount off into a new item with its share of the modifiers.</summary>
        internal OrderCookingItem SplitOff(Guid newId, decimal amount)
        {
            if (amount <= 0 || amount >= Amount)
                throw new ArgumentOutOfRangeException(nameof(amount), amount,
                    $"Can split off only a part of the item's amount {Amount}.");
            var part = CloneAs(newId);
            part.Amount = amount;
            for (var i = 0; i < ModifierList.Count; i++)
            {
                var partAmount = Math.Round(ModifierList[i].Amount * amount / Amount, 3);
                part.ModifierList[i].Amount = partAmount;
                ModifierList[i].Amount -= partAmount;
            }
            Amount -= amount;
            return part;
        }

        internal void Describe(StringBuilder text)
        {
            var size = SizeValue == null ? "" : $" {SizeValue.Name}";
            text.AppendLine($"  {(Deleted ? "[deleted] " : "")}{MainProduct?.Name}{size} x {Amount} @ {TerminalOrder.Money(UnitPrice)} = {TerminalOrder.Money(ResultSum)}" +
                            $" ({Status}, guest {GuestValue?.Name}, item {Id})");
            foreach (var modifier in ModifierList)
                text.AppendLine($"    {(modifier.Deleted ? "[deleted] " : "")}+ {modifier.Product.Name} x {modifier.Amount} @ {TerminalOrder.Money(modifier.Price)} = {TerminalOrder.Money(modifier.ResultSum)}");
        }

        internal abstract decimal UnitPrice { get; }
    }

    public sealed class OrderProductItem : OrderCookingItem, IOrderProductItem
    {
        internal OrderProductItem(Guid id, Product product, decimal price) : base(id)
        {
            ProductValue = product;
            Price = price;
        }

        private OrderProductItem(OrderProductItem source, Guid id) : base(source, id)
        {
            ProductValue = source.ProductValue;
            Price = source.Price;
        }

        internal override OrderCookingItem CloneAs(Guid id) => new OrderProductItem(this, id);

        internal Product ProductValue { get; }
        internal override Product MainProduct => ProductValue;
        internal override decimal UnitPrice => Price;

        public IProduct Product => ProductValue;
        public decimal Price { get; }
        public override decimal ResultSum => Price * Amount + ModifiersSum;
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => ModifierList;
    }

    public sealed class OrderCompoundItem : OrderCookingItem, IOrderCompoundItem
    {
        internal OrderCompoundItem(Guid id) : base(id)
        {
        }

        private OrderCompoundItem(OrderCompoundItem source, Guid id) : base(source, id)
        {
            if (source.PrimaryComponentValue != null)
                PrimaryComponentValue = new OrderCompoundItemComponent(this, source.PrimaryComponentValue.ProductValue,
                    source.PrimaryComponentValue.Price);
        }

        internal override OrderCookingItem CloneAs(Guid id) => new OrderCompoundItem(this, id);

        internal OrderCompoundItemComponent PrimaryComponentValue { get; private set; }
        internal override Product MainProduct => PrimaryComponentValue?.ProductValue;
        internal override decimal UnitPrice => PrimaryComponentValue?.Price ?? 0m;

        internal void SetPrimaryComponent(Product product, decimal price) =>
            PrimaryComponentValue = new OrderCompoundItemComponent(this, product, price);

        public IOrderCompoundItemComponent PrimaryComponent => PrimaryComponentValue;
        public IReadOnlyList<IOrderModifierItem> CommonModifiers => ModifierList;
        public override decimal ResultSum => UnitPrice * Amount + ModifiersSum;
    }

    public sealed class OrderCompoundItemComponent : IOrderCompoundItemComponent
    {
        private readonly OrderCompoundItem _owner;

        internal OrderCompoundItemComponent(OrderCompoundItem owner, Product product, decimal price)
        {
            _owner = owner;
            ProductValue = product;
            Price = price;
        }

        internal Product ProductValue { get; }

        public IProduct Product => ProductValue;
        public decimal Price { get; }
        public decimal ResultSum => _owner.ResultSum;
    }

    public sealed class OrderModifierItem : IOrderModifierItem
    {
        internal OrderModifierItem(Guid id, Product product, ProductGroup productGroup, decimal price, decimal amount)
        {
            Id = id;
            ProductValue = product;
            ProductGroupValue = productGroup;
            Price = price;
            Amount = amount;
        }

        internal OrderModifierItem Clone() =>
            new OrderModifierItem(Id, ProductValue, ProductGroupValue, Price, Amount) { Deleted = Deleted };

        internal Product ProductValue { get; }
        internal ProductGroup ProductGroupValue { get; }

        public Guid Id { get; }
        public bool Deleted { get; internal set; }
        public IProduct Product => ProductValue;
        public IProductGroup ProductGroup => ProductGroupValue;
        public decimal Price { get; }
        public decimal Amount { get; internal set; }
        public decimal ResultSum => Price * Amount;
    }

    public sealed class OrderDiscountItem : IOrderDiscountItem
    {
        internal OrderDiscountItem(Guid id, DiscountType discountType, decimal? sum)
        {
            Id = id;
            DiscountTypeValue = discountType;
            Sum = sum;
        }

        internal DiscountType DiscountTypeValue { get; }

        public Guid Id { get; }
        public IDiscountType DiscountType => DiscountTypeValue;

        /// <summary>The sum of a flexible-sum discount; null for a percent one.</summary>
        public decimal? Sum { get; }

        /// <summary>What it takes off an order of that full sum; negative for a surcharge.</summary>
        internal decimal SumFor(decimal fullSum)
        {
            var amount = DiscountTypeValue.DiscountByFlexibleSum
                ? Sum ?? 0m
                : Math.Round(fullSum * DiscountTypeValue.Percent / 100m, 2);
            return DiscountTypeValue.IsSurcharge ? -amount : amount;
        }
    }

    public sealed class AppliedDiscountItem : IAppliedDiscountItem
    {
        internal AppliedDiscountItem(IDiscountType discountType, decimal discountSum)
        {
            DiscountType = discountType;
            DiscountSum = discountSum;
        }

        public IDiscountType DiscountType { get; }
        public decimal DiscountSum { get; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        internal PaymentItem(Guid id, PaymentType paymentType, decimal sum)
        {
            Id = id;
            PaymentType = paymentType;
            Sum = sum;
        }

        public Guid Id { get; }
        public PaymentType PaymentType { get; }
        public decimal Sum { get; }
    }

    /// <summary>A tip recorded on an order.</summary>
    public sealed class DonationItem
    {
        internal DonationItem(Guid id, DonationType donationType, PaymentType paymentType, decimal sum)
        {
            Id = id;
            DonationType = donationType;
            PaymentType = paymentType;
            Sum = sum;
        }

        public Guid Id { get; }
        public DonationType DonationType { get; }
        public PaymentType PaymentType { get; }
        public decimal Sum { get; }
    }

    public sealed class OrderCombo : IOrderCombo
    {
        internal OrderCombo(Guid id, Guid sourceActionId, Guid programId, int amount, decimal price,
            Dictionary<Guid, Guid> orderRootItemsByGroups)
        {
            Id = id;
            SourceActionId = sourceActionId;
            ProgramId = programId;
            Amount = amount;
            Price = price;
            OrderRootItemsByGroups = orderRootItemsByGroups;
        }

        public Guid Id { get; }
        public Guid SourceActionId { get; }
        public Guid ProgramId { get; }
        public int Amount { get; }
        public decimal Price { get; }
        public Dictionary<Guid, Guid> OrderRootItemsByGroups { get; }
    }
}
