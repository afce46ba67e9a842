/*
 * Represents one order line sent as JSON; only product id, combined name, price, result sum,
 * amount and modifiers are written, while item id, raw name, size and guest stay in memory.
 */
using Newtonsoft.Json;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.PrideNix.Rpc.Models
{
	public class Item
	{
		public Item(
			Guid? itemId,
			Guid productId,
			string name,
			IProductSize size,
			decimal price,
			decimal resultSum,
			decimal amount,
			List<ItemModifier> itemModifiers,
			IOrderGuestItem guest)
		{
			ItemId = itemId;
			ProductId = productId;
			Name = name;
			Size = size;
			Price = price;
			Amount = amount;
			Modifiers = itemModifiers;
			ResultSum = resultSum;
			Guest = guest;
		}

		[JsonIgnore]
		public Guid? ItemId { get; set; }

		[JsonProperty("id")]
		public Guid ProductId { get; set; }

		[JsonIgnore]
		public string Name { get; set; }

		[JsonIgnore]
		public IProductSize Size { get; set; }

		[JsonIgnore]
		public IOrderGuestItem Guest { get; set; }

		[JsonIgnore]
		public string SizeName => Size?.Name;

		/// <summary>
		/// Name plus size name joined by a space, e.g. "Pizza" and "30 cm" give "Pizza 30 cm"; a
		/// null size or empty size name leaves just "Pizza".
		/// </summary>
		[JsonProperty("name")]
		public string FullName
		{
			get
			{
				return string.IsNullOrEmpty(SizeName) ? Name : $"{Name} {SizeName}";
			}
			// Any value assigned here, including a name read from JSON, is dropped.
			set { }
		}

		[JsonProperty("price")]
		public decimal Price { get; set; }
		
		[JsonProperty("resultSum")]
		public decimal ResultSum { get; set; }
		
		[JsonProperty("amount")]
		public decimal Amount { get; set; }

		[JsonProperty("modifiers")]
		public List<ItemModifier> Modifiers { get; set; }
	}
}
