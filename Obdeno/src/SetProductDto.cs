/*
 * Newtonsoft.Json fills this member of a product set from OCAPI JSON. Properties with JsonProperty
 * bind to snake_case or c_-prefixed custom names, while Id, Name and Variants bind by their own
 * names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI product that is part of a product set (ensemble).
    /// </summary>
    public class SetProductDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        [JsonProperty("variation_attributes")]
        public IEnumerable<VariationAttributeDto> VariationAttributes { get; set; }

        public IEnumerable<VariantDto> Variants { get; set; }

        [JsonProperty("image_groups")]
        public IEnumerable<ImageGroupDto> ImageGroups { get; set; }

        /// <summary>
        /// A non-nullable bool, so a missing c_isSoldOut reads as false.
        /// </summary>
        [JsonProperty("c_isSoldOut")]
        public bool IsSoldOut { get; set; }

        /// <summary>
        /// Stays null when the JSON leaves it out.
        /// </summary>
        [JsonProperty("c_visibleInCountries")]
        public IEnumerable<string> VisibleInCountries { get; set; }
    }
}
