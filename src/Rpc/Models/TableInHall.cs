/*
 * Describes one table with its name plus the id and name of its hall, serialized under guid, name,
 * hallGuid and hallName.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class TableInHall
    {
        /// <summary>
        /// Takes the table's id and name first, then the hall's.
        /// </summary>
        public TableInHall(Guid guid, string name, Guid hallGuid, string hallName)
        {
            Guid = guid;
            Name = name;
            HallGuid = hallGuid;
            HallName = hallName;
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("hallGuid")]
        public Guid HallGuid { get; set; }

        [JsonProperty("hallName")]
        public string HallName { get; set; }
    }
}
