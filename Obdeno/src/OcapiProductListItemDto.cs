using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI item of a customer product list.
    /// </summary>
    public class OcapiProductListItemDto
    {
        public string Id { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }
    }
}
