using System;

namespace Obdeno
{
    /// <summary>
    /// One orderable variant of a product (colour, size and optional dimension); equal by Code.
    /// </summary>
    public class Sku
    {
        public string Code { get; set; }
        public ProductColorDefinition Color { get; set; }
        public ProductSizeDefinition Size { get; set; }
        public ProductDimensionDefinition Dimension { get; set; }
        /// <summary>
        /// Image file name, without the base URL.
        /// </summary>
        public string Image { get; set; }
        public decimal Price { get; set; }
        public decimal ListPrice { get; set; }
        public bool IsOrderable { get; set; }

        /// <summary>
        /// The size shown to the shopper, built like SizeItemViewModel.FullSize: "32" or, with a
        /// dimension, "32x30".
        /// </summary>
        public string FullSize => string.IsNullOrWhiteSpace(Dimension?.Value) ? Size?.Value : $"{Size?.Value}x{Dimension.Value}";

        public bool IsSale => ListPrice > Price;

        /// <summary>
        /// True when this SKU has the colour value and the full size given, ignoring case.
        /// </summary>
        public bool IsSameItem(string color, string size)
        {
            return string.Equals(Color?.Value, color, StringComparison.OrdinalIgnoreCase)
                && string.Equals(FullSize, size, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => obj is Sku sku && Code == sku.Code;

        public override int GetHashCode() => Code?.GetHashCode() ?? 0;

        public override string ToString() => Code;
    }
}
