/*
 * Wraps calls to PluginContext.Operations that the plugin uses: checking that a table exists,
 * building text dumps of tables, active flexible-sum discounts and open-price products,
 * authenticating with the configured PIN, creating blank additional data for a payment type, and
 * submitting an edit session. The dump methods only read and format; the shared log is the only
 * state kept here.
 */
using System;
using System.Linq;
using System.Text;
using Brarovo.Front.Api.Editors;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.PrideNix.Extension;

namespace Brarovo.Front.Api.PrideNix.Services.Helpers
{
    public static class BrarovoHelper
    {
        private static readonly ILog _log = PluginContext.Log;

        /// <summary>
        /// Searches every table of every restaurant section and is true only when one has exactly
        /// this id.
        /// </summary>
        public static bool CheckTableExists(Guid tableId)
        {
            var table = PluginContext.Operations
                              .GetRestaurantSections()
                              .SelectMany(s => s.Tables)
                              .FirstOrDefault(t => t.Id == tableId);
            return table != null;
        }

        /// <summary>
        /// Each section name is followed by one tab-indented line per table with its number and id,
        /// all framed by dashed lines; a section with no tables yields only its name line.
        /// </summary>
        public static string GetTablesInfo()
        {
            var builder = new StringBuilder();
            builder.AppendLine("\n---------------------");
            builder.AppendLine("Tables info:");
            // Получить все разделы ресторана
            var sections = PluginContext.Operations.GetRestaurantSections();
            foreach (var section in sections)
            {
                builder.Append("Section name: ").AppendLine(section.Name);

                foreach (var table in section.Tables)
                    builder.Append("\tTable number: ").Append(table.Number).Append("; Table Id: ").Append(table.Id).AppendLine();
            }
            builder.AppendLine("---------------------");
            return builder.ToString();
        }

        public static string GetFlexibleDiscountsInfo()
        {
            // Lists only discount types that are both active and flagged for a flexible sum; with
            // none, the result is just the header.
            var flexDisc = PluginContext.Operations.GetDiscountTypes()
                    .Where(x => x.IsActive && x.DiscountByFlexibleSum).ToList();
            var builder = new StringBuilder("\n");
            builder.AppendLine("Flexible discounts:");
            foreach (var discount in flexDisc)
                builder.Append("Discount name: ").Append(discount.Name).Append(". Id: ").Append(discount.Id).AppendLine();
            return builder.ToString();
        }

        /// <summary>
        /// Lists active products whose price can be set when ordered.
        /// </summary>
        public static string GetOpenPriceProductsInfo()
        {
            _log.StartMethod();
            var builder = new StringBuilder();
            builder.AppendLine("\n---------------------");
            builder.AppendLine("Dishes with free price:");
            var products = PluginContext.Operations.GetActiveProducts()
                    .Where(x => x.CanSetOpenPrice).ToList();
            foreach (var product in products)
                builder.Append("Product name: ").Append(product.Name).Append(". Id: ").Append(product.Id).AppendLine();
            builder.AppendLine("---------------------");
            _log.FinishMethod();
            return builder.ToString();
        }

        public static ICredentials GetCredentials()
        {
            // The PIN comes from plugin settings; the returned credentials are the kind
            // TrySubmitOrderChanges takes.
            return PluginContext.Operations.AuthenticateByPin(PluginConfigSettings.UserPIN);
        }

        public static IPaymentItemAdditionalData GetPaymentAdditionalData(IPaymentType paymentType)
        {
            _log.StartMethod();
            // Card, credit and external kinds get an object with an empty card number, an empty
            // counteragent id or empty custom data; any other kind leaves data null, so the method
            // returns null.
            object data = null;
            switch (paymentType.Kind)
            {
                case PaymentTypeKind.Card:
                    data = new CardPaymentItemAdditionalData { CardNumber = "" };
                    break;
                case PaymentTypeKind.Credit:
                    data = new CreditPaymentItemAdditionalData { CounteragentUserId = Guid.Empty };
                    break;
                case PaymentTypeKind.External:
                    data = new ExternalPaymentItemAdditionalData { CustomData = "" };
                    break;
            }
            _log.FinishMethod();
            return data as IPaymentItemAdditionalData;
        }

        /// <summary>
        /// Only EntityAlreadyInUseException turns into false, with submittedEntities left null; any
        /// other exception reaches the caller.
        /// </summary>
        public static bool TrySubmitOrderChanges(ICredentials credentials, IEditSession session, out ISubmittedEntities submittedEntities)
        {
            _log.StartMethod();
            submittedEntities = null;
            try
            {
                submittedEntities = PluginContext.Operations.SubmitChanges(session, credentials);
                _log.FinishMethod("result is true");
                return true;
            }
            catch (EntityAlreadyInUseException e)
            {
                _log.DebugError(e);
                _log.FinishMethod("result is false");
                return false;
            }
        }
    }
}
