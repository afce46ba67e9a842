/*
 * Carries the waiter's id and name for an outgoing order, set through the constructor.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Waiter
    {
        public Waiter(Guid id, string name)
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
