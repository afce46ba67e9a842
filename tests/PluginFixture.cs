using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Brarovo.Front.Api.InMemory;
using Brarovo.Front.Api.PrideNix.BrarovoApi;
using Brarovo.Front.Api.PrideNix.Properties;
using FrontHost;
using Newtonsoft.Json.Linq;
using Xunit;

// The plug-in keeps the host's services and its caches in static fields: one terminal, one plug-in
// per process, and one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Front.Api.PrideNix.Tests
{
    [CollectionDefinition(Name)]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
        /// <summary>
        /// The [Collection] attributes on the test classes use this name, so they share one
        /// PluginFixture.
        /// </summary>
        public const string Name = "plug-in";
    }

    /// <summary>Ids of tests/restaurant.json; tables and orders are known by their numbers.</summary>
    public static class Ids
    {
        /// <summary>
        /// kind becomes the fourth group and n is zero-padded to 12 digits: Of("0002", 12) gives
        /// 00000000-0000-0000-0002-000000000012.
        /// </summary>
        private static Guid Of(string kind, int n) => Guid.Parse($"00000000-0000-0000-{kind}-{n:D12}");

        public static Guid Table(int number) => Of("0002", number);
        public static Guid Order(int number) => Of("0008", number);

        public static readonly Guid MainHall = Of("0001", 1), Terrace = Of("0001", 2),
            Borscht = Of("0004", 1), Chicken = Of("0004", 2), Varenyky = Of("0004", 3), Beer = Of("0004", 8),
            Lemonade = Of("0004", 9), Tips = Of("0004", 11), Bar = Of("0015", 2),
            Cash = Of("0007", 1), Card = Of("0007", 2), Credit = Of("0007", 3),
            FlexibleDiscount = Of("0006", 1), FlexibleSurcharge = Of("0006", 2), PlatformDiscount = Of("0006", 3),
            TenPercent = Of("0006", 4), Springfield = Of("0009", 1), PlaceholderStreet = Of("0009", 11),
            MainStreet = Of("0009", 12), Courier = Of("0010", 22);
    }

    /// <summary>
    /// Sets up what the host does, once: the in-memory terminal with tests/restaurant.json, the
    /// plug-in's settings, the Brarovo server API and Azores stand-ins, then constructs the plug-in.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public const string ServerApiAddress = "http://127.0.0.1:5106/api/";
        /// <summary>
        /// Unique to the process id; it holds the terminal's config folder and azores.config, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "pridenix-tests-" + Process.GetCurrentProcess().Id);
        private readonly BrarovoServerApi _serverApi;
        private readonly PrideNix _plugin;

        public PluginFixture()
        {
            // restaurant.json is read from the test output directory.
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "restaurant.json");
            Terminal = new InMemoryTerminal(Path.Combine(_directory, "Plugins", "Configs", "PrideNix"));
            Terminal.Load(data);
            PluginContext.Install(Terminal);

            // WebSocketAddress on port 5105 and AuthHeaderValue "test-key" match the arguments
            // given to AzoresProcess below; all of these are set before PrideNix is constructed.
            var settings = Settings.Default;
            settings["WebSocketAddress"] = "ws://127.0.0.1:5105/ws";
            settings["AuthHeaderValue"] = "test-key";
            settings["UserPIN"] = "1111";
            settings["FlexibleDiscountId"] = Ids.FlexibleDiscount;
            settings["FlexibleSurchargeId"] = Ids.FlexibleSurcharge;
            settings["DiscountIdForExternalDeliveryOrder"] = Ids.PlatformDiscount;
            settings["BrarovoApiAddress"] = ServerApiAddress;
            settings["BrarovoApiLogin"] = "plugin";
            settings["BrarovoApiPassword"] = "secret";

            // Cooking places come from the same products list that the terminal loaded, so the
            // product ids agree.
            var cookingPlaces = JObject.Parse(File.ReadAllText(data))["products"].Select(p => new ProductCookingPlace
            {
                ProductId = (Guid)p["id"],
                ProductName = (string)p["name"],
                CookingPlaceTypeId = (Guid)p["cookingPlaceType"],
            }).ToList();
            _serverApi = new BrarovoServerApi(ServerApiAddress, "plugin", "secret", cookingPlaces);
            _serverApi.Start();

            Azores = new AzoresProcess(Path.Combine(_directory, "azores.config"), 5105, "test-key");
            _plugin = new PrideNix();
        }

        public InMemoryTerminal Terminal { get; }

        public AzoresProcess Azores { get; }

        /// <summary>
        /// Byte length of the log file; take it before an action and pass it to LogSince
        /// afterwards.
        /// </summary>
        public long LogLength => new FileInfo(Terminal.LogFilePath).Length;

        /// <summary>The plug-in's log from that offset on.</summary>
        public string LogSince(long offset)
        {
            // FileShare.ReadWrite lets the file open while it is also open for writing.
            using (var stream = new FileStream(Terminal.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
        }

        /// <summary>
        /// Ids.Order turns the order number into its Guid; the cast gives access to the
        /// TerminalOrder members the tests check.
        /// </summary>
        public TerminalOrder Order(int number) => (TerminalOrder)Terminal.GetOrderById(Ids.Order(number));

        /// <summary>
        /// A snapshot to pass to OrdersAddedSince after an action.
        /// </summary>
        public HashSet<Guid> OrderIds() => new HashSet<Guid>(Terminal.GetOrders(true).Select(o => o.Id));

        public List<TerminalOrder> OrdersAddedSince(HashSet<Guid> orderIds) =>
            Terminal.GetOrders(true).Where(o => !orderIds.Contains(o.Id)).Cast<TerminalOrder>().ToList();

        /// <summary>
        /// Polls every 20 ms. A condition already true returns at once; otherwise a
        /// TimeoutException naming what was awaited is thrown once the deadline has passed.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException($"Waited {seconds} s for {what}.");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            _plugin.Dispose();
            Azores.Dispose();
            _serverApi.Dispose();
            // An IOException leaves the directory behind instead of failing the disposal.
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The Azores stand-in run as a child process (stubs/Azores, built with the solution); keeps
    /// every line it prints, across restarts.
    /// </summary>
    public sealed class AzoresProcess : IDisposable
    {
        /// <summary>
        /// One client shared by every AzoresProcess call, with a 40 s timeout.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
        /// <summary>
        /// The output event thread adds lines while tests read them, so every access locks the
        /// list. The list is never cleared, so indexes from LineCount stay valid across Restart.
        /// </summary>
        private readonly List<string> _lines = new List<string>();
        private readonly string _config;
        private readonly string _sendAddress;
        private Process _process;

        public AzoresProcess(string configPath, int port, string authHeaderValue)
        {
            _config = configPath;
            _sendAddress = $"http://127.0.0.1:{port}/send";
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            // Writes an applicationSettings section named like the plug-in's Settings, with header
            // name x-auth and the given value; the path is passed to Azores.dll on start.
            var settings = new[] { ("WebSocketAddress", $"ws://127.0.0.1:{port}/ws"), ("AuthHeaderName", "x-auth"), ("AuthHeaderValue", authHeaderValue) }
                .Select(s => new XElement("setting", new XAttribute("name", s.Item1), new XElement("value", s.Item2)));
            new XElement("configuration", new XElement("applicationSettings",
                new XElement("Brarovo.Front.Api.PrideNix.Properties.Settings", settings))).Save(configPath);
            Start();
        }

        /// <summary>
        /// Use this as the from index of WaitForLine to look only at lines printed later.
        /// </summary>
        public int LineCount
        {
            get { lock (_lines) return _lines.Count; }
        }

        /// <summary>Kills the process and starts it again.</summary>
        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>The first line from that index on that matches.</summary>
        public string WaitForLine(int from, Func<string, bool> match, string what, int seconds = 20)
        {
            string line = null;
            // Waits up to seconds (20 by default) for a line at index from or later that matches,
            // and returns the first one found.
            PluginFixture.WaitUntil(() =>
            {
                lock (_lines) line = _lines.Skip(from).FirstOrDefault(match);
                return line != null;
            }, seconds, what);
            return line;
        }

        /// <summary>Sends a request through POST /send; answers the reply's result, or null when it fails.</summary>
        public JToken TrySend(string method, object parameters = null)
        {
            // One new Guid serves as both id and idempotencyKey, so each call is a distinct
            // request.
            var key = Guid.NewGuid().ToString();
            var request = new JObject
            {
                ["jsonrpc"] = "2.0", ["id"] = key, ["idempotencyKey"] = key, ["method"] = method,
                ["params"] = parameters == null ? new JObject() : JObject.FromObject(parameters),
            };
            var response = Http.PostAsync(_sendAddress, new StringContent(request.ToString(), Encoding.UTF8, "application/json")).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            // A non-success status gives null. A reply without "result" also gives null, since the
            // JObject indexer gives null for a missing key; Send throws in either case.
            return response.IsSuccessStatusCode ? JObject.Parse(text)["result"] : null;
        }

        public JToken Send(string method, object parameters = null) =>
            TrySend(method, parameters) ?? throw new InvalidOperationException($"Azores gave no reply to {method}.");

        private void Start()
        {
            // Walks up from the test output to the folder holding PrideNix.sln. The configuration
            // is the name of the output's parent folder: for .../bin/Debug/net48 it is Debug.
            var testOutput = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var root = testOutput;
            while (!File.Exists(Path.Combine(root, "PrideNix.sln"))) root = Path.GetDirectoryName(root);
            var configuration = Path.GetFileName(Path.GetDirectoryName(testOutput));
            var dll = Path.Combine(root, "stubs", "Azores", "bin", configuration, "net10.0", "Azores.dll");

            // Taken before starting, so the "listening" line awaited below comes from this run and
            // not from an earlier one.
            var from = LineCount;
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" \"{_config}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // A null Data marks the end of the stream and is not stored.
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null) lock (_lines) _lines.Add(e.Data);
            };
            // Output events are raised only after BeginOutputReadLine.
            _process.BeginOutputReadLine();
            WaitForLine(from, l => l.StartsWith("Azores stand-in listening"), "Azores to listen");
        }

        private void Stop()
        {
            // Waits for the exit after Kill, so the old process is gone before Restart calls
            // Start.
            _process.Kill();
            _process.WaitForExit();
        }

        public void Dispose() => Stop();
    }
}
