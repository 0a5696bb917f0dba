using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI product document with variations, images, prices and availability.
    /// </summary>
    public class OcapiProductDto
    {
        /// <summary>
        /// The keys are whatever the prices object holds. Indexing with a missing key throws, so
        /// use TryGetValue for keys that may be absent.
        /// </summary>
        public Dictionary<string, double> Prices { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        [JsonProperty("short_description")]
        public string ShortDescription { get; set; }

        [JsonProperty("long_description")]
        public string LongDescription { get; set; }

        [JsonProperty("variation_attributes")]
        public IEnumerable<VariationAttributeDto> VariationAttributes { get; set; }

        public IEnumerable<VariantDto> Variants { get; set; }

        [JsonProperty("image_groups")]
        public IEnumerable<ImageGroupDto> ImageGroups { get; set; }

        [JsonProperty("variation_groups")]
        public IEnumerable<VariationGroupDto> VariationGroups { get; set; }

        /// <summary>
        /// These custom c_ flags read as false when their key is absent.
        /// </summary>
        [JsonProperty("c_isSoldOut")]
        public bool IsSoldOut { get; set; }

        [JsonProperty("c_isSellable")]
        public bool IsSellable { get; set; }

        /// <summary>
        /// A string holding a JSON array of ComingSoonDto.
        /// </summary>
        [JsonProperty("c_comingSoon")]
        public string IsComingSoon { get; set; }

        [JsonProperty("c_hasCloudinaryVideo")]
        public bool HasCloudinaryVideo { get; set; }

        public InventoryDto Inventory { get; set; }

        /// <summary>
        /// Stock of the product.
        /// </summary>
        public class InventoryDto
        {
            [JsonProperty("stock_level")]
            public int StockLevel { get; set; }
        }
    }
}
