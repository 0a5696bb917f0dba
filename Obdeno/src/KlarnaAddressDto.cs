/*
 * Address fields mapped by JsonProperty to Klarna's snake_case JSON names; each is a plain string
 * with no checks or formatting, so values pass through exactly as set.
 */
using Newtonsoft.Json;

namespace Obdeno
{
    /// <summary>
    /// Klarna billing or shipping address.
    /// </summary>
    public class KlarnaAddressDto
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The email is carried on each address, so a payment's billing and shipping addresses can
        /// hold different ones.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        [JsonProperty("family_name")]
        public string FamilyName { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("street_address")]
        public string StreetAddress { get; set; }

        [JsonProperty("street_address2")]
        public string StreetAddress2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }
    }
}
