/*
 * JSON shape for a promotion with an id, a name, and start and end dates parsed into DateTime
 * values.
 */
using Newtonsoft.Json;
using System;

namespace Obdeno
{
    public class PromotionDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("start_date")]
        public DateTime StartDate { get; set; }
        [JsonProperty("end_date")]
        public DateTime EndDate { get; set; }
    }
}
