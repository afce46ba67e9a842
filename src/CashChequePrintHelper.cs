/*
 * Builds the block printed after a cash cheque for an order. It reads the order's external data
 * under the "rro" key, parses it as JSON into PaymentCustomerDetails, and turns its Rro fields
 * into an XML element stored in AfterCheque. OnPrinting is the handler for cheque-printing
 * notifications. Every failure inside its try is logged and answered with a cheque that has no
 * AfterCheque.
 */
using System;
using System.Xml.Linq;
using Newtonsoft.Json;
using Brarovo.Front.Api.PrideNix.Dto;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.PrideNix
{
    public static class CashChequePrintHelper
    {
        private const string RroExternalDataKey = "rro";

        public static CashCheque OnPrinting(Guid orderId)
        {
            // Created before the try so that each early return and the catch hand back this same
            // cheque.
            var cashCheque = new CashCheque();

            try
            {
                IOrder order = PluginContext.Operations.GetOrderById(orderId);
                string jsonPaymentCustomerDetails = OperationArgumentExtensions.TryGetOrderExternalDataByKey(order, RroExternalDataKey);
                if (string.IsNullOrEmpty(jsonPaymentCustomerDetails))
                {
                    PluginContext.Log.Warn($"External data with key {nameof(RroExternalDataKey)}, for order number : {order.Number}, id {order.Id} is empty!");
                    return cashCheque;
                }

                var paymentCustomerDetails = JsonConvert.DeserializeObject<PaymentCustomerDetails>(jsonPaymentCustomerDetails);
                // Newtonsoft returns null when the stored text is the JSON literal null, so that
                // case is also answered with an empty cheque.
                if (paymentCustomerDetails == null)
                {
                    PluginContext.Log.Error("Can't deserialize paymentInfo, return empty cheque");
                    return cashCheque;
                }

                cashCheque.AfterCheque = FillChequeAdditionalData(paymentCustomerDetails);

                return cashCheque;
            }
            catch (Exception e)
            {
                // This also catches failures inside FillChequeAdditionalData, such as a null Rro
                // or a null field, so the printing handler always gets a cheque back.
                PluginContext.Log.Error("Got exception in OnPrinting",e);
                return cashCheque;
            }
        }
        
        /// <summary>
        /// Lays out an opening line element, then seven left/right pairs in fixed order, each
        /// inside an f1 element, then a closing line element. XAttribute rejects a null value, so
        /// any null Rro field throws and ends in the catch of OnPrinting.
        /// </summary>
        private static XElement FillChequeAdditionalData(PaymentCustomerDetails paymentCustomerDetails)
        {
            var rro = paymentCustomerDetails.Rro;
            var doc = new XElement("doc");
            doc.Add(new XElement("line"));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "TerminalId"), new XAttribute("right", rro.TerminalId))));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "TransactionId"), new XAttribute("right", rro.TransactionId))));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "Authcode"), new XAttribute("right", rro.Authcode))));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "MerchantId"), new XAttribute("right", rro.MerchantId))));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "RrnDebit"), new XAttribute("right", rro.RrnDebit))));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "MaskedCard"), new XAttribute("right", rro.MaskedCard))));
            doc.Add(new XElement("f1", new XElement("pair", new XAttribute("left", "CardType"), new XAttribute("right", rro.CardType))));
            doc.Add(new XElement("line"));
            return doc;
        }
    }
}
