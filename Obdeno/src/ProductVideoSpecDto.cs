/*
 * JSON shape listing video resources, each identified by a public id and its file format.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    public class ProductVideoSpecDto
    {
        [JsonProperty("resources")]
        public IEnumerable<ProductVideoResourceDto> Resources { get; set; }
    }

    public class ProductVideoResourceDto
    {
        [JsonProperty("public_id")]
        public string PublicId { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }
    }
}
