using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// One notify-me request: the product variation and when and where it was asked for.
    /// </summary>
    public class CustomerNotificationDto
    {
        [JsonProperty("language")]
        public string Language { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("date")]
        public string Date { get; set; }
        [JsonProperty("productVariationId")]
        public string ProductVariationId { get; set; }
    }
}
