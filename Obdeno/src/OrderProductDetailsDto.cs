using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI Data API product document read for an order line: image, colour and size.
    /// </summary>
    class OrderProductDetailsDto
    {
        [JsonProperty("image")]
        public ProductSetImageDto Image { get; set; }

        [JsonProperty("c_obdenoColorGroup")]
        public string ObdenoColorGroup { get; set; }

        [JsonProperty("c_obdenoSize")]
        public string ObdenoSize { get; set; }
    }
}
