/*
 * Tests the plug-in's PAY_ORDER handling by calling RpcMethods.PayOrder directly, waiting on
 * CurrentlyPayingOrderCache while the payment runs in the background, then reading the in-memory
 * terminal's orders and the plug-in log through the shared PluginFixture. Amounts go in as integer
 * hundredths, so Cash(240) sends 24000 and a tips Amount of 1550 comes back as 15.5. Some tests
 * send a second request from inside the running payment to check how concurrent and repeated
 * requests are handled. The last two tests point the plug-in's BrarovoApiAddress setting at a
 * loopback HttpListener to see BrarovoApiClient's exact HTTP exchange, then restore it. Each test
 * uses its own order number, so orders changed by one test are not read by another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.InMemory;
using Brarovo.Front.Api.PrideNix.BrarovoApi;
using Brarovo.Front.Api.PrideNix.Properties;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.PrideNix.Rpc;
using Brarovo.Front.Api.PrideNix.Rpc.Models;
using Brarovo.Front.Api.PrideNix.Services.Caches;
using Newtonsoft.Json;
using Xunit;

namespace Brarovo.Front.Api.PrideNix.Tests
{
    /// <summary>PAY_ORDER, with cooking places from the Brarovo server API stand-in (dual fiscal support on).</summary>
    [Collection(PluginCollection.Name)]
    public class PaymentTests
    {
        /// <summary>
        /// The one fixture shared by every class in the collection, holding the single terminal and
        /// plug-in of the process.
        /// </summary>
        private readonly PluginFixture _f;

        public PaymentTests(PluginFixture f)
        {
            _f = f;
        }

        [Fact]
        public void PayOrder_ClosesTheOrderPaidWithItsPaymentTypeAndTipsAsDonation()
        {
            // The donation type takes Cash and Card, in that order.
            Pay(11, Cash(240, new TipsInfo { PaymentTypeId = Ids.Card, Amount = 1550 }));

            // The order payment stays on Cash for 240, while the 1550 hundredths of tips become a
            // separate 15.5 donation on Card.
            var order = _f.Order(11);
            Assert.Equal(OrderStatus.Closed, order.Status);
            // The cast to PaymentItem gives access to PaymentType and Sum.
            var payment = (PaymentItem)Assert.Single(order.Payments);
            Assert.Equal((Ids.Cash, 240m), (payment.PaymentType.Id, payment.Sum));
            var tips = Assert.Single(order.Donations);
            Assert.Equal((Ids.Card, 15.5m), (tips.PaymentType.Id, tips.Sum));
        }

        [Fact]
        public void PayOrder_WithTipsAsDish_PaysANewOrderHoldingTheTipsDish()
        {
            // A snapshot of the existing order ids, so the order the plug-in creates for the tips
            // is found as the only new one.
            var before = _f.OrderIds();

            // With TipsIsDish, the 2000 hundredths of tips become a separate order holding one
            // Tips dish for 20, on the same table as order 12 (table 2, checked below).
            Pay(12, Cash(250, new TipsInfo { TipsIsDish = true, DishId = Ids.Tips, SurchargeId = Ids.FlexibleSurcharge, Amount = 2000 }));

            var order = _f.Order(12);
            Assert.Equal(("Chicken Kyiv x1 = 250", OrderStatus.Closed, 250m), (Items(order), order.Status, order.PaidSum));
            var tips = Assert.Single(_f.OrdersAddedSince(before));
            Assert.Equal(("Tips x1 = 20", OrderStatus.Closed, 20m), (Items(tips), tips.Status, tips.PaidSum));
            Assert.Equal(Ids.Table(2), Assert.Single(tips.Tables).Id);
        }

        [Theory]
        [InlineData(13, 99999, "EOrderSum")]    // more than the order's sum
        [InlineData(14, 12000, "EOrderStatus")] // a closed order
        public void PayOrder_Invalid_IsRejectedAndNothingPaid(int number, int paymentAmount, string reason)
        {
            // The order's state and the log offset are taken first, so the checks compare against
            // this state and read only log lines written by this request.
            var before = _f.Order(number);
            var offset = _f.LogLength;

            var payment = new PaymentInfo { PaymentTypeId = Ids.Cash, PaymentAmount = paymentAmount, Tips = new TipsInfo() };
            // PayOrder answers "success" even for a payment that is then rejected, because the
            // payment runs in the background; the rejection shows only in the log.
            Assert.Equal("success", new RpcMethods().PayOrder(before.Id, payment, null, "invalid-" + number).Result);
            Thread.Sleep(1500); // a payment let through would have been added by now

            var after = _f.Order(number);
            Assert.Equal((before.Status, before.Payments.Count), (after.Status, after.Payments.Count));
            // The Language resource named by reason is formatted with this order's id and number,
            // so the expected text matches only this order's rejection.
            Assert.Contains(string.Format(Language.ResourceManager.GetString(reason), before.Id, number), _f.LogSince(offset));
        }

        [Fact]
        public void PayOrder_Partial_PaysTheItemsOnANewOrderAndCarriesTheDiscountShare()
        {
            var before = _f.OrderIds();

            // One Varenyky (150) and two Chicken Kyiv (500) come to 650; the new order gets a 65
            // discount share and the 420 left on order 21 get 42, 10% each, so 650 - 65 = 585 is
            // paid and 420 - 42 = 378 remains.
            Pay(21, Cash(585), Paid((Ids.Varenyky, 1), (Ids.Chicken, 2)));

            var paid = Assert.Single(_f.OrdersAddedSince(before));
            Assert.Equal(("Varenyky x1 = 150, Chicken Kyiv x2 = 500", "Flexible discount 65"), (Items(paid), Discounts(paid)));
            Assert.Equal((OrderStatus.Closed, 585m, 585m), (paid.Status, paid.ResultSum, paid.PaidSum));
            Assert.Equal(Ids.Table(11), Assert.Single(paid.Tables).Id);
            var rest = _f.Order(21);
            Assert.Equal(("Varenyky x2 = 300, Borscht x1 = 120", "Flexible discount 42"), (Items(rest), Discounts(rest)));
            Assert.Equal((OrderStatus.New, 378m), (rest.Status, rest.ResultSum));
        }

        [Fact]
        public void PayOrder_PartialCoveringEveryItem_PaysTheWholeOrder()
        {
            var before = _f.OrderIds();

            // Borscht 120 plus Chicken Kyiv 250 is every line of order 22, so no new order is
            // split off and order 22 itself closes with 370 paid.
            Pay(22, Cash(370), Paid((Ids.Borscht, 1), (Ids.Chicken, 1)));

            Assert.Empty(_f.OrdersAddedSince(before));
            var order = _f.Order(22);
            Assert.Equal((OrderStatus.Closed, 370m), (order.Status, order.PaidSum));
        }

        [Fact]
        public void PayOrder_PartialWithTwoEntriesForOneLine_PaysBothShares()
        {
            var before = _f.OrderIds();

            // Two entries for the one Varenyky line (2 and 1) become two lines on the new order,
            // 300 + 150 = 450, and leave one Varenyky on order 23.
            Pay(23, Cash(450), Paid((Ids.Varenyky, 2), (Ids.Varenyky, 1)));

            var paid = Assert.Single(_f.OrdersAddedSince(before));
            Assert.Equal(("Varenyky x2 = 300, Varenyky x1 = 150", 450m), (Items(paid), paid.PaidSum));
            Assert.Equal("Varenyky x1 = 150, Chicken Kyiv x1 = 250", Items(_f.Order(23)));
        }

        [Fact]
        public void PayOrder_PartialRepeatingOneProduct_PaysOnlyThatProduct()
        {
            var before = _f.OrderIds();

            // Borscht is named twice but only one Borscht x1 = 120 is moved, so Chicken Kyiv stays
            // on order 24, which remains New.
            Pay(24, Cash(240), Paid((Ids.Borscht, 1), (Ids.Borscht, 1)));

            Assert.Equal("Borscht x1 = 120", Items(Assert.Single(_f.OrdersAddedSince(before))));
            var rest = _f.Order(24);
            Assert.Equal(("Chicken Kyiv x1 = 250", OrderStatus.New), (Items(rest), rest.Status));
        }

        [Fact]
        public void PayOrder_OfTwoCookingPlaces_PaysEachPartWithTipsOnTheSourceOrder()
        {
            var before = _f.OrderIds();

            // Order 31 holds products of two cooking places: Chicken Kyiv 250 stays on it and Beer
            // 160 moves to a new order, 410 in all; the 1000 hundredths of tips become a 10
            // donation on the source order only.
            Pay(31, Cash(410, new TipsInfo { PaymentTypeId = Ids.Card, Amount = 1000 }));

            var source = _f.Order(31);
            var bar = Assert.Single(_f.OrdersAddedSince(before));
            Assert.Equal(("Chicken Kyiv x1 = 250", OrderStatus.Closed, 250m), (Items(source), source.Status, source.PaidSum));
            Assert.Equal(("Beer x2 = 160", OrderStatus.Closed, 160m), (Items(bar), bar.Status, bar.PaidSum));
            Assert.Equal(10m, Assert.Single(source.Donations).Sum);
            Assert.Empty(bar.Donations);
        }

        [Theory]
        [InlineData(15, true)]  // the same request again: logged and ignored, not waited on
        [InlineData(16, false)] // another request meanwhile: waits for the first, then finds the order closed
        public void PayOrder_RequestedTwice_PaysOnce(int number, bool sameKey)
        {
            var id = Ids.Order(number);
            var offset = _f.LogLength;
            // Same key: the repeat is logged as ERepeatedPayOrderRequest. Other key: the request
            // waits, then finds the order closed and logs EOrderStatus with this order's id and
            // number.
            var expected = sameKey ? Language.ERepeatedPayOrderRequest : string.Format(Language.EOrderStatus, id, number);

            // The second PayOrder runs inside whilePaying, so it arrives while the first payment
            // is still in CurrentlyPayingOrderCache; with sameKey it reuses the "pay-" key that
            // Pay sent.
            Pay(number, Cash(120), whilePaying: () => new RpcMethods().PayOrder(id, Cash(120), null, sameKey ? "pay-" + number : "again-" + number));

            PluginFixture.WaitUntil(() => _f.LogSince(offset).Contains(expected), 10, expected);
            // EPaymentConcurrent is logged only when the second request has a different key, that
            // is, when it waited.
            Assert.Equal(!sameKey, _f.LogSince(offset).Contains(Language.EPaymentConcurrent));
            var order = _f.Order(number);
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.Single(order.Payments);
        }

        [Fact]
        public void PayOrder_Failed_RejectsTheRequestThatWaitedOnItButNotALaterOne()
        {
            var id = Ids.Order(32);
            var offset = _f.LogLength;
            var failed = Language.EPaymentPrevException;

            // No donation type takes Company credit, so adding the tips fails after both parts are paid.
            Pay(32, Cash(330, new TipsInfo { PaymentTypeId = Ids.Credit, Amount = 1000 }),
                whilePaying: () => new RpcMethods().PayOrder(id, Cash(330), null, "again-32"));
            // The request that waited on the failed payment is rejected with
            // EPaymentPrevException.
            PluginFixture.WaitUntil(() => _f.LogSince(offset).Contains(failed), 10, failed);

            // A fresh offset, so only the later request's log lines are checked: it finds the
            // order closed and does not get the earlier failure.
            offset = _f.LogLength;
            new RpcMethods().PayOrder(id, Cash(330), null, "later-32");
            var closed = string.Format(Language.EOrderStatus, id, 32);
            PluginFixture.WaitUntil(() => _f.LogSince(offset).Contains(closed), 10, closed);
            Assert.DoesNotContain(failed, _f.LogSince(offset));
        }

        [Fact]
        public void GetTableOrders_WhileAnOrderIsPaid_AnswersOnlyThatOrder()
        {
            List<Rpc.Models.Order> orders = null;

            // orders is set inside whilePaying and read only after Pay returns.
            Pay(41, Cash(120), whilePaying: () => orders = new RpcMethods().GetTableOrders(Ids.Table(12), "table-12").Result);

            Assert.Equal(new[] { 41 }, orders.Select(o => o.Number));
        }

        [Fact]
        public void GetProductCookingPlaces_AuthorizesListsAndLogsOut()
        {
            var places = JsonConvert.SerializeObject(new[] { new { id = Ids.Beer, name = "Beer", placeType = Ids.Bar } });
            List<ProductCookingPlace> result = null;

            // Auth answers the quoted token "token-1", the cooking-places call gets the list, and
            // every other request gets an empty body. Borscht is asked for but not listed, so only
            // Beer comes back.
            var requests = ServeApi(
                request => (200, request.StartsWith("POST /api/auth ") ? "\"token-1\"" : request.Contains("cooking-places") ? places : ""),
                () => result = BrarovoApiClient.Instance.GetProductCookingPlaces(new List<Guid> { Ids.Beer, Ids.Borscht }));

            var place = Assert.Single(result);
            Assert.Equal((Ids.Beer, Ids.Bar), (place.ProductId, place.CookingPlaceTypeId));
            // Login is sent as a form body, the token goes in the key query, and logout has an
            // empty body, which leaves the trailing space of ServeApi's request format.
            Assert.Equal(new[]
            {
                "POST /api/auth login=plugin&password=secret",
                $"POST /api/products/cooking-places?key=token-1 [\"{Ids.Beer}\",\"{Ids.Borscht}\"]",
                "GET /api/logout?key=token-1 ",
            }, requests);
        }

        [Fact]
        public void GetProductCookingPlaces_WhenTheLoginIsRefused_ThrowsWithTheStatusCode()
        {
            Exception error = null;

            // Every request gets 403; one recorded request shows that the client throws after the
            // login alone, with no further call.
            var requests = ServeApi(request => (403, ""),
                () => error = Record.Exception(() => BrarovoApiClient.Instance.GetProductCookingPlaces(new List<Guid> { Ids.Beer })));

            // error?.Message makes a missing exception fail the equality instead of throwing a
            // NullReferenceException.
            Assert.Equal(string.Format(Language.EUnableToAuthorize, 403), error?.Message);
            Assert.Single(requests);
        }

        /// <summary>
        /// Sends PAY_ORDER as RpcService does, then waits while the plug-in pays the order in the
        /// background (running whilePaying meanwhile).
        /// </summary>
        public static void Pay(int number, PaymentInfo payment, PayDetails details = null, Action whilePaying = null)
        {
            // Sends with the idempotency key "pay-" plus the number. Waits up to 5 s for the order
            // to enter CurrentlyPayingOrderCache, runs whilePaying, then waits up to 30 s for it
            // to leave.
            var id = Ids.Order(number);
            Assert.Equal("success", new RpcMethods().PayOrder(id, payment, details, "pay-" + number).Result);
            PluginFixture.WaitUntil(() => CurrentlyPayingOrderCache.Exists(id), 5, $"the payment of order {number} to start");
            whilePaying?.Invoke();
            PluginFixture.WaitUntil(() => !CurrentlyPayingOrderCache.Exists(id), 30, $"the payment of order {number} to end");
        }

        /// <summary>
        /// Converts the sum to hundredths with a truncating cast: 240 becomes 24000, 15.505 becomes
        /// 1550. Without tips, an empty TipsInfo is sent.
        /// </summary>
        public static PaymentInfo Cash(decimal sum, TipsInfo tips = null) =>
            new PaymentInfo { PaymentTypeId = Ids.Cash, PaymentAmount = (int)(sum * 100), Tips = tips ?? new TipsInfo() };

        /// <summary>
        /// Each (product, amount) pair becomes a paid item with an empty modifier list.
        /// </summary>
        private static PayDetails Paid(params (Guid Product, int Amount)[] items) => new PayDetails
        {
            Items = items.Select(i => new ReceivedPayedItem { ProductId = i.Product, Amount = i.Amount, Modifiers = new List<ReceivedModifier>() }).ToList(),
        };

        /// <summary>
        /// Lists the lines that are not deleted, in invariant culture, with up to 3 decimals for
        /// the amount and 2 for the sum, for example "Chicken Kyiv x1 = 250".
        /// </summary>
        private static string Items(IOrder order) => string.Join(", ", order.Items.Where(i => !i.Deleted).Cast<IOrderProductItem>()
            .Select(i => FormattableString.Invariant($"{i.Product.Name} x{i.Amount:0.###} = {i.ResultSum:0.##}")));

        /// <summary>
        /// Lists each discount as its type name and sum, for example "Flexible discount 65".
        /// </summary>
        private static string Discounts(IOrder order) => string.Join(", ", order.Discounts.Cast<OrderDiscountItem>()
            .Select(d => FormattableString.Invariant($"{d.DiscountType.Name} {d.Sum:0.##}")));

        /// <summary>
        /// Runs act with the plug-in's Brarovo server API address on a loopback server that answers
        /// each request ("METHOD path?query body") as told; gives the requests it got.
        /// </summary>
        private static List<string> ServeApi(Func<string, (int Status, string Body)> answer, Action act)
        {
            // The listener task adds to requests while act runs on the test thread, so every
            // access to the list takes its lock.
            var requests = new List<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:5107/api/");
            listener.Start();
            // Serves one request at a time until listener.Close in the finally block makes
            // GetContext throw, which ends the loop.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; } // closed
                    // The recorded form is "METHOD pathAndQuery body"; an empty body leaves a
                    // trailing space.
                    var request = $"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {new StreamReader(context.Request.InputStream).ReadToEnd()}";
                    lock (requests) requests.Add(request);
                    var (status, body) = answer(request);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            Settings.Default["BrarovoApiAddress"] = "http://127.0.0.1:5107/api/";
            try
            {
                act();
            }
            finally
            {
                Settings.Default["BrarovoApiAddress"] = PluginFixture.ServerApiAddress;
                listener.Close();
            }
            // Returns a copy taken under the lock, so requests arriving later cannot change what
            // the caller holds.
            lock (requests) return requests.ToList();
        }
    }
}
