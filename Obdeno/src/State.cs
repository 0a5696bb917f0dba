/*
 * A region state read from JSON by name and abbreviation. DisplayName joins them, so CA and
 * California give "CA - California".
 */
using Newtonsoft.Json;

namespace Obdeno
{
    public class State
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("abbreviation")]
        public string Abbreviation { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName 
        { 
            get => Abbreviation + " - " + Name; 
        }
    }
}
