// Stand-in for the Brarovo Front host API: menu products, groups and sizes.
using System;

namespace Brarovo.Front.Api.Data.Assortment
{
    /// <summary>The stand-in's products are equal when their ids are.</summary>
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        bool CanSetOpenPrice { get; }
    }

    public interface IProductGroup
    {
        Guid Id { get; }
    }

    public interface IProductSize
    {
        string Name { get; }
    }

    /// <summary>A stop-list key: a product, and its size when the stop list is per size.</summary>
    public sealed class ProductAndSize : IEquatable<ProductAndSize>
    {
        internal ProductAndSize(IProduct product, IProductSize size)
        {
            Product = product ?? throw new ArgumentNullException(nameof(product));
            Size = size;
        }

        public IProduct Product { get; }

        public IProductSize Size { get; }

        public bool Equals(ProductAndSize other) =>
            other != null && Equals(Product, other.Product) && Equals(Size, other.Size);

        public override bool Equals(object obj) => Equals(obj as ProductAndSize);

        public override int GetHashCode() => Product.GetHashCode() * 397 ^ (Size?.GetHashCode() ?? 0);
    }
}
