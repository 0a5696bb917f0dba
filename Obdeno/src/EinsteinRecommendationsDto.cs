/*
 * JSON shape for a recommendations reply: a recs list whose entries each carry only an id string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Obdeno
{
    class EinsteinRecommendationsDto
    {
        [JsonProperty("recs")]
        public IEnumerable<EinsteinRecommendationDto> Recs { get; set; }
    }

    class EinsteinRecommendationDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
