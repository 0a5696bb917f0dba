/*
 * Holds one OCAPI product search hit as Newtonsoft reads it, with its id, name, image, prices and
 * hit type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI product search hit.
    /// </summary>
    public class ProductHitDto
    {
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        /// <summary>
        /// Image and Prices have no attribute, so they bind to JSON keys by case-insensitive
        /// property name.
        /// </summary>
        public OcapiImageDto Image { get; set; }

        public Dictionary<string, double> Prices { get; set; }

        [JsonProperty("hit_type")]
        public string HitType { get; set; }
    }
}
