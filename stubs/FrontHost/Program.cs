// Stand-in for the Brarovo Front terminal: loads the sample restaurant into the in-memory terminal,
// serves the Brarovo server API stand-in, constructs the plug-in, then reads typed terminal commands.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarovo.Front.Api;
using Brarovo.Front.Api.InMemory;
using Brarovo.Front.Api.PrideNix;
using Brarovo.Front.Api.PrideNix.BrarovoApi;
using Newtonsoft.Json.Linq;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var restaurantPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("stubs", "restaurant.json"));
            var terminal = new InMemoryTerminal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "Configs", "PrideNix"));
            terminal.Load(restaurantPath);
            PluginContext.Install(terminal);

            var restaurant = JObject.Parse(File.ReadAllText(restaurantPath));
            var cookingPlaces = restaurant["products"].Select(p => new ProductCookingPlace
            {
                ProductId = (Guid)p["id"],
                ProductName = (string)p["name"],
                CookingPlaceTypeId = (Guid)p["cookingPlaceType"],
            }).ToList();

            using (var serverApi = new BrarovoServerApi(PluginSetting("BrarovoApiAddress"),
                       (string)restaurant["serverApi"]["login"], (string)restaurant["serverApi"]["password"], cookingPlaces))
            {
                serverApi.Start();
                var plugin = new PrideNix();
                Console.WriteLine("Commands: button | orders | stoplist <productId> <amount|off> | delivery <file.json> | quit");

                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        Run(terminal, line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Command failed: " + e.Message);
                    }
                }

                plugin.Dispose();
            }

            return 0;
        }

        private static void Run(InMemoryTerminal terminal, string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "button":
                    terminal.PressPluginButtons();
                    break;
                case "orders":
                    PrintOrders();
                    break;
                case "stoplist":
                    terminal.SetStopListAmount(Guid.Parse(words[1]), words[2] == "off" ? (decimal?)null : decimal.Parse(words[2]));
                    break;
                case "delivery":
                    var order = terminal.AddDeliveryOrder(File.ReadAllText(words[1]));
                    Console.WriteLine($"Delivery order #{order.Number} added.");
                    break;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }

        private static void PrintOrders()
        {
            foreach (var order in PluginContext.Operations.GetOrders(true).OrderBy(o => o.Number))
                Console.WriteLine(((TerminalOrder)order).Describe());
        }

        private static string PluginSetting(string name)
        {
            var section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/Brarovo.Front.Api.PrideNix.Properties.Settings");
            return section.Settings.Get(name).Value.ValueXml.InnerText;
        }
    }
}
