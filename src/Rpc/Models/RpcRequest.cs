/*
 * Builds outgoing JSON-RPC replies: Create sets the version to the fixed "2.0" and pairs an id
 * with any payload, which is written under the result key.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class RpcRequest
    {
        private const string DefaultJsonRPC = "2.0";

        #region Properties

        /// <summary>
        /// Setters are private, so a request cannot change after creation.
        /// </summary>
        [JsonProperty("jsonrpc")]
        public string Jsonrpc { get; private set; }

        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("result")]
        public object Data { get; private set; }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Private, so code elsewhere must go through Create; the attribute still lets Json.NET
        /// construct instances when reading.
        /// </summary>
        [JsonConstructor]
        private RpcRequest(string jsonrpc, string id, object data)
        {
            Jsonrpc = jsonrpc;
            Id = id;
            Data = data;
        }

        #endregion // Constructor


        #region Method

        /// <summary>
        /// Создает JSON-RPC-объект.
        /// </summary>
        /// <param name="id">идентификатор объекта.</param>
        /// <param name="data">данные для отправки.</param>
        /// <returns>JSON-RPC-запрос.</returns>
        internal static RpcRequest Create(string id, object data)
        {
            return new RpcRequest(DefaultJsonRPC, id, data);
        }

        #endregion // Method
    }
}
