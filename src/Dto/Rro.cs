/*
 * Holds seven string fields bound to camel-case JSON keys such as "terminalId", "transactionId"
 * and "maskedCard". PaymentCustomerDetails nests it under the "rro" key, and no value is parsed or
 * checked here.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.PrideNix.Dto
{
    public class Rro
    {
        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }

        [JsonProperty("authcode")]
        public string Authcode { get; set; }

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("rrnDebit")]
        public string RrnDebit { get; set; }

        [JsonProperty("maskedCard")]
        public string MaskedCard { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }
    }
}
