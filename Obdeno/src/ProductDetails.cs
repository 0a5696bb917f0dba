using System.Collections.Generic;
using System.Linq;

namespace Obdeno
{
    /// <summary>
    /// A product with its SKUs and variation definitions, as the product page shows it; equal by
    /// Code.
    /// </summary>
    public class ProductDetails
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Details { get; set; }
        public IEnumerable<Sku> Skus { get; set; }
        public string BaseImageUrl { get; set; }
        public string DefaultSkuCode { get; set; }
        public IEnumerable<ProductColorDefinition> Colors { get; set; }
        public IEnumerable<ProductSizeDefinition> Sizes { get; set; }
        public IEnumerable<ProductDimensionDefinition> Dimensions { get; set; }
        public bool IsSoldOut { get; set; }
        public bool IsSellable { get; set; }
        public bool IsComingSoon { get; set; }
        public bool HasVideo { get; set; }
        public int StockLevel { get; set; }
        public IEnumerable<VariationGroup> VariationGroups { get; set; }

        /// <summary>
        /// True when the product has no SKU at all; SKUs that cannot be ordered still show (notify
        /// me, coming soon).
        /// </summary>
        public bool IsOutOfStock => Skus == null || !Skus.Any();

        /// <summary>
        /// The SKU named by DefaultSkuCode, else the first SKU, else null.
        /// </summary>
        public Sku GetDefaultSku()
        {
            return Skus?.FirstOrDefault(s => s.Code == DefaultSkuCode) ?? Skus?.FirstOrDefault();
        }

        public override bool Equals(object obj) => obj is ProductDetails productDetails && Code == productDetails.Code;

        public override int GetHashCode() => Code?.GetHashCode() ?? 0;
    }
}
