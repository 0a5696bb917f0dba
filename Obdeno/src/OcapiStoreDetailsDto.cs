using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI store document.
    /// </summary>
    public class OcapiStoreDetailsDto
    {
        /// <summary>
        /// Properties without a JsonProperty map by name; only the snake_case keys need explicit
        /// names.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string Address1 { get; set; }

        public string City { get; set; }

        [JsonProperty("state_code")]
        public string StateCode { get; set; }

        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        public string Phone { get; set; }
    }
}
