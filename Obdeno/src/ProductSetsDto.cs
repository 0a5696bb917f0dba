/*
 * JSON shape for a list of product sets, each with an id, creation date text, localized name and
 * image URL.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    class ProductSetResponseDto
    {
        [JsonProperty("product_sets")]
        public IEnumerable<ProductSetDto> ProductSets { get; set; }
    }

    class ProductSetDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// The creation date stays unparsed text.
        /// </summary>
        [JsonProperty("creation_date")]
        public string CreationDate { get; set; }
        /// <summary>
        /// The name arrives as an object whose default key holds the text.
        /// </summary>
        [JsonProperty("name")]
        public LocalizedStringDto Name { get; set; }
        [JsonProperty("image")]
        public ProductSetImageDto Image { get; set; }
    }

    class LocalizedStringDto
    {
        [JsonProperty("default")]
        public string Default { get; set; }
    }

    class ProductSetImageDto
    {
        [JsonProperty("abs_url")]
        public string AbsUrl { get; set; }
    }
}
