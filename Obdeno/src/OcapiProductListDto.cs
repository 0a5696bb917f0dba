using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI customer product list (wish list) with its items.
    /// </summary>
    public class OcapiProductListDto
    {
        public string Id { get; set; }

        public string Type { get; set; }

        [JsonProperty("customer_product_list_items")]
        public IEnumerable<OcapiProductListItemDto> CustomerProductListItems { get; set; }
    }
}
