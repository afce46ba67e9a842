/*
 * Exposes the plugin's stored settings as static read-only properties. Each getter reads
 * Settings.Default when it is accessed instead of keeping its own copy.
 */
using System;
using Brarovo.Front.Api.PrideNix.Properties;

namespace Brarovo.Front.Api.PrideNix
{
    /// <summary>
    /// Класс указывающий на значения из настроек плагина
    /// </summary>
    public static class PluginConfigSettings
    {
        /// <summary>
        /// The only constant here. PrideNix also uses it as the title of the start-up notification.
        /// </summary>
        public const string PluginName = "JalviLio plugin";

        public static string WebSocketAddress => Settings.Default.WebSocketAddress;
        
        public static string AuthHeaderName => Settings.Default.AuthHeaderName;
        
        public static string AuthHeaderValue => Settings.Default.AuthHeaderValue;
        
        public static bool IsDualFiscalSupport => Settings.Default.DualFiscalSupport;
        
        /// <summary>
        /// DeliveryOrderHandler compares a new courier order's street name with this value. A match
        /// means the real street still has to be parsed from the address's additional info.
        /// </summary>
        public static string DefaultBrarovoStreet => Settings.Default.DefaultBrarovoStreet;
        
        public static string UserPIN => Settings.Default.UserPIN;
        
        public static int MinQuantityBeforeSoldOut => Settings.Default.MinQuantityBeforeSoldOut;
        
        public static Guid FlexibleDiscountId => Settings.Default.FlexibleDiscountId;

        public static Guid FlexibleSurchargeId => Settings.Default.FlexibleSurchargeId;
        
        //Идентификатор скидки, который будет накладываться на заказы с внешних площадок
        public static Guid DiscountIdForExternalDeliveryOrder => Settings.Default.DiscountIdForExternalDeliveryOrder;

        public static string BrarovoApiAddress => Settings.Default.BrarovoApiAddress;

        public static string BrarovoApiLogin => Settings.Default.BrarovoApiLogin;

        public static string BrarovoApiPassword => Settings.Default.BrarovoApiPassword;
    }
}
