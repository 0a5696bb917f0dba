using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// OCAPI address of a customer, basket or shipment.
    /// </summary>
    public class OcapiAddressDto
    {
        [JsonProperty("address_id")]
        public string AddressId { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// Without a JsonProperty the key is the property name. Newtonsoft matches it
        /// case-insensitively when reading, unless the settings rename it.
        /// </summary>
        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string City { get; set; }

        [JsonProperty("state_code")]
        public string StateCode { get; set; }

        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        public string Phone { get; set; }
    }
}
