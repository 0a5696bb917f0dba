/*
 * Feature flag record read from JSON with camel-case keys: id, region, its on/off value and a
 * staging marker.
 */
using Newtonsoft.Json;

namespace Obdeno
{
    public class FeatureFlagDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("region")]
        public string Region { get; set; }
        [JsonProperty("value")]
        public bool Value { get; set; }
        [JsonProperty("isStaging")]
        public bool IsStaging { get; set; }
    }
}
