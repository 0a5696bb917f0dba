using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI variation group (one colour) of a product.
    /// </summary>
    public class VariationGroupDto
    {
        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("variation_values")]
        public VariantDto.VariationValuesDto VariationValues { get; set; }
    }
}
