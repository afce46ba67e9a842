/*
 * Fetches the cooking place type of products from the Brarovo HTTP server. A lazily created single
 * instance is reused; each lookup opens its own HttpClient on the configured address, gets a
 * session key from Authorize, posts the product ids with that key, and calls Logout in a finally
 * block once a key exists. Products missing from the reply are only logged, while non-success
 * statuses and connection failures become exceptions.
 */
using Brarovo.Front.Api.PrideNix;
using Brarovo.Front.Api.PrideNix.Resources;
using Brarovo.Front.Api.PrideNix.Services;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Brarovo.Front.Api.PrideNix.BrarovoApi
{
    /// <summary>
    /// Holds one shared logger under the "brarovoApi" source.
    /// </summary>
    public class BrarovoApiClient
    {
        /// <summary>
        /// Created on the first read of Instance, then reused for every later call.
        /// </summary>
        private static BrarovoApiClient _brarovoClient;
        private readonly PluginLogger _logger;
        
        /// <summary>
        /// Source tag attached to every log entry this class writes.
        /// </summary>
        private readonly string _source = "brarovoApi";        

        private BrarovoApiClient()
        {
            _logger = new PluginLogger();
        }

        /// <summary>
        /// Данный класс является синглтоном
        /// </summary>
        public static BrarovoApiClient Instance => _brarovoClient ?? (_brarovoClient = new BrarovoApiClient());

        /// <summary>
        /// Asks the Brarovo server for the cooking place type of each product: authorizes with the
        /// configured login, lists the products and logs out. Throws when any step fails.
        /// </summary>
        public List<ProductCookingPlace> GetProductCookingPlaces(List<Guid> productIds)
        {
            using (var client = new HttpClient { BaseAddress = new Uri(PluginConfigSettings.BrarovoApiAddress) })
            {
                try
                {
                    // A failed authorization throws here, before the inner try, so Logout is never
                    // sent without a key.
                    var token = Authorize(client);
                    try
                    {
                        var body = new StringContent(JsonConvert.SerializeObject(productIds), Encoding.UTF8, "application/json");
                        // The key travels in the query string, escaped so characters such as '+'
                        // or '/' survive. Network errors from .Result surface as
                        // AggregateException and are handled below.
                        var response = client.PostAsync("products/cooking-places?key=" + Uri.EscapeDataString(token), body).Result;
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new Exception($"{Language.EProductCookingPlacesException} {(int)response.StatusCode}");
                        }

                        var cookingPlaces = JsonConvert.DeserializeObject<List<ProductCookingPlace>>(response.Content.ReadAsStringAsync().Result);
                        // Ids the reply does not cover: a request for A, B and C with a reply for
                        // A and C leaves B to be logged.
                        var withoutPlace = productIds.Where(id => cookingPlaces.All(p => p.ProductId != id)).ToList();
                        if (withoutPlace.Any())
                        {
                            _logger.LogError($"{Language.EProductCookingPlaces}: {string.Join(", ", withoutPlace)}", _source);
                        }

                        return cookingPlaces;
                    }
                    finally
                    {
                        // Runs after success and after any failure that follows authorization,
                        // closing the server session; a failed logout is logged but not thrown.
                        Logout(client, token);
                    }
                }
                catch (AggregateException e) when (e.GetBaseException() is HttpRequestException)
                {
                    _logger.LogError($"{Language.ECheckConnectionSettings} {e.GetBaseException().Message}", _source);
                    throw new Exception(Language.ECheckConnectionSettings, e.GetBaseException());
                }
            }
        }

        private string Authorize(HttpClient client)
        {
            var credentials = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "login", PluginConfigSettings.BrarovoApiLogin },
                { "password", PluginConfigSettings.BrarovoApiPassword },
            });
            var response = client.PostAsync("auth", credentials).Result;
            if (!response.IsSuccessStatusCode)
            {
                var message = string.Format(Language.EUnableToAuthorize, (int)response.StatusCode);
                _logger.LogError(message, _source);
                throw new Exception(message);
            }

            _logger.LogInfo("Authorized on the Brarovo server.", _source);
            // The body may be a JSON string; trimming whitespace and then quotes turns "abc" plus
            // a newline into abc.
            return response.Content.ReadAsStringAsync().Result.Trim().Trim('"');
        }

        private void Logout(HttpClient client, string token)
        {
            var response = client.GetAsync("logout?key=" + Uri.EscapeDataString(token)).Result;
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError(string.Format(Language.EUnableToLogout, (int)response.StatusCode), _source);
            }
        }
    }
  }
