using Brarovo.Front.Api.PrideNix;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.PrideNix.Services;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.PrideNix.BrarovoApi
{
    /// <summary>
    /// Holds one shared logger under the "brarovoApi" source.
    /// </summary>
    public class BrarovoApiClient
    {
        private static BrarovoApiClient _brarovoClient;
        private readonly PluginLogger _logger;
        
        private readonly string _source = "brarovoApi";        

        private BrarovoApiClient()
        {
            _logger = new PluginLogger();
        }

        /// <summary>
        /// Данный класс является синглтоном
        /// </summary>
        public static BrarovoApiClient Instance => _brarovoClient ?? (_brarovoClient = new BrarovoApiClient());
    }
  }
