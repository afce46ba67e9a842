using System;
using System.Linq;
using Brarovo.Front.Api.PrideNix.Properties;
using Brarovo.Front.Api.PrideNix.Resources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.Front.Api.PrideNix.Tests
{
    /// <summary>What goes over the plug-in's socket to the Azores stand-in.</summary>
    [Collection(PluginCollection.Name)]
    public class SocketTests
    {
        private readonly PluginFixture _f;

        public SocketTests(PluginFixture f)
        {
            _f = f;
        }

        [Fact]
        public void Start_ConnectsWithTheAuthHeaderAndSendsTheStopList()
        {
            // Index 0, because the plug-in connected and sent its snapshot when the fixture
            // started, before any test.
            _f.Azores.WaitForLine(0, l => l.StartsWith("plug-in connected from"), "the plug-in to connect");

            var snapshot = _f.Azores.WaitForLine(0, IsStopList, "the stop-list snapshot");

            Assert.Equal(new[] { $"{Ids.Lemonade} sold out", $"{Ids.Chicken} available" }, StopListItems(snapshot));
            Assert.Contains("Terminal notification from JalviLio plugin: " + string.Format(Language.PluginStarted, ThisAssembly.AssemblyInformationalVersion), _f.LogSince(0));
        }

        [Fact]
        public void StopListChanges_AreSentWithSoldOutFlags()
        {
            // With 2 as the threshold: amounts 0 and 2 are sold out, 3 is available, and null
            // (taken off the stop list) is available.
            Settings.Default["MinQuantityBeforeSoldOut"] = 2;

            Assert.Equal(new[] { $"{Ids.Beer} sold out" }, StopListChange(Ids.Beer, 0));
            Assert.Equal(new[] { $"{Ids.Chicken} sold out" }, StopListChange(Ids.Chicken, 2));
            Assert.Equal(new[] { $"{Ids.Chicken} available" }, StopListChange(Ids.Chicken, 3));
            Assert.Equal(new[] { $"{Ids.Beer} available" }, StopListChange(Ids.Beer, null));
        }

        [Fact]
        public void GetLogs_AnswersTheLogFile()
        {
            var marker = "logged before GET_LOGS " + Guid.NewGuid();
            PluginContext.Log.Info(marker);

            Assert.Contains(marker, (string)_f.Azores.Send("GET_LOGS"));
        }

        [Fact]
        public void AfterAzoresRestarts_ThePluginReconnectsAndAnswers()
        {
            var from = _f.Azores.LineCount;
            // from is taken before the restart, so the awaited connection line must be a new one.
            _f.Azores.Restart();

            JToken users = null;
            // TrySend gives null until the plug-in has reconnected, so it is polled for up to 20
            // s.
            PluginFixture.WaitUntil(() => (users = _f.Azores.TrySend("GET_USERS")) != null, 20, "an answer after the restart");

            Assert.Equal(2, users.Count());
            _f.Azores.WaitForLine(from, l => l.StartsWith("plug-in connected from"), "the plug-in to connect again");
        }

        [Fact]
        public void RequestOfSeveralFrames_IsAnswered()
        {
            Assert.Equal(2, _f.Azores.Send("GET_USERS", new { padding = new string('x', 9000) }).Count());
        }

        [Theory]
        [InlineData("FOO", null)]
        [InlineData("GET_TABLE_ORDERS", "not-a-guid")]
        [InlineData("GET_TABLE_ORDERS", "00000000-0000-0000-0002-000000000099")]
        public void UnknownMethodOrBadRequest_IsAnsweredError(string method, string tableId)
        {
            // An unknown method, a tableId that is not a Guid, and a well-formed id for table
            // number 99 are each answered with the result "error".
            Assert.Equal("error", (string)_f.Azores.Send(method, new { tableId }));
        }

        private string[] StopListChange(Guid productId, decimal? amount)
        {
            var from = _f.Azores.LineCount;
            // from is taken before the change, so the earlier snapshot and earlier changes are
            // skipped.
            _f.Terminal.SetStopListAmount(productId, amount);
            return StopListItems(_f.Azores.WaitForLine(from, IsStopList, "a stop-list change"));
        }

        private static bool IsStopList(string line) => line.StartsWith("<- ") && line.Contains("\"sync-stop-list\"");

        /// <summary>
        /// Substring(3) drops "&lt;- "; the message must have exactly one params element, whose
        /// items are read.
        /// </summary>
        private static string[] StopListItems(string line) =>
            JObject.Parse(line.Substring(3))["params"].Single()["items"]
                .Select(i => $"{i["id"]} {((bool)i["soldOut"] ? "sold out" : "available")}")
                .ToArray();
    }
}
