/*
 * Carries one guest's id and name for JSON, set through the constructor but still writable.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Guest
    {
        public Guest(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
