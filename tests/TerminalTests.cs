/*
 * xUnit tests of what the plug-in reports about the restaurant and how it handles terminal events,
 * all sharing one PluginFixture through a test collection. The log tests record the fixture's log
 * length before acting and read only what was written after it. Output left in the log by earlier
 * tests therefore cannot satisfy their assertions. Other tests call RpcMethods directly, or add
 * courier orders through the fixture's terminal from a JSON body built by AddDeliveryOrder and
 * read them back by id.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.PrideNix.Rpc;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.PrideNix.Tests
{
    /// <summary>The plug-in's answers about the restaurant and its handlers of terminal events.</summary>
    [Collection(PluginCollection.Name)]
    public class TerminalTests
    {
        /// <summary>
        /// One fixture instance is shared by every test in the collection, so its terminal and log
        /// carry state from test to test.
        /// </summary>
        private readonly PluginFixture _f;

        public TerminalTests(PluginFixture f)
        {
            _f = f;
        }

        [Fact]
        public void PluginButton_LogsTablesPerSectionFlexibleDiscountsAndOpenPriceProducts()
        {
            var offset = _f.LogLength;

            // PressPluginButtons returns a count, and exactly one press is expected.
            Assert.Equal(1, _f.Terminal.PressPluginButtons());

            var log = _f.LogSince(offset);
            // Each expected line is turned into its position in the log, and -1 marks a missing
            // line.
            var tables = new[] { "Section name: Main hall", $"\tTable number: 3; Table Id: {Ids.Table(3)}", "Section name: Terrace", $"\tTable number: 11; Table Id: {Ids.Table(11)}" }
                .Select(text => log.IndexOf(text, StringComparison.Ordinal)).ToList();
            Assert.DoesNotContain(-1, tables);
            // Positions must already be ascending, so each section heading comes before its own
            // table: Main hall, table 3, Terrace, table 11.
            Assert.Equal(tables.OrderBy(i => i), tables);
            // Only the current flexible discount may be listed; the old flexible one and the
            // percentage discount must not appear.
            Assert.Contains($"Discount name: Flexible discount. Id: {Ids.FlexibleDiscount}", log);
            Assert.DoesNotContain("Discount name: Old flexible discount", log);
            Assert.DoesNotContain("Discount name: 10% discount", log);
            Assert.Contains($"Product name: Tips. Id: {Ids.Tips}", log);
            Assert.DoesNotContain("Product name: Borscht", log);
        }

        [Fact]
        public void GetHalls_AnswersActiveTablesWithTheirHall()
        {
            // Projecting to tuples lets Assert.Equal compare values and their order element by
            // element.
            var tables = new RpcMethods().GetHalls("halls").Select(t => (t.Guid, t.Name, t.HallGuid, t.HallName));

            Assert.Equal(new[]
            {
                (Ids.Table(1), "Table 1", Ids.MainHall, "Main hall"),
                (Ids.Table(2), "2", Ids.MainHall, "Main hall"),
                (Ids.Table(11), "Terrace 1", Ids.Terrace, "Terrace"),
                (Ids.Table(12), "Terrace 2", Ids.Terrace, "Terrace"),
                (Ids.Table(13), "Terrace 3", Ids.Terrace, "Terrace"),
            }, tables);
        }

        [Fact]
        public void GetUsers_AnswersTheWaiters()
        {
            Assert.Equal(new[] { "Anna Waiter", "Boris Waiter" }, new RpcMethods().GetUsers("users").Select(u => u.Name));
        }

        [Fact]
        public void GetTableOrders_GroupsItemsByProductAndModifiers()
        {
            // Result blocks until the task completes, so the test runs synchronously.
            var orders = new RpcMethods().GetTableOrders(Ids.Table(1), "table-1").Result;

            // 2 is in a reserve not yet started, 4 is closed.
            Assert.Equal(new[] { 1, 3 }, orders.Select(o => o.Number));
            var order = orders[0];
            // Borscht appears on two lines because its modifier sets differ, and equal product and
            // modifier sets are merged into one line.
            Assert.Equal(new[]
            {
                "Borscht x2 = 330 (Extra cheese x2 = 60, Sour cream x2 = 30)",
                "Borscht x1 = 135 (Sour cream x1 = 15)",
                "Chicken Kyiv x2 = 500 ()",
            }, order.Items.Select(Describe));
            // 965 is 330 + 135 + 500, and 868.5 is 965 less the single 10% discount (96.5).
            Assert.Equal((965m, 868.5m), (order.FullSum, order.ResultSum));
            Assert.Equal("Anna Waiter", order.Waiter.Name);
            Assert.Equal(Ids.Table(1), Assert.Single(order.Tables).Id);
            Assert.Equal(Ids.TenPercent, Assert.Single(order.Discounts).Id);
        }

        [Fact]
        public void PaidOrderWithRroData_PrintsTheRroLinesAfterItsCheque()
        {
            var offset = _f.LogLength;

            PaymentTests.Pay(51, PaymentTests.Cash(240));

            var log = _f.LogSince(offset);
            // Cutting the log at the cheque heading requires every RRO line to follow that cheque
            // rather than appear anywhere in the log.
            var cheque = log.Substring(log.IndexOf("Cash cheque of order #51", StringComparison.Ordinal));
            foreach (var line in new[] { "TerminalId: T1", "TransactionId: TX9", "Authcode: A1", "MerchantId: M5", "RrnDebit: R42", "MaskedCard: 4111****1234", "CardType: VISA" })
                Assert.Contains(line, cheque);
        }

        [Theory]
        [InlineData(4)]  // no rro data
        [InlineData(52)] // rro data without its rro block
        public void ChequeOfOrderWithoutRroBlock_GetsNothingAfterIt(int order)
        {
            // A null AfterCheque means nothing is printed after the cheque.
            Assert.Null(CashChequePrintHelper.OnPrinting(Ids.Order(order)).AfterCheque);
        }

        [Fact]
        public void CourierOrderWithPlaceholderStreet_GetsTheStreetOfItsAddressLine()
        {
            // Both orders use the same placeholder street and the same street name, so
            // Assert.Single below checks that one street is resolved and reused.
            var first = AddDeliveryOrder(Ids.PlaceholderStreet, "12", "Springfield Elm Street 12");
            var second = AddDeliveryOrder(Ids.PlaceholderStreet, "7", "Springfield Elm Street 7");

            var street = Assert.Single(_f.Terminal.SearchStreets("Elm Street"));
            Assert.Equal(Ids.Springfield, street.City.Id);
            Assert.Equal(street.Id, first.Address.Street.Id);
            Assert.Equal(street.Id, second.Address.Street.Id);
            // The whole address line is consumed as city, street and house, leaving no additional
            // info.
            Assert.Equal("", first.Address.AdditionalInfo);
        }

        [Theory]
        [InlineData("Shelbyville Birch Lane 5", "5", "Shelbyville", "Birch Lane", "")]
        [InlineData("Oldtown Cedar Road 9", "9", "Springfield", "Cedar Road", "")]
        [InlineData("Ring twice\nSpringfield Pine Way 3", "3", "Springfield", "Pine Way", "Ring twice\n")]
        [InlineData("Springfield Springfield Road 4", "4", "Springfield", "Springfield Road", "")] // the city in the street's name
        [InlineData("Springfield 5th Avenue 5", "5", "Springfield", "5th Avenue", "")]          // the house number in the street's name
        public void CourierOrderAddressLine_GivesCityAndStreet(string line, string house, string city, string street, string info)
        {
            var address = AddDeliveryOrder(Ids.PlaceholderStreet, house, line).Address;

            // A leading line such as "Ring twice" stays in AdditionalInfo with its newline, and an
            // unknown town falls back to Springfield.
            Assert.Equal((city, street, info), (address.Street.City.Name, address.Street.Name, address.AdditionalInfo));
        }

        [Theory]
        [InlineData("150.5", 150.5)]
        [InlineData("a lot", 0)]
        public void DeliveryOrderWithDiscountSum_GetsThatFlexibleDiscount(string discountSum, double discount)
        {
            var order = AddDeliveryOrder(Ids.MainStreet, "1", "", discountSum);

            // 240 is two Borscht at 120 each, which is 135 less the 15 of sour cream in the
            // grouped order above; unparsable "a lot" reduces the sum by 0.
            Assert.Equal(240m - (decimal)discount, order.ResultSum);
            // Assert.All also passes on an empty list, so the "a lot" case holds whether or not a
            // discount is attached.
            Assert.All(order.Discounts, d => Assert.Equal(Ids.PlatformDiscount, d.DiscountType.Id));
        }

        private IDeliveryOrder AddDeliveryOrder(Guid streetId, string house, string additionalInfo, string discountSum = null)
        {
            var order = new JObject
            {
                ["orderTypeId"] = Ids.Courier,
                ["items"] = new JArray(new JObject { ["productId"] = Ids.Borscht, ["amount"] = 2 }),
                ["address"] = new JObject { ["streetId"] = streetId, ["house"] = house, ["additionalInfo"] = additionalInfo },
            };
            // externalData is omitted entirely when no discount sum is given.
            if (discountSum != null) order["externalData"] = new JObject { ["discount_sum"] = discountSum };
            // The order is fetched again by its returned id, so the assertions see the stored
            // order.
            return _f.Terminal.GetDeliveryOrderById(_f.Terminal.AddDeliveryOrder(order.ToString()).Id);
        }

        /// <summary>
        /// Modifiers are sorted by name so the text does not depend on their stored order, and
        /// "0.###" drops trailing zeros, for example 2.000 becomes 2.
        /// </summary>
        private static string Describe(Item item) =>
            Invariant($"{item.FullName} x{item.Amount:0.###} = {item.ResultSum:0.##} (") +
            string.Join(", ", item.Modifiers.OrderBy(m => m.Name).Select(m => Invariant($"{m.Name} x{m.Amount:0.###} = {m.ResultSum:0.##}"))) + ")";

        /// <summary>
        /// Invariant culture keeps the decimal point as "." in 868.5-style values whatever the
        /// machine's locale.
        /// </summary>
        private static string Invariant(FormattableString text) => FormattableString.Invariant(text);
    }
}
