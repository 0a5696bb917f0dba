using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI product set (ensemble) document with its set products.
    /// </summary>
    public class OcapiEnsembleDto
    {
        [JsonProperty("set_products")]
        public IEnumerable<SetProductDto> SetProducts { get; set; }

        [JsonProperty("image_groups")]
        public IEnumerable<ImageGroupDto> ImageGroups { get; set; }

        public string Name { get; set; }
    }
}
