/*
 * Pairs a table id with its number for the tables list of an outgoing order.
 */
using Newtonsoft.Json;
using System;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
    public class Table
    {
        public Table(Guid id, int number)
        {
            Id = id;
            Number = number;
        }

        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("number")]
        public int Number { get; set; }
    }
}
