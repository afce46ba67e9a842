/*
 * Lists request kinds that serialize as strings through StringEnumConverter, which writes each
 * member's EnumMember value, such as "GET_HALLS" or "sync-stop-list", instead of its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace Brarovo.Front.Api.PrideNix.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MethodType
    {
        /// <summary>
        /// None has no EnumMember value, so it serializes by its member name; GetHalls, which
        /// follows it, takes the value 0.
        /// </summary>
        None = -1,
        [EnumMember(Value = "GET_HALLS")]
        GetHalls,
        [EnumMember(Value = "GET_USERS")]
        GetUsers,
        [EnumMember(Value = "GET_LOGS")]
        GetLogs,
        [EnumMember(Value = "GET_TABLE_ORDERS")]
        GetTableOrders,
        [EnumMember(Value = "PAY_ORDER")]
        PayOrder,
        [EnumMember(Value = "sync-stop-list")]
        SyncStopList,
    }
}
