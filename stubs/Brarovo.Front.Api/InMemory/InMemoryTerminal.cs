// Stand-in for the Brarovo Front host API: the in-memory terminal - loading, host commands and notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.InMemory
{
    /// <summary>
    /// A terminal holding one restaurant in memory. It serves as the plug-ins' operations,
    /// notifications and integration services (see PluginContext.Install). All data sits behind
    /// one lock; notifications and plug-in callbacks run outside it.
    /// </summary>
    public sealed partial class InMemoryTerminal : IOperationService, INotificationService, IPluginIntegrationService
    {
        private readonly object _sync = new object();
        private readonly TerminalLog _log;
        private readonly Broadcast<EntityChangedEventArgs<IDeliveryOrder>> _deliveryOrderChanged;
        private readonly Broadcast<IReadOnlyDictionary<ProductAndSize, decimal>> _stopListChanged;
        private readonly ChequePrinting _chequePrinting = new ChequePrinting();
        private readonly List<KeyValuePair<string, Action<string>>> _buttons = new List<KeyValuePair<string, Action<string>>>();
        private RestaurantData _data = new RestaurantData();

        /// <param name="configsDirectoryPath">
        /// The plug-in's configs directory; the log is
        /// &lt;configs dir&gt;/../../Logs/plugin-&lt;configs dir name&gt;.log.
        /// </param>
        public InMemoryTerminal(string configsDirectoryPath)
        {
            if (string.IsNullOrWhiteSpace(configsDirectoryPath)) throw new ArgumentException("A configs directory is needed.", nameof(configsDirectoryPath));
            ConfigsDirectoryPath = Path.GetFullPath(configsDirectoryPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var logsDirectory = Path.GetFullPath(Path.Combine(ConfigsDirectoryPath, "..", "..", "Logs"));
            _log = new TerminalLog(Path.Combine(logsDirectory, "plugin-" + Path.GetFileName(ConfigsDirectoryPath) + ".log"));
            _deliveryOrderChanged = new Broadcast<EntityChangedEventArgs<IDeliveryOrder>>(_log);
            _stopListChanged = new Broadcast<IReadOnlyDictionary<ProductAndSize, decimal>>(_log);
        }

        public string ConfigsDirectoryPath { get; }

        public string LogFilePath => _log.FilePath;

        public ILog Log => _log;

        /// <summary>Replaces all data with the restaurant in that JSON file. Subscriptions and buttons stay.</summary>
        public void Load(string restaurantJsonPath) => LoadJson(File.ReadAllText(restaurantJsonPath));

        /// <summary>Replaces all data with that restaurant JSON. Subscriptions and buttons stay.</summary>
        public void LoadJson(string json)
        {
            var data = RestaurantData.FromJson(json);
            lock (_sync) _data = data;
        }

        /// <summary>
        /// Adds a delivery order (the JSON of one delivery order, as in the restaurant file; id and
        /// number may be left out) and raises DeliveryOrderChanged (Created) before returning it as
        /// added (GetDeliveryOrderById gives it with what the subscribers changed).
        /// </summary>
        public TerminalDeliveryOrder AddDeliveryOrder(string json)
        {
            var j = JsonConvert.DeserializeObject<OrderJson>(json, RestaurantJson.Settings)
                    ?? throw new InvalidOperationException("The delivery order JSON is empty.");
            if (j.Address == null) throw new InvalidOperationException("A delivery order needs an address.");
            TerminalDeliveryOrder order;
            lock (_sync)
            {
                order = (TerminalDeliveryOrder)_data.BuildOrder(j, true, DateTime.Now);
                _data.Orders.Add(order);
            }
            _log.Info($"Terminal: delivery order #{order.Number} [{order.Id}] added");
            _deliveryOrderChanged.Publish(new EntityChangedEventArgs<IDeliveryOrder>(order, EntityEventType.Created));
            return order;
        }

        /// <summary>
        /// Sets the product's remaining amount on the stop list (null takes it off) and raises
        /// StopListProductsRemainingAmountsChanged when that changes the stop list.
        /// </summary>
        public void SetStopListAmount(Guid productId, decimal? amount)
        {
            IReadOnlyDictionary<ProductAndSize, decimal> stopList;
            lock (_sync)
            {
                var product = _data.Product(productId);
                var entries = _data.StopList.Keys.Where(k => k.Product.Equals(product)).ToList();
                if (amount == null)
                {
                    if (entries.Count == 0) return;
                    foreach (var key in entries) _data.StopList.Remove(key);
                }
                else
                {
                    var key = new ProductAndSize(product, null);
                    if (entries.Count == 1 && entries[0].Equals(key) && _data.StopList[key] == amount.Value) return;
                    foreach (var entry in entries) _data.StopList.Remove(entry);
                    _data.StopList[key] = amount.Value;
                }
                stopList = new Dictionary<ProductAndSize, decimal>(_data.StopList);
            }
            _log.Info($"Terminal: stop list {productId} = {(amount == null ? "off" : amount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))}");
            _stopListChanged.Publish(stopList);
        }

        /// <summary>Presses every plug-in menu button; answers how many there were.</summary>
        public int PressPluginButtons()
        {
            List<KeyValuePair<string, Action<string>>> buttons;
            lock (_sync) buttons = _buttons.ToList();
            foreach (var button in buttons)
            {
                _log.Info($"Terminal: plug-in button \"{button.Key}\" pressed");
                try
                {
                    button.Value(button.Key);
                }
                catch (Exception e)
                {
                    _log.Error($"Plug-in button \"{button.Key}\" failed", e);
                }
            }
            return buttons.Count;
        }

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => _deliveryOrderChanged;

        public IObservable<IReadOnlyDictionary<ProductAndSize, decimal>> StopListProductsRemainingAmountsChanged => _stopListChanged;

        public ICashChequePrinting CashChequePrinting => _chequePrinting;

        public string GetConfigsDirectoryPath() => ConfigsDirectoryPath;

        /// <summary>Asks the cheque handlers for the order and logs the cheque: the order, then what they add.</summary>
        private void PrintCheque(TerminalOrder order)
        {
            var text = new StringBuilder();
            text.AppendLine($"Cash cheque of order #{order.Number}");
            text.Append(order.Describe());
            foreach (var handler in _chequePrinting.Handlers)
            {
                try
                {
                    var cheque = handler(order.Id);
                    if (cheque?.AfterCheque != null) RenderCheque(cheque.AfterCheque, text);
                }
                catch (Exception e)
                {
                    _log.Error("A cash cheque handler failed", e);
                }
            }
            _log.Info(text.ToString().TrimEnd());
        }

        private static void RenderCheque(XElement element, StringBuilder text)
        {
            switch (element.Name.LocalName)
            {
                case "line":
                    text.AppendLine(new string('-', 40));
                    return;
                case "pair":
                    text.AppendLine($"{(string)element.Attribute("left")}: {(string)element.Attribute("right")}");
                    return;
            }
            if (!element.HasElements)
            {
                if (!string.IsNullOrWhiteSpace(element.Value)) text.AppendLine(element.Value.Trim());
                return;
            }
            foreach (var child in element.Elements()) RenderCheque(child, text);
        }

        private sealed class ChequePrinting : ICashChequePrinting
        {
            private readonly object _sync = new object();
            private Func<Guid, CashCheque>[] _handlers = new Func<Guid, CashCheque>[0];

            public Func<Guid, CashCheque>[] Handlers
            {
                get { lock (_sync) return _handlers; }
            }

            public IDisposable Subscribe(Func<Guid, CashCheque> handler)
            {
                if (handler == null) throw new ArgumentNullException(nameof(handler));
                lock (_sync) _handlers = _handlers.Concat(new[] { handler }).ToArray();
                return new Unsubscriber(() =>
                {
                    lock (_sync) _handlers = _handlers.Where(h => !ReferenceEquals(h, handler)).ToArray();
                });
            }
        }
    }
}
