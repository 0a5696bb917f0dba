using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI variant (SKU) of a product.
    /// </summary>
    public class VariantDto
    {
        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("variation_values")]
        public VariationValuesDto VariationValues { get; set; }

        public decimal Price { get; set; }

        public bool Orderable { get; set; }

        /// <summary>
        /// Variation attribute values of a variant or variation group.
        /// </summary>
        public class VariationValuesDto
        {
            public string Color { get; set; }
            public string Size { get; set; }
            public string Drop { get; set; }
        }
    }
}
