/*
 * One Klarna order line mapped to snake_case JSON names; amounts are ints, so fractions of a minor
 * unit cannot be carried.
 */
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// Klarna order line; amounts are in minor units (cents).
    /// </summary>
    public class KlarnaOrderLineDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("unit_price")]
        public int UnitPrice { get; set; }

        /// <summary>
        /// TotalAmount is its own field, not computed from Quantity and UnitPrice, so whatever
        /// builds the line must set it.
        /// </summary>
        [JsonProperty("total_amount")]
        public int TotalAmount { get; set; }

        [JsonProperty("merchant_data")]
        public string MerchantData { get; set; }
    }
}
