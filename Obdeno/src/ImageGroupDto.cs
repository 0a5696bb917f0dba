using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI image group: images of one view type, optionally for one variation value.
    /// </summary>
    public class ImageGroupDto
    {
        [JsonProperty("variation_attributes")]
        public IEnumerable<VariationAttributeDto> VariationAttributes { get; set; }

        [JsonProperty("view_type")]
        public string ViewType { get; set; }

        public IEnumerable<OcapiImageDto> Images { get; set; }
    }
}
