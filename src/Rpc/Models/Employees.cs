/*
 * Carries one employee's id and name, written to JSON under the guid and name keys.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Employees
    {
        public Employees(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
